/*
 * Carries the result points of a circle scan together with the circle's center, normal and radius,
 * which are read from an AsiCylinderEdge. The geometry is exposed as separate X/Y/Z, I/J/K and
 * Radius properties for property display. It is also exposed as a whole point and vector through
 * ConverterPoint and ConverterVector for the converter interfaces. LogFileString joins the base
 * text with those values after converting them to user units.
 */
using System;
using System.ComponentModel;
using Ralronix.CLR.Core;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Controller
{
    /// <summary>
    /// ActionData derivitive specifically for the Circle scan action
    /// </summary>
    public class CircleScanActionData : ScanActionData, IPointConverter, IVectorConverter
    {
        /// <summary>
        /// Read on every property access rather than copied, so every getter needs a non-null value
        /// from the constructor.
        /// </summary>
        AsiCylinderEdge _cir;

        /// <summary>
        /// Constructor for when we're done or have an error
        /// </summary>
        /// <param name="label">Label for the scan</param>
        /// <param name="ap">The resulting data</param>
        /// <param name="errorCode">Error 0=Success</param>
        /// <param name="errorString">Localized error string</param>
        public CircleScanActionData(string label, AsiCylinderEdge cir, MList<AzElRangeQuality> ap, ClrError errorCode, string errorString) 
            : base(label, ap,errorCode, errorString)
        {
            _cir = cir;
        }

        /// <summary>
        /// Radius, like the center and normal components below, is returned in internal units; only
        /// LogFileString converts to user units.
        /// </summary>
        [TypeConverter(typeof(LinearConverter))]
        public double Radius
        {
            get { return _cir.Radius; }
        }

        [TypeConverter(typeof(Point3DConverter))]
        public double X
        {
            get { return _cir.Center.X; }
        }

        [TypeConverter(typeof(Point3DConverter))]
        public double Y
        {
            get { return _cir.Center.Y; }
        }

        [TypeConverter(typeof(Point3DConverter))]
        public double Z
        {
            get { return _cir.Center.Z; }
        }

        [TypeConverter(typeof(Vector3DConverter))]
        public double I
        {
            get { return _cir.Normal.I; }
        }

        [TypeConverter(typeof(Vector3DConverter))]
        public double J
        {
            get { return _cir.Normal.J; }
        }

        [TypeConverter(typeof(Vector3DConverter))]
        public double K
        {
            get { return _cir.Normal.K; }
        }

        public override string LogFileString()
        {
            DisplayFormat fmt = DisplayFormat.TheInstance;
            AsiPoint3D pt = fmt.PointUnitsToUserUnits(ConverterPoint);
            AsiVector3D vec = fmt.VectorUnitsToUserUnits(ConverterVector);
            double r = fmt.LinearUnitsToUserUnits(Radius);
            // Eight comma-separated fields, in this order: base text, center X, Y, Z, normal I, J,
            // K, then radius.
            return String.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}",
                base.ToString(),
                pt.X,
                pt.Y,
                pt.Z,
                vec.I,
                vec.J,
                vec.K,
                r);
        }

        /// <summary>
        /// Hands the converter interfaces the circle's center; LogFileString also reads the center
        /// through here before converting it.
        /// </summary>
        [Browsable(false)]
        public AsiPoint3D ConverterPoint
        {
            get
            {
                return _cir.Center;
            }

            set
            {

            }
        }

        [Browsable(false)]
        public AsiVector3D ConverterVector
        {
            get
            {
                return _cir.Normal;
            }
            set
            {

            }
        }
    }
}
