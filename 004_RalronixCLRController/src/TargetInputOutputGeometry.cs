using System;
using System.Collections.Generic;
using Ralronix.CLR.Core;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Defines the target output geometry base class
    /// </summary>
    public class TargetOutputGeometry : EventArgs
    {
        /// <summary>
        /// The error code 
        /// </summary>
        public ClrError Error = ClrError.NoError;

        /// <summary>
        /// The error message string
        /// </summary>
        public string ErrorString = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public TargetOutputGeometry() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public TargetOutputGeometry(ClrError err)
        {
            Error = err;
            // The message is looked up from the error code, so it always matches the code.
            ErrorString = ClrController.ErrorLookup( err);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TargetOutputGeometry(ClrError err, string strErr)
        {
            Error = err;
            ErrorString = strErr;
        }
    }

    /// <summary>
    /// Defines the point output from a point gathering target
    /// </summary>
    public class PointOutputGeometry : TargetOutputGeometry
    {
        /// <summary>
        /// The list of points to set
        /// </summary>
        public List<AzElRangeQuality> Points;

        /// <summary>
        /// Constructor
        /// </summary>
        public PointOutputGeometry()
        {
            Points = new List<AzElRangeQuality>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PointOutputGeometry(List<AzElRangeQuality> pts)
        {
            // The list is stored by reference, so later changes by the caller show in the output.
            Points = pts;
        }
    }

    /// <summary>
    /// Defines the vector output from a vector gathering target
    /// </summary>
    public class VectorOutputGeometry : TargetOutputGeometry
    {
        /// <summary>
        /// The vector list to set
        /// </summary>
        public List<AzElRangeVectorQuality> Vectors;

        /// <summary>
        /// Constructor
        /// </summary>
        public VectorOutputGeometry() 
        {
            Vectors = new List<AzElRangeVectorQuality>();
        }

        /// <summary>
        /// Cosntructor
        /// </summary>
        public VectorOutputGeometry(List<AzElRangeVectorQuality> vecs)
        {
            // Stored by reference, the same as the points list.
            Vectors = vecs;
        }
    }

    /// <summary>
    /// Defines the frames output from a alignment target
    /// </summary>
    public class FrameOutputGeometry : TargetOutputGeometry
    {
        /// <summary>
        /// The frame list to set
        /// </summary>
        public List<FrameQuality> Frames;

        /// <summary>
        /// Constructor
        /// </summary>
        public FrameOutputGeometry() 
        {
            Frames = new List<FrameQuality>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FrameOutputGeometry( List<FrameQuality> frms )
        {
            // Stored by reference, the same as the points list.
            Frames = frms;
        }
    }
}
