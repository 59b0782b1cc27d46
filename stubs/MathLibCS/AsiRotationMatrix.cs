// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// a 3x3 rotation held as its nine elements, with alpha/beta/gamma (radians) read from it.
//     | cb*cg             cb*sg             -sb   |
// R = | sa*sb*cg - ca*sg  sa*sb*sg + ca*cg  sa*cb |   = (Rz(gamma) Ry(beta) Rx(alpha))^T
//     | ca*sb*cg + sa*sg  ca*sb*sg - sa*cg  ca*cb |
// alpha = atan2(R12, R22), beta = atan2(-R02, sqrt(R00^2 + R01^2)), gamma = atan2(R01, R00).
using System;

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiRotationMatrix
    {
        private double[,] _m = new double[3, 3];

        /// <summary>Identity rotation.</summary>
        public AsiRotationMatrix()
        {
            _m[0, 0] = 1.0;
            _m[1, 1] = 1.0;
            _m[2, 2] = 1.0;
        }

        internal void CopyFrom(AsiRotationMatrix other)
        {
            Array.Copy(other._m, _m, 9);
        }

        internal double this[int row, int col]
        {
            get { return _m[row, col]; }
        }

        /// <summary>Rebuilds the matrix from the three angles (radians).</summary>
        public void Set(double alpha, double beta, double gamma)
        {
            double sa = Math.Sin(alpha), ca = Math.Cos(alpha);
            double sb = Math.Sin(beta), cb = Math.Cos(beta);
            double sg = Math.Sin(gamma), cg = Math.Cos(gamma);

            _m[0, 0] = cb * cg;
            _m[0, 1] = cb * sg;
            _m[0, 2] = -sb;
            _m[1, 0] = sa * sb * cg - ca * sg;
            _m[1, 1] = sa * sb * sg + ca * cg;
            _m[1, 2] = sa * cb;
            _m[2, 0] = ca * sb * cg + sa * sg;
            _m[2, 1] = ca * sb * sg - sa * cg;
            _m[2, 2] = ca * cb;
        }

        public double Alpha
        {
            get { return Math.Atan2(_m[1, 2], _m[2, 2]); }
            set { Set(value, Beta, Gamma); }
        }

        public double Beta
        {
            get { return Math.Atan2(-_m[0, 2], Math.Sqrt(_m[0, 0] * _m[0, 0] + _m[0, 1] * _m[0, 1])); }
            set { Set(Alpha, value, Gamma); }
        }

        public double Gamma
        {
            get { return Math.Atan2(_m[0, 1], _m[0, 0]); }
            set { Set(Alpha, Beta, value); }
        }

        /// <summary>Rotation about X (the alpha angle).</summary>
        public double Rx
        {
            get { return Alpha; }
            set { Alpha = value; }
        }

        /// <summary>Rotation about Y (the beta angle).</summary>
        public double Ry
        {
            get { return Beta; }
            set { Beta = value; }
        }

        /// <summary>Rotation about Z (the gamma angle).</summary>
        public double Rz
        {
            get { return Gamma; }
            set { Gamma = value; }
        }

        public AsiRotationMatrix Transpose()
        {
            AsiRotationMatrix t = new AsiRotationMatrix();
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    t._m[r, c] = _m[c, r];
            return t;
        }

        /// <summary>The product this * m (a new matrix).</summary>
        public AsiRotationMatrix Multiply(AsiRotationMatrix m)
        {
            AsiRotationMatrix p = new AsiRotationMatrix();
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    p._m[r, c] = _m[r, 0] * m._m[0, c] + _m[r, 1] * m._m[1, c] + _m[r, 2] * m._m[2, c];
            return p;
        }

        /// <summary>R * p, the rotated point (no translation).</summary>
        internal AsiPoint3D Rotate(AsiPoint3D p)
        {
            return new AsiPoint3D(
                _m[0, 0] * p.X + _m[0, 1] * p.Y + _m[0, 2] * p.Z,
                _m[1, 0] * p.X + _m[1, 1] * p.Y + _m[1, 2] * p.Z,
                _m[2, 0] * p.X + _m[2, 1] * p.Y + _m[2, 2] * p.Z);
        }
    }
}
