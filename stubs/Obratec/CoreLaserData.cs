// Stand-in for the data types of the Obratec laser framework (Obratec.CoreLaser.*): options and enums, target
// types and sets, and clip geometry. These work for real; the hardware classes are in CoreLaserDevices.cs.
namespace Obratec.CoreLaser
{
	using System;

	/// <summary>Ways in which a target can be projected while it is located.</summary>
	[Flags]
	public enum ProjectTargetOptions
	{
		None = 0,
		/// <summary>The user presses a button to confirm the target.</summary>
		Press = 1
	}
}

namespace Obratec.CoreLaser.Common
{
	/// <summary>Handedness of a tool's coordinate system.</summary>
	public enum CoordinateSystem
	{
		RightHanded,
		LeftHanded
	}

	/// <summary>How a laser is mounted.</summary>
	public enum MountType
	{
		Fixed,
		Portable
	}
}

namespace Obratec.CoreLaser.Calibration
{
	/// <summary>Indices of a stand-alone laser head's parts.</summary>
	public class StandAloneLaserHead
	{
		/// <summary>Index of the laser's serial number.</summary>
		public const int LASER = 0;
		/// <summary>Index of the X galvo's serial number.</summary>
		public const int GALVOX = 1;
		/// <summary>Index of the Y galvo's serial number.</summary>
		public const int GALVOY = 2;
		/// <summary>Index of the X galvo.</summary>
		public const int x = 0;
		/// <summary>Index of the Y galvo.</summary>
		public const int y = 1;
	}
}

namespace Obratec.CoreLaser.Projection.FocusMonitoring
{
	/// <summary>How the laser's focus is kept.</summary>
	public enum FocusMode
	{
		Fixed,
		Automatic
	}
}

namespace Obratec.CoreLaser.Lasers
{
	using System;

	/// <summary>How the laser beam is driven while projecting.</summary>
	public enum LaserProjectionMode
	{
		Continuous,
		Pulsed
	}

	/// <summary>A laser's parameter set.</summary>
	[Serializable]
	public class LaserParameterSet
	{
	}
}

namespace Obratec.CoreLaser.Lasers.ParallelProjectors.GalvoTiming.DynamicTiming.Processing
{
	using System;

	/// <summary>Dynamic galvo timing data of a laser.</summary>
	[Serializable]
	public class DynTimingData
	{
	}
}

