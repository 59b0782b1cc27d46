// Stand-in for the laser projector hardware of the Obratec framework (Obratec.CoreLaser.*): projector, galvos,
// calibrator, targets, projected menu and cursor, display context. No hardware is reached: each object keeps the
// values set on it in memory and raises the events its callers wait for when the matching method is called
// (LaserProjector.MoveGalvos, ProjectorCursor2D.Drop, Menu2D.Select, LaserTarget.Locate).
// Several types are partial so that part 008's additions (stubs/Obratec/MiraTro) can extend them.
namespace Obratec.CoreLaser.Calibration
{
	using System;
	using Obratec.DataBinding;

	/// <summary>The projector's calibrator settings.</summary>
	public partial class NormalCalibrator : BindingSource
	{
		private int _minimumTargetCount = 4;
		private double _errorTolerance;
		private double _refinementTolerance;
		private int _refinementLevel;
		private int _timeout;
		private bool _forceCalibrate;

		public int MinimumTargetCount { get { return this._minimumTargetCount; } set { this._minimumTargetCount = value; } }
		public double ErrorTolerance { get { return this._errorTolerance; } set { this._errorTolerance = value; } }
		public double RefinementTolerance { get { return this._refinementTolerance; } set { this._refinementTolerance = value; } }
		public int RefinementLevel { get { return this._refinementLevel; } set { this._refinementLevel = value; } }
		public int Timeout { get { return this._timeout; } set { this._timeout = value; } }
		public bool ForceCalibrate { get { return this._forceCalibrate; } set { this._forceCalibrate = value; } }
	}
}

namespace Obratec.CoreLaser.Lasers
{
	using System;
	using System.Collections;
	using System.Xml.Serialization;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Calibration;
	using Obratec.CoreLaser.Lasers.ParallelProjectors.GalvoTiming.DynamicTiming.Processing;
	using Obratec.CoreLaser.Projection.Clipping;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;
	using Obratec.CoreLaser.Projection.Projection3D;
	using Obratec.CoreLaser.Targets;
	using Obratec.DataBinding;

	/// <summary>One galvo (mirror axis) of a laser; positions are in galvo units.</summary>
	[Serializable]
	public partial class LaserGalvo : BindingSource
	{
		/// <summary>Raised when a laser's galvos reach the positions they were sent to.</summary>
		public delegate void PositionedEventHandler(object sender, EventArgs e);

		/// <summary>Raised when any laser's galvos have been positioned.</summary>
		public static event PositionedEventHandler EventGalvosPositioned;

		private string _serialNumber;
		private double _position = 32768;

		public string SerialNumber { get { return this._serialNumber; } set { this._serialNumber = value; } }
		public double CenterPosition { get { return 32768; } }
		public double MinimumPosition { get { return 0; } }
		public double MaximumPosition { get { return 65535; } }
		/// <summary>Gets or sets the galvo's position.</summary>
		public double Position { get { return this._position; } set { this._position = value; this.OnChanged("Position", EventArgs.Empty); } }

		/// <summary>Raises EventGalvosPositioned.</summary>
		public static void OnGalvosPositioned(object sender)
		{
			PositionedEventHandler handler = EventGalvosPositioned;
			if(handler != null) handler(sender, EventArgs.Empty);
		}
	}

	/// <summary>A laser projector drawing in galvo coordinates.</summary>
	public partial interface ILaser2D
	{
		string Name { get; }
		string SerialNumber { get; }
		LaserGalvo GalvoX { get; }
		LaserGalvo GalvoY { get; }
		DynTimingData DynTiming { get; set; }
		/// <summary>Creates an object of the given type bound to this laser (its constructor takes the argument).</summary>
		object CreateLocalObject(Type type, object argument);
		/// <summary>Creates a target of this laser for a tool target.</summary>
		ILaserTarget CreateLaserTarget(IToolTarget toolTarget);
		/// <summary>Gets a new projected menu.</summary>
		object GetProjectedMenu();
		/// <summary>Gets the projected cursor.</summary>
		ICursor2D GetCursor();
		/// <summary>Inserts a target into the laser's target list.</summary>
		void InsertTarget(ILaserTarget target, int index);
		/// <summary>Removes a target from the laser's target list.</summary>
		void RemoveTarget(int index);
	}

