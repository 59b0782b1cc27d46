using System;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Converts values between the internal units (radians, metres, degrees Celsius, points in
    /// the instrument frame) and the units shown to the user (degrees, millimetres, degrees
    /// Celsius, points in the display coordinate system), and formats them for display. One
    /// instance is shared by the whole process.
    /// </summary>
    public class DisplayFormat
    {
        public static DisplayFormat TheInstance = new DisplayFormat();

        /// <summary>
        /// The display coordinate system: maps display-frame points to instrument points
        /// (identity by default).
        /// </summary>
        private AsiABGTransformationMatrix _coordinateSystem = new AsiABGTransformationMatrix();

        private DisplayFormat()
        {
        }

        public AsiABGTransformationMatrix CoordinateSystem
        {
            get { return _coordinateSystem; }
            set { _coordinateSystem = value; }
        }

        public string AngularUnitsSuffix
        {
            get { return "deg"; }
        }
        public string LinearUnitsSuffix
        {
            get { return "mm"; }
        }
        public string TemperatureUnitsSuffix
        {
            get { return "C"; }
        }

        public static double CelsiusToFahrenheit(double rCelsius)
        {
            return rCelsius * 9.0 / 5.0 + 32.0;
        }

        public double AngularUnitsToUserUnits(double rRadians)
        {
            return rRadians * 180.0 / Math.PI;
        }
        public double UserUnitsToAngularUnits(double rDegrees)
        {
            return rDegrees * Math.PI / 180.0;
        }
        public double LinearUnitsToUserUnits(double rMetres)
        {
            return rMetres * 1000.0;
        }
        public double UserUnitsToLinearUnits(double rMillimetres)
        {
            return rMillimetres / 1000.0;
        }
        public double TemperatureUnitsToUserUnits(double rCelsius)
        {
            return rCelsius;
        }

        /// <summary>
        /// An instrument point in metres as a display-frame point in millimetres.
        /// </summary>
        public AsiPoint3D PointUnitsToUserUnits(AsiPoint3D pt)
        {
            AsiPoint3D ptOrigin = _coordinateSystem.Origin;
            AsiPoint3D ptLocal = Inverse().Multiply(new AsiPoint3D(pt.X - ptOrigin.X, pt.Y - ptOrigin.Y, pt.Z - ptOrigin.Z));
            return new AsiPoint3D(LinearUnitsToUserUnits(ptLocal.X), LinearUnitsToUserUnits(ptLocal.Y), LinearUnitsToUserUnits(ptLocal.Z));
        }
        /// <summary>
        /// A display-frame point in millimetres as an instrument point in metres.
        /// </summary>
        public AsiPoint3D UserUnitsToPointUnits(AsiPoint3D pt)
        {
            return _coordinateSystem.Multiply(new AsiPoint3D(UserUnitsToLinearUnits(pt.X), UserUnitsToLinearUnits(pt.Y), UserUnitsToLinearUnits(pt.Z)));
        }
        /// <summary>
        /// An instrument direction as a display-frame direction (rotated only, not scaled).
        /// </summary>
        public AsiVector3D VectorUnitsToUserUnits(AsiVector3D vec)
        {
            AsiPoint3D pt = Inverse().Multiply(new AsiPoint3D(vec.I, vec.J, vec.K));
            return new AsiVector3D(pt.X, pt.Y, pt.Z);
        }
        /// <summary>
        /// A display-frame direction as an instrument direction (rotated only, not scaled).
        /// </summary>
        public AsiVector3D UserUnitsToVectorUnits(AsiVector3D vec)
        {
            AsiABGTransformationMatrix rot = new AsiABGTransformationMatrix();
            rot.Matrix = _coordinateSystem.Matrix;
            AsiPoint3D pt = rot.Multiply(new AsiPoint3D(vec.I, vec.J, vec.K));
            return new AsiVector3D(pt.X, pt.Y, pt.Z);
        }

        public string FormatAngleToString(double rVal)
        {
            return rVal.ToString("F6");
        }
        public string FormatLinearToString(double rVal)
        {
            return rVal.ToString("F4");
        }
        public string FormatVectorToString(double rVal)
        {
            return rVal.ToString("F6");
        }
        public string FormatTemperatureToString(double rVal)
        {
            return rVal.ToString("F1");
        }

        /// <summary>
        /// The inverse rotation of the display coordinate system, without translation.
        /// </summary>
        private AsiABGTransformationMatrix Inverse()
        {
            AsiABGTransformationMatrix inv = new AsiABGTransformationMatrix();
            inv.Matrix = _coordinateSystem.Matrix.Transpose();
            return inv;
        }
    }
}
