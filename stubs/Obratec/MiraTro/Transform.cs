// Stand-in for the Obratec framework's rigid transform and polygon types (Obratec.Coordinates), used by part 008
// (MiraTro). Real maths: x' = R·x + T, composition, inverse, Euler angles.
namespace Obratec.Coordinates
{
	using System;
	using System.Collections;

	/// <summary>
	/// A rigid transform x' = R·x + T. Direction holds the images of the x, y and z axes (the columns of R);
	/// Rotation gives R as Euler angles in radians, R = Rz(Rotation.Z)·Ry(Rotation.Y)·Rx(Rotation.X).
	/// </summary>
	[Serializable]
	public class Transform
	{
		private double[,] _r = new double[3, 3];
		private Coord3D _t = new Coord3D();

		/// <summary>Builds the transform from the images of the three axes and the translation.</summary>
		public Transform(ICoord3D xDirection, ICoord3D yDirection, ICoord3D zDirection, ICoord3D translation)
		{
			this.Direction = new ICoord3D[] { xDirection, yDirection, zDirection };
			this._t = new Coord3D(translation);
		}

		/// <summary>Builds the transform from a translation and Euler angles in radians.</summary>
		public Transform(ICoord3D translation, ICoord3D rotation)
		{
			this.Rotation = rotation;
			this._t = new Coord3D(translation);
		}

		/// <summary>a·b: b is applied first, then a.</summary>
		public static Transform Multply(Transform a, Transform b)
		{
			Transform result = new Transform(new Coord3D(), new Coord3D());
			for(int i = 0; i < 3; i++)
				for(int j = 0; j < 3; j++)
					result._r[i, j] = a._r[i, 0] * b._r[0, j] + a._r[i, 1] * b._r[1, j] + a._r[i, 2] * b._r[2, j];
			result._t = new Coord3D(a.RotatePoint(b._t)) + a._t;
			return result;
		}

		/// <summary>The inverse: Rᵀ and −Rᵀ·T.</summary>
		public static Transform operator ~(Transform a)
		{
			Transform result = new Transform(new Coord3D(), new Coord3D());
			for(int i = 0; i < 3; i++)
				for(int j = 0; j < 3; j++)
					result._r[i, j] = a._r[j, i];
			result._t = new Coord3D(result.RotatePoint(a._t)) * -1.0;
			return result;
		}

		/// <summary>Gets or sets T.</summary>
		public ICoord3D Translation
		{
			get { return new Coord3D(this._t); }
			set { this._t = new Coord3D(value); }
		}

		/// <summary>Gets or sets R as Euler angles in radians (the first of the two solutions of GetRotation2).</summary>
		public ICoord3D Rotation
		{
			get { return this.GetRotation2()[0]; }
			set
			{
				double ca = Math.Cos(value.X), sa = Math.Sin(value.X);
				double cb = Math.Cos(value.Y), sb = Math.Sin(value.Y);
				double cc = Math.Cos(value.Z), sc = Math.Sin(value.Z);
				this._r[0, 0] = cb * cc; this._r[0, 1] = sa * sb * cc - ca * sc; this._r[0, 2] = ca * sb * cc + sa * sc;
				this._r[1, 0] = cb * sc; this._r[1, 1] = sa * sb * sc + ca * cc; this._r[1, 2] = ca * sb * sc - sa * cc;
				this._r[2, 0] = -sb;     this._r[2, 1] = sa * cb;                this._r[2, 2] = ca * cb;
			}
		}

		/// <summary>Gets or sets the images of the x, y and z axes (the columns of R); the array is a copy.</summary>
		public ICoord3D[] Direction
		{
			get
			{
				ICoord3D[] axes = new ICoord3D[3];
				for(int j = 0; j < 3; j++) axes[j] = new Coord3D(this._r[0, j], this._r[1, j], this._r[2, j]);
				return axes;
			}
			set
			{
				if(value == null || value.Length != 3) throw new ArgumentException("Three axis directions are needed", "value");
				for(int j = 0; j < 3; j++)
				{
					this._r[0, j] = value[j].X; this._r[1, j] = value[j].Y; this._r[2, j] = value[j].Z;
				}
			}
		}

		/// <summary>R·p.</summary>
		public ICoord3D RotatePoint(ICoord3D p)
		{
			return new Coord3D(
				this._r[0, 0] * p.X + this._r[0, 1] * p.Y + this._r[0, 2] * p.Z,
				this._r[1, 0] * p.X + this._r[1, 1] * p.Y + this._r[1, 2] * p.Z,
				this._r[2, 0] * p.X + this._r[2, 1] * p.Y + this._r[2, 2] * p.Z);
		}

		/// <summary>R·p + T.</summary>
		public ICoord3D TransformPoint(ICoord3D p)
		{
			return new Coord3D(this.RotatePoint(p)) + this._t;
		}

		/// <summary>
		/// The two sets of Euler angles (radians) that give R: Y = −asin(R20) and π − that, each with its X and Z.
		/// At Y = ±π/2 (gimbal lock) Z is taken as 0 and both sets are the same.
		/// </summary>
		public Coord3D[] GetRotation2()
		{
			double r20 = Math.Max(-1.0, Math.Min(1.0, this._r[2, 0]));
			if(Math.Abs(r20) > 1.0 - 1e-12)
			{
				double y = r20 < 0 ? Math.PI / 2 : -Math.PI / 2;
				double x = r20 < 0 ? Math.Atan2(this._r[0, 1], this._r[0, 2]) : Math.Atan2(-this._r[0, 1], -this._r[0, 2]);
				return new Coord3D[] { new Coord3D(x, y, 0), new Coord3D(x, y, 0) };
			}
			Coord3D[] result = new Coord3D[2];
			double y1 = -Math.Asin(r20);
			double[] ys = { y1, Math.PI - y1 };
			for(int k = 0; k < 2; k++)
			{
				double cb = Math.Cos(ys[k]);
				result[k] = new Coord3D(
					Math.Atan2(this._r[2, 1] / cb, this._r[2, 2] / cb),
					ys[k],
					Math.Atan2(this._r[1, 0] / cb, this._r[0, 0] / cb));
			}
			return result;
		}

		public override string ToString()
		{
			ICoord3D[] d = this.Direction;
			return "X " + d[0] + "; Y " + d[1] + "; Z " + d[2] + "; T " + this._t;
		}
	}

	/// <summary>A 2D outline drawn by a laser.</summary>
	public interface IPolygon2D
	{
	}

	/// <summary>A 3D outline (a path through points) drawn by a laser.</summary>
	public interface IPolygon3D : IEnumerable
	{
		int Count { get; }
		ICoord3D this[int index] { get; }
	}

	/// <summary>A 3D outline through the points given, in order.</summary>
	[Serializable]
	public class Polygon3D : IPolygon3D
	{
		private readonly ICoord3D[] _points;

		public Polygon3D(ICoord3D[] points)
		{
			if(points == null) throw new ArgumentNullException("points");
			this._points = new ICoord3D[points.Length];
			for(int i = 0; i < points.Length; i++) this._points[i] = new Coord3D(points[i]);
		}

		public int Count { get { return this._points.Length; } }
		public ICoord3D this[int index] { get { return this._points[index]; } }
		public IEnumerator GetEnumerator() { return this._points.GetEnumerator(); }
	}
}
