// Stand-in for the Obratec framework's 3D display types used by part 008 (MiraTro): the display list of a display
// context and its distribution among the context's lasers, displayable objects, and the Laser3D wrapper of a leased
// projector. Distribution is real (model validity, error tolerance, galvo reach); drawing is left to the hardware.
namespace Obratec.CoreLaser.Projection.Projection3D
{
	using System;
	using System.Collections;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Calibration;
	using Obratec.CoreLaser.Lasers;
	using Obratec.CoreLaser.Lasers.ParallelProjectors;
	using Obratec.CoreLaser.Projection.Clipping;
	using Obratec.CoreLaser.Targets;
	using Obratec.DataBinding;

	public partial interface ILaser3D
	{
		/// <summary>Gets the laser's tool-to-galvo model.</summary>
		LaserModel Model { get; }
	}

	/// <summary>Something displayed: a collection of 3D polygons.</summary>
	public interface IObject3D : ICollection
	{
		/// <summary>Gets the worst calibration error (galvo units) of a laser that may still draw the object; 0 for any.</summary>
		double ErrorTolerance { get; }
	}

	/// <summary>A displayed object made of polygons.</summary>
	[Serializable]
	public class Object3D : IObject3D
	{
		private readonly IPolygon3D[] _polygons;
		private double _errorTolerance;

		public Object3D(IPolygon3D[] polygons)
		{
			if(polygons == null) throw new ArgumentNullException("polygons");
			this._polygons = (IPolygon3D[]) polygons.Clone();
		}

		public double ErrorTolerance { get { return this._errorTolerance; } set { this._errorTolerance = value; } }

		public int Count { get { return this._polygons.Length; } }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return this._polygons.SyncRoot; } }
		public void CopyTo(Array array, int index) { this._polygons.CopyTo(array, index); }
		public IEnumerator GetEnumerator() { return this._polygons.GetEnumerator(); }
	}

	/// <summary>
	/// A leased projector drawing in the user's coordinates: the user tool transform takes them to the tool
	/// coordinates the projector's model is calibrated in. Raises "Paused", "ManualClippers", "UserToolTransform" and
	/// "Model.*" (when the model changes). Disposing it gives the lease back.
	/// </summary>
	public class Laser3D : BindingSource, ILaser3D
	{
		private readonly ILaser2D _laser2D;
		private LaserModel _model;
		private readonly ChangedEventHandler _modelChanged;
		private readonly ArrayList _manualClippers = new ArrayList();
		private Transform _userToolTransform = new Transform(new Coord3D(), new Coord3D());
		private bool _paused;

		public Laser3D(ILaser2D laser2D)
		{
			this._laser2D = laser2D;
			ITargetsBasedSystem system = laser2D as ITargetsBasedSystem;
			this._model = system != null ? system.Model : new LaserModel(laser2D, ParallelProjector.DefaultScale);
			this._modelChanged = new ChangedEventHandler(this.OnModelChanged);
			this._model.PropertyChanged += this._modelChanged;
		}

		public ILaser2D Laser2D { get { return this._laser2D; } }
		public LaserModel Model { get { return this._model; } }

		/// <summary>Gets or sets whether projection is held.</summary>
		public bool Paused
		{
			get { return this._paused; }
			set { this._paused = value; this.OnChanged("Paused", EventArgs.Empty); }
		}

		/// <summary>Gets the user-to-tool transform (a copy).</summary>
		public Transform UserToolTransform { get { return Transform.Multply(this._userToolTransform, new Transform(new Coord3D(), new Coord3D())); } }

		public ManualClipper[] ManualClippers { get { return (ManualClipper[]) this._manualClippers.ToArray(typeof(ManualClipper)); } }

		public void AddManualClippers(ManualClipper[] clippers, bool replace)
		{
			if(replace) this._manualClippers.Clear();
			this._manualClippers.AddRange(clippers);
			this.OnChanged("ManualClippers", EventArgs.Empty);
		}

		public void SetUserToolTransform(ICoord3D[] directions, ICoord3D translation)
		{
			this._userToolTransform = new Transform(directions[0], directions[1], directions[2], translation);
			this.OnChanged("UserToolTransform", EventArgs.Empty);
		}

		/// <summary>Tells whether the laser can draw a point given in user coordinates (valid model, within reach).</summary>
		public bool Reaches(ICoord3D userPoint)
		{
			return this._model.InRange(this._userToolTransform.TransformPoint(userPoint));
		}

		private void OnModelChanged(IBindingSource sender, string propertyPath, EventArgs arguments)
		{
			this.OnChanged("Model." + propertyPath, arguments);
		}

		protected override void DisposeResources()
		{
			this._model.PropertyChanged -= this._modelChanged;
			Obratec.Resources.Resource lease = this._laser2D as Obratec.Resources.Resource;
			if(lease != null) lease.Dispose();
			base.DisposeResources();
		}
	}
}

namespace Obratec.CoreLaser.Projection
{
	using System;
	using System.Collections;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Projection.Projection3D;

	/// <summary>
	/// What a display context shows. Changes made outside BeginUpdate/EndUpdate, and the end of the outermost update,
	/// distribute the list among the context's lasers again. Unbalanced EndUpdate calls are tolerated.
	/// </summary>
	public class DisplayList : IEnumerable
	{
		private readonly DisplayContext _context;
		private readonly ArrayList _objects = new ArrayList();
		private int _updating;

		internal DisplayList(DisplayContext context) { this._context = context; }

		public int Count { get { return this._objects.Count; } }
		public IObject3D this[int index] { get { return (IObject3D) this._objects[index]; } }

