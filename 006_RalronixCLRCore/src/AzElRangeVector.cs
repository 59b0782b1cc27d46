using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Core
{
	/// <summary>
	/// AzElRangeVector class represents two AzElRange objects.
	/// First one represents point (point on the ray) and second one represents another point
	/// in azimuth/elevation/range coordinates.
	/// </summary>
	public class AzElRangeVector
	{
		/// <summary>
		/// First point (point on the ray) represented with AzElRange object.
		/// </summary>
		public AzElRange Point;
		
		/// <summary>
		/// Second point represented with AzElRange object.
		/// </summary>
		public AzElRange Point2;

		/// <summary>
		/// Initializes a new instance of the <see cref="AzElRangeVector"/> class.
		/// </summary>
		public AzElRangeVector()
		{
			// Both points start as new default objects so XYZ, IJK and Set work without a null
			// check.
			Point = new AzElRange();
			Point2 = new AzElRange();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AzElRangeVector"/> class.
		/// </summary>
		/// <param name="pt1">First point of the vector.</param>
		/// <param name="pt2">Second point of the vector.</param>
		public AzElRangeVector(AzElRange pt1,AzElRange pt2)
		{
			// The passed objects are stored without copying, so later changes to them show through
			// this vector.
			Point = pt1;
			Point2 = pt2;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AzElRangeVector"/> class.
		/// </summary>
		/// <param name="pt">AsiPoint3D object representing point on the ray.</param>
		/// <param name="vec">AsiVector3D object representing the direction of the ray.</param>
		public AzElRangeVector(AsiPoint3D pt,AsiVector3D vec)
		{
			Point = new AzElRange(pt);
			// The second point is the first point moved by the direction vector, so the vector's
			// length sets the distance between the two points.
			Point2 = new AzElRange(pt + vec);
		}

		/// <summary>
		/// Gets XYZ coordinates of the point on the ray.
		/// </summary>
		public AsiPoint3D XYZ
		{
			get
			{
				return Point.ToAsiPoint3D();
			}
		}

		/// <summary>
		/// Gets IJK coordinates of the direction of the ray.
		/// </summary>
		public AsiVector3D IJK
		{
			get
			{
				// The direction is rebuilt from the two points, so it keeps the length given at
				// construction or Set.
				return new AsiVector3D(XYZ,Point2.ToAsiPoint3D());
			}
		}

		/// <summary>
		/// Sets the point on the ray and direction of the ray.
		/// </summary>
		public void Set(AsiPoint3D pt,AsiVector3D vec)
		{
			// Updates the existing point objects in place, so anyone sharing them sees the new
			// values.
			Point.Set(pt);
			Point2.Set(pt + vec);
		}
	}
}