	/// <summary>
	/// Stand-in for a laser projector: keeps its galvos, targets, calibrator, menu, cursor, clippers and user tool
	/// transform in memory.
	/// </summary>
	public partial class LaserProjector : BindingSource, ILaser2D, ILaser3D
	{
		private string _name;
		private string _serialNumber;
		private string _fullName;
		private readonly LaserGalvo[] _galvos = { new LaserGalvo(), new LaserGalvo() };
		private readonly LaserTargetSet _targets = new LaserTargetSet();
		private readonly NormalCalibrator _calibrator = new NormalCalibrator();
		private readonly Menu2D _projectedMenu = new Menu2D();
		private readonly ProjectorCursor2D _cursor = new ProjectorCursor2D();
		private DynTimingData _dynTiming;
		private readonly ArrayList _manualClippers = new ArrayList();
		private ICoord3D[] _toolDirections = { new Coord3D(1, 0, 0), new Coord3D(0, 1, 0), new Coord3D(0, 0, 1) };
		private ICoord3D _toolTranslation = new Coord3D();
		private bool _showCalibrationGrid;
		private bool _showClipPlanes;

		public LaserProjector() : this("0") { }

		public LaserProjector(string serialNumber)
		{
			this._serialNumber = serialNumber;
			this._name = "Laser " + serialNumber;
			this._fullName = this._name;
		}

		public string Name { get { return this._name; } set { this._name = value; } }
		public string SerialNumber { get { return this._serialNumber; } set { this._serialNumber = value; } }
		/// <summary>Gets or sets the name the projector is registered under.</summary>
		public string FullName { get { return this._fullName; } set { this._fullName = value; } }
		[XmlIgnore]
		public LaserGalvo GalvoX { get { return this._galvos[StandAloneLaserHead.x]; } }
		[XmlIgnore]
		public LaserGalvo GalvoY { get { return this._galvos[StandAloneLaserHead.y]; } }
		[XmlIgnore]
		public DynTimingData DynTiming { get { return this._dynTiming; } set { this._dynTiming = value; } }
		/// <summary>Gets the targets the laser projects.</summary>
		[XmlIgnore]
		public LaserTargetSet Targets { get { return this._targets; } }
		/// <summary>Gets the laser's calibrator.</summary>
		[XmlIgnore]
		public NormalCalibrator Calibrator { get { return this._calibrator; } }
		/// <summary>Gets the menu the laser projects.</summary>
		[XmlIgnore]
		public Menu2D ProjectedMenu { get { return this._projectedMenu; } }
		/// <summary>Gets or sets whether the calibration grid is projected.</summary>
		[XmlIgnore]
		public bool ShowCalibrationGrid { get { return this._showCalibrationGrid; } set { this._showCalibrationGrid = value; this.OnChanged("ShowCalibrationGrid", EventArgs.Empty); } }
		/// <summary>Gets or sets whether the clip planes are projected.</summary>
		[XmlIgnore]
		public bool ShowClipPlanes { get { return this._showClipPlanes; } set { this._showClipPlanes = value; this.OnChanged("ShowClipPlanes", EventArgs.Empty); } }

		public object CreateLocalObject(Type type, object argument)
		{
			return Activator.CreateInstance(type, new object[] { argument });
		}

		public ILaserTarget CreateLaserTarget(IToolTarget toolTarget)
		{
			return new Obratec.CoreLaser.Targets.LaserTarget(this, toolTarget);
		}

		public object GetProjectedMenu() { return new Menu2D(); }

		public ICursor2D GetCursor() { return this._cursor; }

		public void InsertTarget(ILaserTarget target, int index)
		{
			if(index > this._targets.Count) index = this._targets.Count;
			this._targets.Insert(index, target);
		}

		public void RemoveTarget(int index)
		{
			if(index >= 0 && index < this._targets.Count) this._targets.RemoveAt(index);
		}

		#region ILaser3D

		[XmlIgnore]
		public ILaser2D Laser2D { get { return this; } }
		/// <summary>Gets the clippers applied to the projection.</summary>
		[XmlIgnore]
		public ManualClipper[] ManualClippers { get { return (ManualClipper[]) this._manualClippers.ToArray(typeof(ManualClipper)); } }
		/// <summary>Gets the axis directions of the user tool transform.</summary>
		[XmlIgnore]
		public ICoord3D[] ToolDirections { get { return this._toolDirections; } }
		/// <summary>Gets the translation of the user tool transform.</summary>
		[XmlIgnore]
		public ICoord3D ToolTranslation { get { return this._toolTranslation; } }

		public void AddManualClippers(ManualClipper[] clippers, bool replace)
		{
			if(replace) this._manualClippers.Clear();
			this._manualClippers.AddRange(clippers);
			this.OnChanged("ManualClippers", EventArgs.Empty);
		}

