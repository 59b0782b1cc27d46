/*
 * Wraps one azimuth-elevation-range point with quality as action result data and shows it in both
 * spherical and Cartesian form for property display. X, Y, Z and ConverterPoint each convert the
 * stored point to Cartesian form on every read. Range, Azimuth and Elevation read the stored
 * fields directly.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Controller
{
    public interface IPointConverter
    {
        AsiPoint3D ConverterPoint { get; set; }
    }

    public class MovePositionActionData : ActionData, IPointConverter
    {
        Core.AzElRangeQuality _actionPoint;

        public MovePositionActionData(string label, Core.AzElRangeQuality ap, Core.ClrError errorCode, string errorString) :
            base(label, errorCode, errorString)
        {
            _actionPoint = ap;
        }

        [Browsable(false)]
        public Core.AzElRangeQuality ActionData
        {
            get { return _actionPoint; }
            set { _actionPoint = value; }
        }

        /// <summary>
        /// Each component getter does its own conversion, so reading X, Y and Z in turn converts
        /// the point three times.
        /// </summary>
        [TypeConverter(typeof(Point3DConverter))]
        public double X
        {
            get { return _actionPoint.ToAsiPoint3D().X; }
        }

        [TypeConverter(typeof(Point3DConverter))]
        public double Y
        {
            get { return _actionPoint.ToAsiPoint3D().Y; }
        }

        [TypeConverter(typeof(Point3DConverter))]
        public double Z
        {
            get { return _actionPoint.ToAsiPoint3D().Z; }
        }

        [TypeConverter(typeof(LinearConverter))]
        public double Range
        {
            get { return _actionPoint.Range; }
        }

        [TypeConverter(typeof(AngleConverter))]
        public double Azimuth
        {
            get { return _actionPoint.Az; }
        }

        [TypeConverter(typeof(AngleConverter))]
        public double Elevation
        {
            get { return _actionPoint.El; }
        }

        /// <summary>
        /// Reads always reflect the current stored point. Assigning here leaves the stored point
        /// unchanged, so updates must go through ActionData.
        /// </summary>
        [Browsable (false)]
        public AsiPoint3D ConverterPoint
        {
            get { return _actionPoint.ToAsiPoint3D(); }
            set { }
        }
    }
}
