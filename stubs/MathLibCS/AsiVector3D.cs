// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// a direction or displacement in space (I, J, K).
using System;

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiVector3D
    {
        private double _i;
        private double _j;
        private double _k;

        public AsiVector3D()
        {
        }

        public AsiVector3D(double i, double j, double k)
        {
            _i = i;
            _j = j;
            _k = k;
        }

        /// <summary>The vector from one point to another (not normalised).</summary>
        public AsiVector3D(AsiPoint3D from, AsiPoint3D to)
        {
            _i = to.X - from.X;
            _j = to.Y - from.Y;
            _k = to.Z - from.Z;
        }

        public double I
        {
            get { return _i; }
            set { _i = value; }
        }

        public double J
        {
            get { return _j; }
            set { _j = value; }
        }

        public double K
        {
            get { return _k; }
            set { _k = value; }
        }

        /// <summary>Scales the vector to unit length in place; a zero vector becomes NaN.</summary>
        public void UnitizeThis()
        {
            double len = Math.Sqrt(_i * _i + _j * _j + _k * _k);
            _i /= len;
            _j /= len;
            _k /= len;
        }

        /// <summary>Right-handed cross product this x v.</summary>
        public AsiVector3D Cross(AsiVector3D v)
        {
            return new AsiVector3D(
                _j * v.K - _k * v.J,
                _k * v.I - _i * v.K,
                _i * v.J - _j * v.I);
        }

        /// <summary>
        /// A vector perpendicular to this one (not normalised): the cross product with the world
        /// axis least aligned with this vector.
        /// </summary>
        public AsiVector3D PerpendicularVector()
        {
            double ai = Math.Abs(_i);
            double aj = Math.Abs(_j);
            double ak = Math.Abs(_k);
            AsiVector3D axis;
            if (ai <= aj && ai <= ak)
                axis = new AsiVector3D(1.0, 0.0, 0.0);
            else if (aj <= ak)
                axis = new AsiVector3D(0.0, 1.0, 0.0);
            else
                axis = new AsiVector3D(0.0, 0.0, 1.0);
            return Cross(axis);
        }
    }
}
