// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// a circle in space (centre, unit normal, radius) with a least-squares fit.

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiCircle
    {
        private AsiPoint3D _center = new AsiPoint3D();
        private AsiVector3D _normal = new AsiVector3D(0.0, 0.0, 1.0);
        private double _radius;

        public AsiCircle()
        {
        }

        public AsiCircle(AsiPoint3D center, AsiVector3D normal, double radius)
        {
            _center = center;
            _normal = normal;
            _radius = radius;
        }

        public AsiPoint3D Center
        {
            get { return _center; }
            set { _center = value; }
        }

        public AsiVector3D Normal
        {
            get { return _normal; }
            set { _normal = value; }
        }

        public double Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        /// <summary>
        /// Fits the circle to the points in place: least-squares plane, then a circle in that
        /// plane (three points give the circle through them). The normal faces the instrument.
        /// </summary>
        public void LeastSquares(AsiPoint3DCollection pts)
        {
            AsiPoint3D c = GeometryFit.Centroid(pts);
            AsiVector3D n = GeometryFit.PlaneNormal(pts, c);
            GeometryFit.FaceOrigin(n, c);
            AsiPoint3D center;
            double radius;
            GeometryFit.Circle(pts, c, n, out center, out radius);
            _center = center;
            _normal = n;
            _radius = radius;
        }
    }
}