		public void BeginUpdate() { this._updating++; }

		public void EndUpdate()
		{
			if(this._updating > 0) this._updating--;
			if(this._updating == 0) this._context.Distribute();
		}

		public void Add(IObject3D item) { this._objects.Add(item); this.Changed(); }
		public void AddRange(IObject3D[] items) { this._objects.AddRange(items); this.Changed(); }
		public void Remove(IObject3D item) { this._objects.Remove(item); this.Changed(); }
		public void Clear() { this._objects.Clear(); this.Changed(); }

		public IObject3D[] ToArray() { return (IObject3D[]) this._objects.ToArray(typeof(IObject3D)); }
		public IEnumerator GetEnumerator() { return this._objects.GetEnumerator(); }

		private void Changed()
		{
			if(this._updating == 0) this._context.Distribute();
		}
	}

	public partial class DisplayContext
	{
		private DisplayList _displayList;
		private Hashtable _distributedLists = new Hashtable();

		/// <summary>Gets what the context shows.</summary>
		public DisplayList DisplayList
		{
			get
			{
				if(this._displayList == null) this._displayList = new DisplayList(this);
				return this._displayList;
			}
		}

		/// <summary>Gets each laser's share of the display list: serial number → IObject3D[].</summary>
		public IDictionary DistributedLists { get { return this._distributedLists; } }

		/// <summary>Splits the display list among the lasers through the distributor and raises "DistributedLists".</summary>
		internal void Distribute()
		{
			ObjectDisplayDistributor distributor = this.Distributor as ObjectDisplayDistributor;
			if(distributor == null) distributor = new NormalDisplayDistributor();
			Hashtable shares = new Hashtable();
			foreach(ILaser3D laser in this._lasers) shares[laser.Laser2D.SerialNumber] = new ArrayList();
			foreach(IObject3D item in this.DisplayList.ToArray())
			{
				foreach(ILaser3D laser in distributor.Assign(this, item))
					((ArrayList) shares[laser.Laser2D.SerialNumber]).Add(item);
			}
			Hashtable lists = new Hashtable();
			foreach(DictionaryEntry entry in shares) lists[entry.Key] = ((ArrayList) entry.Value).ToArray(typeof(IObject3D));
			this._distributedLists = lists;
			this.OnChanged("DistributedLists", EventArgs.Empty);
		}

		/// <summary>A new laser set or distributor distributes the display list again.</summary>
		protected override void OnChanged(string propertyPath, EventArgs arguments)
		{
			base.OnChanged(propertyPath, arguments);
			if(propertyPath == "Lasers" || propertyPath == "Distributor") this.Distribute();
		}

		/// <summary>Gives back the leases of the context's Laser3D wrappers.</summary>
		protected override void DisposeResources()
		{
			foreach(ILaser3D laser in this._lasers)
			{
				Laser3D wrapper = laser as Laser3D;
				if(wrapper != null) wrapper.Dispose();
			}
			this._lasers.Clear();
			this._distributedLists = new Hashtable();
			base.DisposeResources();
		}
	}

	/// <summary>A distributor that decides which lasers draw each displayed object.</summary>
	public abstract class ObjectDisplayDistributor : DisplayDistributor
	{
		/// <summary>Gets the lasers of the context that draw an object.</summary>
		public abstract ILaser3D[] Assign(DisplayContext context, IObject3D item);

		/// <summary>
		/// Tells whether a laser may draw the object (valid model, calibration within the object's tolerance) and which
		/// share of the object's points it reaches.
		/// </summary>
		protected static double Reach(ILaser3D laser, IObject3D item)
		{
			if(!laser.Model.Valid) return 0;
			if(item.ErrorTolerance > 0 && laser.Model.WorstError > item.ErrorTolerance) return 0;
			Laser3D wrapper = laser as Laser3D;
			int points = 0, reached = 0;
			foreach(IPolygon3D polygon in item)
			{
				foreach(ICoord3D point in polygon)
				{
					points++;
					if(wrapper != null ? wrapper.Reaches(point) : laser.Model.InRange(point)) reached++;
				}
			}
			return points == 0 ? 0 : (double) reached / points;
		}

		/// <summary>The laser reaching the largest share of the object (the first on a tie), or none.</summary>
		protected static ILaser3D[] Best(DisplayContext context, IObject3D item)
		{
			ILaser3D best = null;
			double bestReach = 0;
			foreach(ILaser3D laser in context)
			{
				double reach = Reach(laser, item);
				if(reach > bestReach) { best = laser; bestReach = reach; }
			}
			return best == null ? new ILaser3D[0] : new ILaser3D[] { best };
		}
	}

	/// <summary>Each object is drawn by one laser: the one that reaches most of it.</summary>
	public class NormalDisplayDistributor : ObjectDisplayDistributor
	{
		public override ILaser3D[] Assign(DisplayContext context, IObject3D item)
		{
			return Best(context, item);
		}
	}

	/// <summary>
	/// For lasers whose areas overlap: each object is drawn by every laser that reaches all of it; when none does, by
	/// the one that reaches most of it.
	/// </summary>
	public class OverlappedDisplayDistributor : ObjectDisplayDistributor
	{
		public override ILaser3D[] Assign(DisplayContext context, IObject3D item)
		{
			ArrayList all = new ArrayList();
			foreach(ILaser3D laser in context)
				if(Reach(laser, item) >= 1.0) all.Add(laser);
			return all.Count > 0 ? (ILaser3D[]) all.ToArray(typeof(ILaser3D)) : Best(context, item);
		}
	}
}