namespace Obratec.CoreLaser.Targets
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using Obratec.Coordinates;
	using Obratec.DataBinding;

	/// <summary>The roles of a target.</summary>
	[Flags]
	public enum TargetTypes
	{
		None = 0,
		Origin = 1,
		Reference = 2,
		Control = 4,
		Certification = 8,
		DriftCheck = 16
	}

	/// <summary>The state of a target.</summary>
	public enum TargetState
	{
		NotLocated,
		Located,
		Calibrated,
		Invalid
	}

	/// <summary>The error of a located target's position.</summary>
	[Serializable]
	public class TargetPositionError
	{
	}

	/// <summary>Raised when a target has drifted.</summary>
	public delegate void DriftedEventHandler(object sender, EventArgs e);

	/// <summary>An image of a target.</summary>
	public interface ITargetImage
	{
		Image Image { get; }
	}

	/// <summary>A target on a tool.</summary>
	public interface IToolTarget
	{
		string Name { get; }
		ICoord3D Location { get; }
	}

	/// <summary>The data of a target seen by a laser.</summary>
	public interface ITarget
	{
		string Name { get; set; }
		TargetPositionError PositionError { get; set; }
		ICoord3D ToolLocation { get; set; }
		Units Units { get; set; }
		TargetTypes TargetType { get; set; }
		ITargetImage Image { get; set; }
		IToolTarget ToolTarget { get; }
		ICoord2D GalvoLocation { get; set; }
		TargetState State { get; set; }
	}

	/// <summary>A target a laser projects and locates.</summary>
	public partial interface ILaserTarget
	{
		string Name { get; }
		ICoord2D GalvoLocation { get; set; }
		TargetState State { get; set; }
		ICoord3D ToolLocation { get; }
		IToolTarget ToolTarget { get; }
		Obratec.CoreLaser.Lasers.ILaser2D Laser { get; }
		/// <summary>Searches for the target; throws when it is not found.</summary>
		void Locate();
	}

	/// <summary>
	/// The targets of a laser. Changes raise the change event with the path "List"; between BeginUpdate and
	/// EndUpdate they are gathered into one.
	/// </summary>
	public class LaserTargetSet : BindingList
	{
		private int _updating;
		private bool _changedWhileUpdating;

		public new ILaserTarget this[int index]
		{
			get { return (ILaserTarget) base[index]; }
			set { base[index] = value; }
		}

		public int Add(ILaserTarget target) { return base.Add(target); }

		public void AddRange(ILaserTarget[] targets)
		{
			this.BeginUpdate();
			try { foreach(ILaserTarget target in targets) base.Add(target); }
			finally { this.EndUpdate(); }
		}

		/// <summary>Removes all targets.</summary>
		public void ClearTargets() { this.Clear(); }

		/// <summary>Replaces the targets with the ones given.</summary>
		public void ReloadTargets(ILaserTarget[] targets)
		{
			this.BeginUpdate();
			try
			{
				base.Clear();
				foreach(ILaserTarget target in targets) base.Add(target);
			}
			finally { this.EndUpdate(); }
		}

		/// <summary>Starts gathering changes.</summary>
		public void BeginUpdate() { this._updating++; }

		/// <summary>Ends gathering changes; raises one change when the outermost update ends. Extra calls are ignored.</summary>
		public void EndUpdate()
		{
			if(this._updating == 0) return;
			this._updating--;
			if(this._updating == 0 && this._changedWhileUpdating)
			{
				this._changedWhileUpdating = false;
				base.OnChanged("List", new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		protected override void OnChanged(string propertyPath, EventArgs arguments)
		{
			if(this._updating > 0) { this._changedWhileUpdating = true; return; }
			base.OnChanged(propertyPath, arguments);
		}
	}
}

namespace Obratec.CoreLaser.Projection.Clipping
{
	using System;
	using System.Collections;
	using Obratec.Coordinates;
	using Obratec.DataBinding;

	/// <summary>A plane through an origin with a normal; points on the normal's side are kept.</summary>
	[Serializable]
	public class ClippingPlane
	{
		private Coord3D _origin = new Coord3D();
		private Coord3D _normal = new Coord3D(0, 0, 1);

		public ClippingPlane() { }

		/// <summary>Fits a plane through three or more points (least squares); the origin is their centroid.</summary>
		public ClippingPlane(Coord3D[] points)
		{
			if(points == null || points.Length < 3) throw new ArgumentException("A plane needs at least three points", "points");
			double cx = 0, cy = 0, cz = 0;
			foreach(Coord3D p in points) { cx += p.X; cy += p.Y; cz += p.Z; }
			cx /= points.Length; cy /= points.Length; cz /= points.Length;
			double[,] m = new double[3, 3];
			foreach(Coord3D p in points)
			{
				double[] d = { p.X - cx, p.Y - cy, p.Z - cz };
				for(int i = 0; i < 3; i++) for(int j = 0; j < 3; j++) m[i, j] += d[i] * d[j];
			}
			double[] normal = SmallestEigenvector(m);
			this._origin = new Coord3D(cx, cy, cz);
			this._normal = new Coord3D(normal[0], normal[1], normal[2]);
		}

		public virtual Coord3D Origin { get { return this._origin; } set { this._origin = value; } }
		public virtual Coord3D Normal { get { return this._normal; } set { this._normal = value; } }

		/// <summary>Eigenvector of the smallest eigenvalue of a symmetric 3x3 matrix (Jacobi rotations), unit length.</summary>
		private static double[] SmallestEigenvector(double[,] a)
		{
			double[,] v = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
			for(int sweep = 0; sweep < 50; sweep++)
			{
				double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
				if(off < 1e-15) break;
				for(int p = 0; p < 2; p++)
				{
					for(int q = p + 1; q < 3; q++)
					{
						if(Math.Abs(a[p, q]) < 1e-300) continue;
						double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
						double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
						if(theta == 0) t = 1;
						double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
						for(int k = 0; k < 3; k++)
						{
							double akp = a[k, p], akq = a[k, q];
							a[k, p] = c * akp - s * akq;
							a[k, q] = s * akp + c * akq;
						}
						for(int k = 0; k < 3; k++)
						{
							double apk = a[p, k], aqk = a[q, k];
							a[p, k] = c * apk - s * aqk;
							a[q, k] = s * apk + c * aqk;
						}
						for(int k = 0; k < 3; k++)
						{
							double vkp = v[k, p], vkq = v[k, q];
							v[k, p] = c * vkp - s * vkq;
							v[k, q] = s * vkp + c * vkq;
						}
					}
				}
			}
			int smallest = 0;
			for(int i = 1; i < 3; i++) if(a[i, i] < a[smallest, smallest]) smallest = i;
			double[] result = { v[0, smallest], v[1, smallest], v[2, smallest] };
			double norm = Math.Sqrt(result[0] * result[0] + result[1] * result[1] + result[2] * result[2]);
			for(int i = 0; i < 3; i++) result[i] /= norm;
			return result;
		}
	}

	/// <summary>A closed region bounded by clipping planes: the list of its planes.</summary>
	[Serializable]
	public class ClippingBoundary : CollectionBase
	{
		public ClippingBoundary() { }

		/// <summary>Gets the planes of the boundary.</summary>
		public Array ClippingPlanes { get { return this.InnerList.ToArray(typeof(ClippingPlane)); } }

		/// <summary>Adds a plane.</summary>
		public void Add(ClippingPlane plane) { this.List.Add(plane); }
	}

	/// <summary>A clipper whose boundary the user gives.</summary>
	[Serializable]
	public class ManualClipper
	{
		private string _clipperID;
		private string _name;
		private ClippingBoundary _boundary;

		public ManualClipper() { }
		public ManualClipper(ClippingBoundary boundary) { this._boundary = boundary; }

		public virtual string ClipperID { get { return this._clipperID; } set { this._clipperID = value; } }
		public string Name { get { return this._name; } set { this._name = value; } }
		/// <summary>Gets the boundary of the clipper.</summary>
		public ClippingBoundary ClipBoundary { get { return this._boundary; } }

		/// <summary>Sets the boundary of the clipper.</summary>
		public void SetClipBoundary(ClippingBoundary boundary) { this._boundary = boundary; }
	}

	/// <summary>The clippers applied to a laser's projection.</summary>
	[Serializable]
	public class ClipperSet : BindingList
	{
		/// <summary>Drops clippers that have lost their boundary; tells the views when any was dropped.</summary>
		public void RefreshClippers()
		{
			bool dropped = false;
			for(int i = this.Count - 1; i >= 0; i--)
			{
				ManualClipper clipper = this.List[i] as ManualClipper;
				if(clipper != null && clipper.ClipBoundary == null) { this.List.RemoveAt(i); dropped = true; }
			}
			if(dropped) this.OnChanged("List", new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.Reset, -1));
		}
	}
}