		public void SetUserToolTransform(ICoord3D[] directions, ICoord3D translation)
		{
			this._toolDirections = directions;
			this._toolTranslation = translation;
			this.OnChanged("ToolTranslation", EventArgs.Empty);
		}

		#endregion

		/// <summary>Sends both galvos to a position and reports them positioned.</summary>
		public void MoveGalvos(ICoord2D position)
		{
			this.GalvoX.Position = position.X;
			this.GalvoY.Position = position.Y;
			LaserGalvo.OnGalvosPositioned(this);
		}

	}
}

namespace Obratec.CoreLaser.Targets
{
	using System;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Lasers;
	using Obratec.DataBinding;

	/// <summary>
	/// Stand-in for a target of a laser: locating it needs a galvo location to look at, and finds the target there.
	/// </summary>
	public partial class LaserTarget : BindingSource, ILaserTarget
	{
		private readonly ILaser2D _laser;
		private readonly IToolTarget _toolTarget;
		private ICoord2D _galvoLocation;
		private TargetState _state;

		public LaserTarget(ILaser2D laser, IToolTarget toolTarget)
		{
			this._laser = laser;
			this._toolTarget = toolTarget;
		}

		public string Name { get { return this._toolTarget == null ? null : this._toolTarget.Name; } }
		public ICoord2D GalvoLocation { get { return this._galvoLocation; } set { this._galvoLocation = value == null ? null : new Coord2D(value); } }
		public TargetState State { get { return this._state; } set { this._state = value; } }
		public ICoord3D ToolLocation { get { return this._toolTarget == null ? null : this._toolTarget.Location; } }
		public IToolTarget ToolTarget { get { return this._toolTarget; } }
		public ILaser2D Laser { get { return this._laser; } }

		/// <summary>Looks for the target at its galvo location; throws when there is none to look at.</summary>
		public void Locate()
		{
			if(this._galvoLocation == null) throw new InvalidOperationException("Target " + this.Name + " not found: no galvo location to search");
			this._state = TargetState.Located;
			this.OnChanged("State", EventArgs.Empty);
		}
	}
}

namespace Obratec.CoreLaser.Projection
{
	using System;
	using System.Collections;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Projection.Projection3D;
	using Obratec.DataBinding;

	/// <summary>Splits what a display context shows among its lasers.</summary>
	public interface IDisplayDistributor
	{
		/// <summary>Gets or sets the context distributed.</summary>
		DisplayContext DisplayContext { get; set; }
		/// <summary>Gets where a target at a galvo location is displayed.</summary>
		ICoord2D DisplayTarget(Coord2D location);
	}

	/// <summary>A distributor showing a target where it is.</summary>
	public class DisplayDistributor : IDisplayDistributor
	{
		private DisplayContext _context;

		public DisplayContext DisplayContext { get { return this._context; } set { this._context = value; } }

		public virtual ICoord2D DisplayTarget(Coord2D location) { return new Coord2D(location); }
	}

	/// <summary>A group of lasers showing one display.</summary>
	public partial class DisplayContext : BindingSource, IEnumerable
	{
		private readonly ArrayList _lasers = new ArrayList();
		private IDisplayDistributor _distributor;

		/// <summary>Gets the laser with a serial number, or null.</summary>
		public ILaser3D this[string serial]
		{
			get
			{
				foreach(ILaser3D laser in this._lasers) if(laser.Laser2D.SerialNumber == serial) return laser;
				return null;
			}
		}

		public ILaser3D this[int index] { get { return (ILaser3D) this._lasers[index]; } }
		public int Count { get { return this._lasers.Count; } }

		/// <summary>Adds lasers to the context.</summary>
		public void AddRange(ILaser3D[] lasers)
		{
			this._lasers.AddRange(lasers);
			this.OnChanged("Lasers", EventArgs.Empty);
		}

		/// <summary>Gets or sets the distributor of the context.</summary>
		public IDisplayDistributor Distributor
		{
			get { return this._distributor; }
			set
			{
				this._distributor = value;
				if(value != null) value.DisplayContext = this;
				this.OnChanged("Distributor", EventArgs.Empty);
			}
		}

		/// <summary>Gets the distributor of the context.</summary>
		public IDisplayDistributor DisplayDistributor { get { return this.Distributor; } }

		public IEnumerator GetEnumerator() { return this._lasers.GetEnumerator(); }
	}
}

namespace Obratec.CoreLaser.Projection.Projection3D
{
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Lasers;
	using Obratec.CoreLaser.Projection.Clipping;
	using Obratec.DataBinding;

