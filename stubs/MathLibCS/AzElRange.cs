// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// a spherical instrument position (azimuth, elevation in radians; range in metres).
// x = -R cos(El) sin(Az), y = R sin(El), z = R cos(El) cos(Az) (Y up, Az from +Z toward -X).
using System;

namespace ArcSecond.Gemini.MathLibCS
{
    public class AzElRange : ICloneable
    {
        private double _az;
        private double _el;
        private double _range;

        public AzElRange()
        {
        }

        public AzElRange(double az, double el, double range)
        {
            _az = az;
            _el = el;
            _range = range;
        }

        public AzElRange(AsiPoint3D p)
        {
            Set(p);
        }

        public AzElRange(AzElRange other)
        {
            _az = other.Az;
            _el = other.El;
            _range = other.Range;
        }

        public double Az
        {
            get { return _az; }
            set { _az = value; }
        }

        public double El
        {
            get { return _el; }
            set { _el = value; }
        }

        public double Range
        {
            get { return _range; }
            set { _range = value; }
        }

        /// <summary>Recomputes azimuth, elevation and range from a Cartesian point.</summary>
        public void Set(AsiPoint3D p)
        {
            double x = p.X;
            double y = p.Y;
            double z = p.Z;
            _range = Math.Sqrt(x * x + y * y + z * z);
            _el = Math.Atan2(y, Math.Sqrt(x * x + z * z));
            _az = Math.Atan2(-x, z);
        }

        public static AzElRange FromPoint(AsiPoint3D p)
        {
            return new AzElRange(p);
        }

        /// <summary>The Cartesian point for this position (any elevation is accepted).</summary>
        public AsiPoint3D ToAsiPoint3D()
        {
            double cosEl = Math.Cos(_el);
            return new AsiPoint3D(
                -_range * cosEl * Math.Sin(_az),
                _range * Math.Sin(_el),
                _range * cosEl * Math.Cos(_az));
        }

        /// <summary>
        /// The back-sight form of the same point: azimuth turned by half a turn, elevation
        /// -pi - El, same range.
        /// </summary>
        public AzElRange Flip()
        {
            double az = _az >= 0 ? _az - Math.PI : _az + Math.PI;
            return new AzElRange(az, -Math.PI - _el, _range);
        }

        /// <summary>A copy of the same runtime type (all fields are values).</summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
