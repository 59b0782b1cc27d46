// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// a point in space, lengths in metres.
using System;

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiPoint3D
    {
        private double _x;
        private double _y;
        private double _z;

        public AsiPoint3D()
        {
        }

        public AsiPoint3D(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public AsiPoint3D(AsiPoint3D p)
        {
            _x = p.X;
            _y = p.Y;
            _z = p.Z;
        }

        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public double Z
        {
            get { return _z; }
            set { _z = value; }
        }

        /// <summary>Sets all three coordinates in place.</summary>
        public void XYZ(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        /// <summary>Euclidean distance to another point.</summary>
        public double Distance(AsiPoint3D other)
        {
            double dx = other.X - _x;
            double dy = other.Y - _y;
            double dz = other.Z - _z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>The point moved by a vector (a new point).</summary>
        public static AsiPoint3D operator +(AsiPoint3D p, AsiVector3D v)
        {
            return new AsiPoint3D(p.X + v.I, p.Y + v.J, p.Z + v.K);
        }
    }
}
