// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// a rigid transform p' = R(alpha, beta, gamma) * p + Origin (part frame -> instrument frame).
// Matrix and Origin are live references: changing them changes the transform.

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiABGTransformationMatrix
    {
        private AsiRotationMatrix _matrix = new AsiRotationMatrix();
        private AsiPoint3D _origin = new AsiPoint3D();

        /// <summary>Identity transform.</summary>
        public AsiABGTransformationMatrix()
        {
        }

        /// <summary>Deep copy.</summary>
        public AsiABGTransformationMatrix(AsiABGTransformationMatrix other)
        {
            SetTransform(other);
        }

        public AsiABGTransformationMatrix(double x, double y, double z, double alpha, double beta, double gamma)
        {
            SetTransform(x, y, z, alpha, beta, gamma);
        }

        /// <summary>Origin given as an instrument position.</summary>
        public AsiABGTransformationMatrix(AzElRange originAer, double alpha, double beta, double gamma)
        {
            _origin = originAer.ToAsiPoint3D();
            _matrix.Set(alpha, beta, gamma);
        }

        public AsiRotationMatrix Matrix
        {
            get { return _matrix; }
            set { _matrix = value; }
        }

        public AsiPoint3D Origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        public void SetTransform(double x, double y, double z, double alpha, double beta, double gamma)
        {
            _origin.XYZ(x, y, z);
            _matrix.Set(alpha, beta, gamma);
        }

        /// <summary>Copies the values of another transform (no shared references).</summary>
        public void SetTransform(AsiABGTransformationMatrix other)
        {
            _origin.XYZ(other.Origin.X, other.Origin.Y, other.Origin.Z);
            _matrix.CopyFrom(other.Matrix);
        }

        /// <summary>R * p + Origin (a new point).</summary>
        public AsiPoint3D Multiply(AsiPoint3D p)
        {
            AsiPoint3D r = _matrix.Rotate(p);
            r.XYZ(r.X + _origin.X, r.Y + _origin.Y, r.Z + _origin.Z);
            return r;
        }
    }
}
