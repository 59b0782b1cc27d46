 /*
  * Holds the results that measurement actions report back: a base record of label, error code and
  * error text that is fixed at construction, and a trihedral subclass that adds a pose transform
  * and a quality figure. The trihedral type exposes the transform's origin coordinates, its three
  * rotation angles, and azimuth, elevation and range, which it derives from that origin on every
  * read. The virtual LogFileString and GetMeasurementPoints let subclasses extend the label-only,
  * point-free base behaviour, and the trihedral overrides build on the base results.
  */
 using System;
using System.ComponentModel;

using ArcSecond.Gemini.MathLibCS;

using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
    #region Action Data
    public class ActionData
    {
        private string _label;
        private ClrError _errorCode;
        private string _errorString;
        public ActionData(string label, ClrError errorCode, string errorString)
        {
            this._label = label;
            this._errorCode = errorCode;
            this._errorString = errorString;
        }

        public string Label
        {
            get
            {
                return this._label;
            }
        }

        public ClrError ErrorCode
        {
            get
            {
                return this._errorCode;
            }
        }

        public string ErrorString
        {
            get
            {
                return this._errorString;
            }
        }

        public override string ToString()
        {
            return this._label;
        }

        /// <summary>
        /// The base version writes only the label; the trihedral override prefixes its measured
        /// values with this same label.
        /// </summary>
        public virtual string LogFileString()
        {
            return this._label;
        }

        /// <summary>
        /// A new empty collection is built on every call, so an override can take the base result
        /// and add its own points without touching any shared list.
        /// </summary>
        public virtual AsiPoint3DCollection GetMeasurementPoints()
        {
            return new AsiPoint3DCollection();
        }
    }

    //------------------------------------------------------------------------

    public class TrihedralActionData : ActionData, IPointConverter
    {
        /// <summary>
        /// Every derived property reads this matrix at access time: the origin feeds X, Y, Z,
        /// Range, Azimuth and Elevation, and the rotation part feeds Alpha, Beta and Gamma.
        /// </summary>
        private AsiABGTransformationMatrix _transform;
        private double _quality;
        public TrihedralActionData(string label, AsiABGTransformationMatrix transform, double quality, ClrError errorCode, string errorString)
            : base(label, errorCode, errorString)
        {    
            this._transform = transform;
            this._quality = quality;
        }

        /// <summary>
        /// The matrix is hidden from property browsing because its parts appear through the
        /// individual coordinate and angle properties below.
        /// </summary>
        [Browsable(false)]
        public AsiABGTransformationMatrix Transform
        {
            get
            {
                return this._transform;
            }
            set
            {
                this._transform = value;
            }
        }

        public double Quality
        {
            get { return _quality; }
        }

        [System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
        public double X
        {
            get
            {
                return this._transform.Origin.X;
            }
        }
        [System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
        public double Y
        {
            get
            {
                return this._transform.Origin.Y;
            }
        }
        [System.ComponentModel.TypeConverter(typeof(Point3DConverter))]
        public double Z
        {
            get
            {
                return this._transform.Origin.Z;
            }
        }

        [System.ComponentModel.TypeConverter(typeof(RotationConverter))]
        public double Alpha
        {
            get { return this._transform.Matrix.Alpha; }
        }
        [System.ComponentModel.TypeConverter(typeof(RotationConverter))]
        public double Beta
        {
            get { return this._transform.Matrix.Beta; }
        }
        [System.ComponentModel.TypeConverter(typeof(RotationConverter))]
        public double Gamma
        {
            get { return this._transform.Matrix.Gamma; }
        }

        [System.ComponentModel.TypeConverter(typeof(LinearConverter))]
        public double Range
        {
            get
            {
                // Range, Azimuth and Elevation each rebuild an AzElRange from the current origin
                // and keep nothing cached, so a Transform assigned through the setter shows up on
                // the next read.
                AzElRange azel = new AzElRange();
                azel.Set(this._transform.Origin);
                return azel.Range;
            }
        }

        [System.ComponentModel.TypeConverter(typeof(AngleConverter))]
        public double Azimuth
        {
            get
            {
                AzElRange azel = new AzElRange();
                azel.Set(this._transform.Origin);
                return azel.Az;
            }
        }

        [System.ComponentModel.TypeConverter(typeof(AngleConverter))]
        public double Elevation
        {
            get
            {
                AzElRange azel = new AzElRange();
                azel.Set(this._transform.Origin);
                return azel.El;
            }
        }

        public override AsiPoint3DCollection GetMeasurementPoints()
        {
            AsiPoint3DCollection ap = base.GetMeasurementPoints();
            ap.Add(_transform.Origin);
            return (ap);
        }

        public override string LogFileString()
        {
            DisplayFormat dispfmt = DisplayFormat.TheInstance;

            // The line has seven comma-separated fields in the order label, azimuth, elevation,
            // range, alpha, beta, gamma, and the values are inserted exactly as the properties
            // return them.
            string fmt = "{0}, {1}, {2}, {3}, {4}, {5}, {6}";
            return (string.Format(fmt, base.ToString(), Azimuth, Elevation, Range, Alpha, Beta, Gamma));
        }

        #region IPointConverter Members
        [Browsable(false)]
        public AsiPoint3D ConverterPoint
        {
            // The setter discards any assigned value, so the point the converter sees is always
            // the current transform origin.
            get { return this._transform.Origin; }
            set { return; }
        }
        #endregion
    }
    #endregion
}
