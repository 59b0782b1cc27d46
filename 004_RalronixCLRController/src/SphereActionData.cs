/*
 * Holds a sphere measurement result: the base point result plus a radius. LogFileString writes the
 * base text followed by the converted point in user units.
 */
using System;
using ArcSecond.Gemini.MathLibCS;
using System.ComponentModel;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// Action data class are class that holds action results
    /// </summary>
    public class SphereActionData : PointActionData
    {
        #region Variables
        double _rRadius;
        #endregion Variables

        #region ActionData Member

        /// <summary>
        /// Constructor
        /// </summary>
        public SphereActionData(
            string label, AzElRangeQuality quality, 
            double radius, ClrError errorCode, 
            string errorString)
            : base(label, quality, errorCode, errorString)
        {
            _rRadius = radius;
        }

        [TypeConverter(typeof(LinearConverter))]
        public double Radius { get { return _rRadius; } }

        public override string LogFileString()
        {
            DisplayFormat fmt = DisplayFormat.TheInstance;
            // The log line carries the point's X, Y and Z in user units, but not the radius.
            AsiPoint3D pt = fmt.PointUnitsToUserUnits(ConverterPoint);
            return String.Format("{0}, {1}, {2}, {3}", base.ToString(), pt.X, pt.Y, pt.Z);
        }
        #endregion
    }
}
