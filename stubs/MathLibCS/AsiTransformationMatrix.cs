// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// a local frame (origin, X axis, Y axis, Z = X x Y) that maps local points into space.

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiTransformationMatrix
    {
        private AsiPoint3D _origin = new AsiPoint3D();
        private AsiVector3D _x = new AsiVector3D(1.0, 0.0, 0.0);
        private AsiVector3D _y = new AsiVector3D(0.0, 1.0, 0.0);
        private AsiVector3D _z = new AsiVector3D(0.0, 0.0, 1.0);

        /// <summary>Identity frame.</summary>
        public AsiTransformationMatrix()
        {
        }

        /// <summary>Frame at origin with the given X and Y axes; Z is X x Y.</summary>
        public void SetTransform(AsiPoint3D origin, AsiVector3D xAxis, AsiVector3D yAxis)
        {
            _origin = new AsiPoint3D(origin);
            _x = new AsiVector3D(xAxis.I, xAxis.J, xAxis.K);
            _y = new AsiVector3D(yAxis.I, yAxis.J, yAxis.K);
            _z = _x.Cross(_y);
        }

        /// <summary>origin + lx * X + ly * Y + lz * Z (a new point).</summary>
        public AsiPoint3D Multiply(AsiPoint3D local)
        {
            return new AsiPoint3D(
                _origin.X + local.X * _x.I + local.Y * _y.I + local.Z * _z.I,
                _origin.Y + local.X * _x.J + local.Y * _y.J + local.Z * _z.J,
                _origin.Z + local.X * _x.K + local.Y * _y.K + local.Z * _z.K);
        }
    }
}