	/// <summary>A laser projecting in tool (3D) coordinates.</summary>
	public partial interface ILaser3D : IBindingSource
	{
		ILaser2D Laser2D { get; }
		/// <summary>Adds clippers to the projection, replacing the ones there when asked.</summary>
		void AddManualClippers(ManualClipper[] clippers, bool replace);
		/// <summary>Sets the transform from the user's tool to the laser's frame.</summary>
		void SetUserToolTransform(ICoord3D[] directions, ICoord3D translation);
	}
}

namespace Obratec.CoreLaser.Projection.Projection2D.Controls
{
	using System;
	using Obratec.Coordinates;
	using Obratec.DataBinding;

	/// <summary>A menu projected by a laser.</summary>
	public interface IMenu2D
	{
		/// <summary>Gets the name of the icon last selected.</summary>
		string SelectedIconName { get; }
		/// <summary>Raised when the user selects an icon.</summary>
		event EventHandler Selected;
	}

	/// <summary>Stand-in for a projected menu: holds its icons; Select reports the user's choice.</summary>
	public partial class Menu2D : BindingList, IMenu2D
	{
		private Coord2D _origin = new Coord2D();
		private string _selectedIconName;

		/// <summary>Gets or sets where the menu is projected.</summary>
		public Coord2D Origin { get { return this._origin; } set { this._origin = value; } }
		public string SelectedIconName { get { return this._selectedIconName; } }
		public event EventHandler Selected;

		/// <summary>Selects an icon by name, as the user does at the projected menu.</summary>
		public void Select(string iconName)
		{
			this._selectedIconName = iconName;
			EventHandler handler = this.Selected;
			if(handler != null) handler(this, EventArgs.Empty);
		}
	}

	/// <summary>A cursor projected by a laser.</summary>
	public interface ICursor2D
	{
		string Name { get; set; }
		ICoord2D Location { get; set; }
		bool Displaying { get; set; }
		/// <summary>Raised when the user drops the cursor.</summary>
		event EventHandler Dropped;
		/// <summary>Moves the cursor by an offset.</summary>
		void IncrementLocation(Coord2D offset);
	}

	/// <summary>
	/// Stand-in for a projected cursor: keeps its place; Drop reports the user dropping it. The stand-in's user drops
	/// it where it stands each time it is shown.
	/// </summary>
	public class ProjectorCursor2D : BindingSource, ICursor2D
	{
		private string _name;
		private Coord2D _location = new Coord2D(32768, 32768);
		private bool _displaying;

		public string Name { get { return this._name; } set { this._name = value; } }
		public ICoord2D Location { get { return this._location; } set { this._location = new Coord2D(value); this.OnChanged("Location", EventArgs.Empty); } }
		public bool Displaying { get { return this._displaying; } set { this._displaying = value; if(value) this.Drop(); } }
		public event EventHandler Dropped;

		public void IncrementLocation(Coord2D offset)
		{
			this.Location = this._location + offset;
		}

		/// <summary>Drops the cursor where it is, as the user does.</summary>
		public void Drop()
		{
			EventHandler handler = this.Dropped;
			if(handler != null) handler(this, EventArgs.Empty);
		}
	}

	/// <summary>A text icon projected by a laser.</summary>
	[Serializable]
	public class TextIcon2D
	{
	}
}

namespace Obratec.License.Hasp
{
	using System;

	/// <summary>
	/// Stand-in for the driver of the HASP licence keys: it finds no key attached, so nothing can be read from one.
	/// There is no way to make a key here.
	/// </summary>
	public sealed class HaspKey
	{
		private HaspKey() { }

		/// <summary>Gets the keys attached to this machine or the network; none here.</summary>
		public static HaspKey[] FindKeys() { return new HaspKey[0]; }

		/// <summary>Gets the key's identifier.</summary>
		public string Id { get { throw new InvalidOperationException("No HASP key"); } }
		/// <summary>Gets whether the key is a network (floating) key.</summary>
		public bool Floating { get { throw new InvalidOperationException("No HASP key"); } }
		/// <summary>Reads the features (licences) stored in the key.</summary>
		public HaspFeature[] ReadFeatures() { throw new InvalidOperationException("No HASP key"); }
	}

	/// <summary>A feature (licence) read from a key.</summary>
	public struct HaspFeature
	{
		public short Id;
		public short Count;
		/// <summary>Expiry date; DateTime.MaxValue for none.</summary>
		public DateTime Expire;
		public bool Enabled;
	}
}
