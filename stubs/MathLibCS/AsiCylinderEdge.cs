// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// the circular edge of a cylinder (hole or boss), fitted from scanned edge points starting
// from a design circle.

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiCylinderEdge
    {
        private AsiPoint3D _center;
        private AsiVector3D _normal;
        private double _radius;

        /// <summary>Starts from the seed circle's values.</summary>
        public AsiCylinderEdge(AsiCircle seed)
        {
            _center = new AsiPoint3D(seed.Center);
            _normal = new AsiVector3D(seed.Normal.I, seed.Normal.J, seed.Normal.K);
            _radius = seed.Radius;
        }

        public AsiPoint3D Center
        {
            get { return _center; }
        }

        public AsiVector3D Normal
        {
            get { return _normal; }
        }

        public double Radius
        {
            get { return _radius; }
        }

        /// <summary>
        /// Replaces centre, normal and radius with the least-squares circle through the edge
        /// points, the normal kept on the seed's side. Fewer than three points keep the seed.
        /// </summary>
        public void LeastSquares(AsiPoint3DCollection pts)
        {
            if (pts.Count < 3)
                return;
            AsiPoint3D c = GeometryFit.Centroid(pts);
            AsiVector3D n = GeometryFit.PlaneNormal(pts, c);
            if (n.I * _normal.I + n.J * _normal.J + n.K * _normal.K < 0)
                GeometryFit.Negate(n);
            AsiPoint3D center;
            double radius;
            GeometryFit.Circle(pts, c, n, out center, out radius);
            _center = center;
            _normal = n;
            _radius = radius;
        }
    }
}
