// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// a plane (point and unit normal) with a least-squares fit.

namespace ArcSecond.Gemini.MathLibCS
{
    public class AsiPlane
    {
        private AsiPoint3D _point = new AsiPoint3D();
        private AsiVector3D _vector = new AsiVector3D(0.0, 0.0, 1.0);

        public AsiPoint3D Point
        {
            get { return _point; }
            set { _point = value; }
        }

        /// <summary>Unit normal.</summary>
        public AsiVector3D Vector
        {
            get { return _vector; }
            set { _vector = value; }
        }

        /// <summary>
        /// Least-squares plane: the point is the centroid, the normal the direction of least
        /// scatter, turned to face the instrument.
        /// </summary>
        public static AsiPlane LSQ(AsiPoint3DCollection pts)
        {
            AsiPlane plane = new AsiPlane();
            plane._point = GeometryFit.Centroid(pts);
            plane._vector = GeometryFit.PlaneNormal(pts, plane._point);
            GeometryFit.FaceOrigin(plane._vector, plane._point);
            return plane;
        }
    }
}
