// Stand-in for the Obratec framework's projector hardware as part 008 (MiraTro) reaches it: the laser manager,
// parallel-port projectors and their driver, projector frames, beam autofocus and galvo tables. No hardware is
// reached. A ParallelProjector simulates the device: it sits at a pose (SimulatedPose, tool → projector; by default
// 3000 units above the tool origin looking down) and "finds" a target where that pose puts it, within the search
// box around the galvo location it is sent to (or anywhere in its field when it has none), with a little noise.
namespace Obratec.CoreLaser.Lasers
{
	using System;
	using System.Collections;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Calibration;
	using Obratec.CoreLaser.Lasers.ParallelProjectors;
	using Obratec.CoreLaser.Projection.Projection3D;
	using Obratec.CoreLaser.Targets;
	using Obratec.DataBinding;
	using Obratec.Resources;

	public partial interface ILaser2D
	{
		/// <summary>Gets the frame mounted with the projector, or null.</summary>
		ILaserFrame ProjectorFrame { get; }
		/// <summary>Adds a frame to the projector and returns it.</summary>
		ILaserFrame AddFrame();
		/// <summary>Gets the beam focus control.</summary>
		IBeamAutoFocus BeamAutoFocuser { get; }
	}

	public partial class LaserGalvo
	{
		private LinearityTable _linearityTable;
		private ResponseTable _responseTable;

		public LinearityTable LinearityTable { get { return this._linearityTable; } set { this._linearityTable = value; } }
		public ResponseTable ResponseTable { get { return this._responseTable; } set { this._responseTable = value; } }
	}

	public partial class LaserProjector
	{
		private ILaserFrame _projectorFrame;
		private IBeamAutoFocus _beamAutoFocuser = new BeamAutoFocus(false, 0, 0, 0);
		private LaserModel _laserModel;

		public ILaserFrame ProjectorFrame { get { return this._projectorFrame; } }
		public IBeamAutoFocus BeamAutoFocuser { get { return this._beamAutoFocuser; } }

		public ILaserFrame AddFrame()
		{
			this._projectorFrame = new LaserFrame(this, ParallelProjector.DefaultScale);
			return this._projectorFrame;
		}

		LaserModel ILaser3D.Model
		{
			get
			{
				if(this._laserModel == null) this._laserModel = new LaserModel(this, ParallelProjector.DefaultScale);
				return this._laserModel;
			}
		}
	}

	/// <summary>A frame of targets mounted with a projector; its model maps frame coordinates to galvo coordinates.</summary>
	public interface ILaserFrame : IBindingSource, ITargetsBasedSystem
	{
	}

	/// <summary>A projector frame: its own targets and model, located and calibrated by its projector.</summary>
	public class LaserFrame : BindingSource, ILaserFrame
	{
		private readonly ILaser2D _laser;
		private readonly LaserTargetSet _targets = new LaserTargetSet();
		private readonly LaserModel _model;
		private readonly NormalCalibrator _calibrator = new NormalCalibrator();
		private bool _enablePrediction = true;
		private bool _resetParameters;

		public LaserFrame(ILaser2D laser, double scale)
		{
			this._laser = laser;
			this._model = new LaserModel(laser, scale);
			this._model.PropertyChanged += new ChangedEventHandler(this.OnModelChanged);
		}

		public LaserTargetSet Targets { get { return this._targets; } }
		public LaserModel Model { get { return this._model; } }
		public ILaser2D Laser2D { get { return this._laser; } }
		public NormalCalibrator Calibrator { get { return this._calibrator; } }
		public bool EnablePrediction { get { return this._enablePrediction; } set { this._enablePrediction = value; } }
		public bool ResetParameters { get { return this._resetParameters; } set { this._resetParameters = value; } }

		public void AutoCalibrate() { this._calibrator.Calibrate(this); }

		private void OnModelChanged(IBindingSource sender, string propertyPath, EventArgs arguments)
		{
			this.OnChanged("Model." + propertyPath, arguments);
		}
	}

	/// <summary>The beam focus control of a projector.</summary>
	public interface IBeamAutoFocus
	{
		bool HasBeamAutoFocus { get; }
		double GetBeamFocusDistance();
		/// <summary>Focuses at a distance and returns the distance reached.</summary>
		double SetBeamFocusDistance(double distance);
	}

	/// <summary>Stand-in for a focus drive: keeps the focus distance, limited to its travel.</summary>
	public class BeamAutoFocus : IBeamAutoFocus
	{
		private readonly bool _hasBeamAutoFocus;
		private readonly double _minimum;
		private readonly double _maximum;
		private double _distance;

		public BeamAutoFocus(bool hasBeamAutoFocus, double minimum, double maximum, double distance)
		{
			this._hasBeamAutoFocus = hasBeamAutoFocus;
			this._minimum = minimum;
			this._maximum = maximum;
			this._distance = distance;
		}

		public bool HasBeamAutoFocus { get { return this._hasBeamAutoFocus; } }

		public double GetBeamFocusDistance()
		{
			if(!this._hasBeamAutoFocus) throw new NotSupportedException("The projector has no beam autofocus");
			return this._distance;
		}

		public double SetBeamFocusDistance(double distance)
		{
			if(!this._hasBeamAutoFocus) throw new NotSupportedException("The projector has no beam autofocus");
			this._distance = Math.Max(this._minimum, Math.Min(this._maximum, distance));
			return this._distance;
		}
	}

	/// <summary>A driver that finds projectors on a connection.</summary>
	public interface ILaserDriver
	{
		/// <summary>Gets the projectors on the connection.</summary>
		Resource[] Search();
	}

	/// <summary>A galvo's linearity correction: theoretical against actual positions.</summary>
	[Serializable]
	public class LinearityTable
	{
		private readonly int[] _theoretical;
		private readonly int[] _actual;
		private readonly int _maximum;

		public LinearityTable(int[] theoretical, int[] actual, int maximum)
		{
			if(theoretical.Length != actual.Length) throw new ArgumentException("Both columns need the same length");
			this._theoretical = (int[]) theoretical.Clone();
			this._actual = (int[]) actual.Clone();
			this._maximum = maximum;
		}

		public int[] Theoretical { get { return (int[]) this._theoretical.Clone(); } }
		public int[] Actual { get { return (int[]) this._actual.Clone(); } }
		public int Maximum { get { return this._maximum; } }
	}

	/// <summary>A galvo's response times at a drive rate, with a delay.</summary>
	[Serializable]
	public class ResponseTable
	{
		private readonly double[] _times;
		private readonly int _rate;
		private readonly double _delay;

		public ResponseTable(double[] times, int rate, double delay)
		{
			this._times = (double[]) times.Clone();
			this._rate = rate;
			this._delay = delay;
		}

		public double[] Times { get { return (double[]) this._times.Clone(); } }
		public int Rate { get { return this._rate; } }
		public double Delay { get { return this._delay; } }
	}

	/// <summary>
	/// The registry of projectors: BeginSearch asks each driver for its projectors and registers them by serial number
	/// ("Resources.Available" lists the serials and changes raise that path); Lease hands one out while it has room
	/// for another user.
	/// </summary>
	public class LaserManager : ResourceManager
	{
		private readonly ArrayList _laserDrivers = new ArrayList();
		private readonly ArrayList _multicastConnections = new ArrayList();
		private bool _searching;

		public IList LaserDrivers { get { return this._laserDrivers; } }
		public IList MulticastConnections { get { return this._multicastConnections; } }
		/// <summary>Gets the registry itself, so that "Resources.Available" reaches Available.</summary>
		public ResourceManager Resources { get { return this; } }
		/// <summary>Gets whether the search goes on.</summary>
		public bool Searching { get { return this._searching; } }

		/// <summary>Registers the projectors the drivers find; the change is raised even when none is found.</summary>
		public void BeginSearch(bool continuous)
		{
			this._searching = continuous;
			foreach(ILaserDriver driver in this._laserDrivers)
			{
				foreach(Resource resource in driver.Search())
				{
					ILaser2D laser = resource as ILaser2D;
					if(laser != null && this.ResourceObject(laser.SerialNumber) == null) this.Register(laser.SerialNumber, resource);
				}
			}
			this.OnChanged("Available", EventArgs.Empty);
		}

		/// <summary>Leases a projector by serial number; null when it is unknown or has no room for another user.</summary>
		public object Lease(string serial)
		{
			Resource resource = this.ResourceObject(serial) as Resource;
			if(resource == null || !resource.TryLease()) return null;
			return resource;
		}

		protected override void OnChanged(string propertyPath, EventArgs arguments)
		{
			base.OnChanged(propertyPath == "Available" ? "Resources.Available" : propertyPath, arguments);
		}

		protected override void DisposeResources()
		{
			this._searching = false;
			base.DisposeResources();
		}
	}
}

namespace Obratec.CoreLaser.Lasers.ParallelProjectors
{
	using System;
	using System.Collections;
	using Obratec.Connections.Parallel;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Calibration;
	using Obratec.CoreLaser.Lasers.ParallelProjectors.GalvoTiming.DynamicTiming.Processing;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;
	using Obratec.CoreLaser.Targets;
	using Obratec.DataBinding;
	using Obratec.Resources;

	/// <summary>
	/// A target on a tool: its name and location in tool coordinates. (Kept out of Obratec.CoreLaser.Targets because
	/// part 007 has an application class of the same name used beside that namespace.)
	/// </summary>
	[Serializable]
	public class ToolTarget : IToolTarget
	{
		private readonly string _name;
		private readonly Coord3D _location;

		public ToolTarget(string name, ICoord3D location)
		{
			this._name = name;
			this._location = new Coord3D(location);
		}

		public string Name { get { return this._name; } }
		public ICoord3D Location { get { return this._location; } }
	}

	/// <summary>Stand-in for a projector on a parallel port (see the file header for what it simulates).</summary>
	public class ParallelProjector : Resource, ILaser2D, ITargetsBasedSystem
	{
		/// <summary>Galvo units per unit of x/z in the projector's frame: ±32767 units reach about ±39°.</summary>
		public const double DefaultScale = 40000;

		private readonly string _serialNumber;
		private readonly ParallelConnection _connection;
		private readonly LaserGalvo[] _galvos = { new LaserGalvo(), new LaserGalvo() };
		private readonly LaserTargetSet _targets = new LaserTargetSet();
		private readonly LaserModel _model;
		private readonly NormalCalibrator _calibrator = new NormalCalibrator();
		private readonly IBeamAutoFocus _beamAutoFocuser = new BeamAutoFocus(true, 500, 15000, 3000);
		private readonly Random _random;
		private DynTimingData _dynTiming;
		private ILaserFrame _projectorFrame;
		private bool _enablePrediction = true;
		private bool _resetParameters;
		private Transform _simulatedPose = new Transform(new Coord3D(1, 0, 0), new Coord3D(0, -1, 0), new Coord3D(0, 0, -1), new Coord3D(0, 0, 3000));
		private double _searchBoxRadius = 2000;
		private double _estimatedDistance;
		private bool _slowScan;
		private double _noiseLevel = 0.5;
		private double _temperature = 25.0;
		private double _laserOnTime;

		public ParallelProjector(string serialNumber, ParallelConnection connection)
		{
			this._serialNumber = serialNumber;
			this._connection = connection;
			this._galvos[0].SerialNumber = serialNumber + "-X";
			this._galvos[1].SerialNumber = serialNumber + "-Y";
			this._model = new LaserModel(this, DefaultScale);
			int seed = 17;
			foreach(char c in serialNumber) seed = seed * 31 + c;
			this._random = new Random(seed);
		}

		#region ILaser2D

		public string Name { get { return "Projector " + this._serialNumber; } }
		public string SerialNumber { get { return this._serialNumber; } }
		public ParallelConnection Connection { get { return this._connection; } }
		public LaserGalvo GalvoX { get { return this._galvos[StandAloneLaserHead.x]; } }
		public LaserGalvo GalvoY { get { return this._galvos[StandAloneLaserHead.y]; } }
		public DynTimingData DynTiming { get { return this._dynTiming; } set { this._dynTiming = value; } }
		public ILaserFrame ProjectorFrame { get { return this._projectorFrame; } }
		public IBeamAutoFocus BeamAutoFocuser { get { return this._beamAutoFocuser; } }

		public object CreateLocalObject(Type type, object argument)
		{
			return Activator.CreateInstance(type, new object[] { argument });
		}

		public ILaserTarget CreateLaserTarget(IToolTarget toolTarget)
		{
			return new ParallelProjectorTarget(this, toolTarget);
		}

		public object GetProjectedMenu() { return new Menu2D(); }

		public ICursor2D GetCursor() { return new Cursor2D(); }

		/// <summary>Gets a cursor the user moves with the mouse.</summary>
		public ICursor2D GetDirectMouseCursor() { return new ParallelProjectorCursor2D(); }

		/// <summary>Gets a cursor drawn straight by the galvos, which the user can drag and drop.</summary>
		public ICursor2D GetDirectCursor() { return new ParallelProjectorCursor2D(); }

		public ILaserFrame AddFrame()
		{
			this._projectorFrame = new LaserFrame(this, DefaultScale);
			return this._projectorFrame;
		}

		public void InsertTarget(ILaserTarget target, int index)
		{
			if(index > this._targets.Count) index = this._targets.Count;
			this._targets.Insert(index, target);
		}

		public void RemoveTarget(int index)
		{
			if(index >= 0 && index < this._targets.Count) this._targets.RemoveAt(index);
		}

		#endregion

		#region ITargetsBasedSystem

		public LaserTargetSet Targets { get { return this._targets; } }
		public LaserModel Model { get { return this._model; } }
		public ILaser2D Laser2D { get { return this; } }
		public NormalCalibrator Calibrator { get { return this._calibrator; } }
		public bool EnablePrediction { get { return this._enablePrediction; } set { this._enablePrediction = value; } }
		public bool ResetParameters { get { return this._resetParameters; } set { this._resetParameters = value; } }

		public void AutoCalibrate() { this._calibrator.Calibrate(this); }

		#endregion

		#region Device state

		/// <summary>Gets or sets where the projector really is: the tool-to-projector pose the simulation uses.</summary>
		public Transform SimulatedPose { get { return this._simulatedPose; } set { this._simulatedPose = value; } }
		/// <summary>Gets or sets the half-width (galvo units) of the box searched around a target's galvo location.</summary>
		public double SearchBoxRadius { get { return this._searchBoxRadius; } set { this._searchBoxRadius = value; } }
		/// <summary>Gets or sets the expected distance to the targets (tool units); 0 when not known.</summary>
		public double EstimatedDistance { get { return this._estimatedDistance; } set { this._estimatedDistance = value; } }
		/// <summary>Gets or sets whether targets are searched with the slow, fine scan.</summary>
		public bool SlowScan { get { return this._slowScan; } set { this._slowScan = value; } }
		/// <summary>Gets or sets the standard deviation (galvo units) of a found target's position.</summary>
		public double NoiseLevel { get { return this._noiseLevel; } set { this._noiseLevel = value; } }
		/// <summary>Gets or sets the projector's temperature (°C).</summary>
		public double Temperature { get { return this._temperature; } set { this._temperature = value; } }
		/// <summary>Gets or sets the hours the laser has been on.</summary>
		public double LaserOnTime { get { return this._laserOnTime; } set { this._laserOnTime = value; } }

		/// <summary>Where the beam really hits a tool point; null when it is behind the projector or out of reach.</summary>
		public ICoord2D SimulatedGalvo(ICoord3D tool)
		{
			ICoord2D g = this._model.Project(this._simulatedPose, tool);
			if(g == null) return null;
			if(g.X < this.GalvoX.MinimumPosition || g.X > this.GalvoX.MaximumPosition ||
				g.Y < this.GalvoY.MinimumPosition || g.Y > this.GalvoY.MaximumPosition) return null;
			return g;
		}

		/// <summary>A normally distributed offset with the noise level as standard deviation.</summary>
		internal double Noise()
		{
			if(this._noiseLevel <= 0) return 0;
			lock(this._random)
			{
				double u1 = 1.0 - this._random.NextDouble(), u2 = this._random.NextDouble();
				return this._noiseLevel * Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
			}
		}

		#endregion
	}

	/// <summary>A target as a ParallelProjector searches it (see the file header).</summary>
	public class ParallelProjectorTarget : BindingSource, ILaserTarget
	{
		private readonly ParallelProjector _laser;
		private readonly IToolTarget _toolTarget;
		private ICoord2D _galvoLocation = new Coord2D();
		private TargetState _state;
		private bool _found;

		public ParallelProjectorTarget(ParallelProjector laser, IToolTarget toolTarget)
		{
			this._laser = laser;
			this._toolTarget = toolTarget;
		}

		public string Name { get { return this._toolTarget.Name; } }
		public ICoord2D GalvoLocation { get { return this._galvoLocation; } set { this._galvoLocation = value == null ? null : new Coord2D(value); } }
		public TargetState State { get { return this._state; } set { this._state = value; this.OnChanged("State", EventArgs.Empty); } }
		public ICoord3D ToolLocation { get { return this._toolTarget.Location; } }
		public IToolTarget ToolTarget { get { return this._toolTarget; } }
		public ILaser2D Laser { get { return this._laser; } }
		public TargetImage Image { get { return new TargetImage(this._found); } }

		/// <summary>
		/// Searches the box around the galvo location (the whole field when there is none, or it is within 100 units of
		/// 0,0); on success the galvo location becomes where the target was found. Throws when it is not found.
		/// </summary>
		public void Locate()
		{
			this._found = false;
			ICoord2D truth = this._laser.SimulatedGalvo(this.ToolLocation);
			if(truth == null)
				throw new InvalidOperationException("Target " + this.Name + " not found: it is out of the projector's reach");
			bool fullField = this._galvoLocation == null || this._galvoLocation.Magnitude < 100;
			double r = this._laser.SearchBoxRadius;
			if(!fullField && (Math.Abs(truth.X - this._galvoLocation.X) > r || Math.Abs(truth.Y - this._galvoLocation.Y) > r))
				throw new InvalidOperationException(string.Format("Target {0} not found within {1} galvo units of {2}", this.Name, r, this._galvoLocation));
			this._galvoLocation = new Coord2D(truth.X + this._laser.Noise(), truth.Y + this._laser.Noise());
			this._found = true;
			this.State = TargetState.Located;
		}
	}

	/// <summary>A cursor drawn straight by the galvos, with its pulse and size settings.</summary>
	public class ParallelProjectorCursor2D : Cursor2D
	{
		private int _pulseDelay;
		private double _cursorSize;
		private double _projectingDistance;

		public int PulseDelay { get { return this._pulseDelay; } set { this._pulseDelay = value; } }
		public double CursorSize { get { return this._cursorSize; } set { this._cursorSize = value; } }
		public double ProjectingDistance { get { return this._projectingDistance; } set { this._projectingDistance = value; } }
	}

	/// <summary>Finds the projectors on a parallel port (the stand-in port's AttachedSerials), once each.</summary>
	public class ParallelLaserDriver : ILaserDriver, IDisposable
	{
		private readonly ParallelConnection _connection;
		private readonly Hashtable _projectors = new Hashtable();

		public ParallelLaserDriver(ParallelConnection connection) { this._connection = connection; }

		public Resource[] Search()
		{
			ArrayList found = new ArrayList();
			foreach(string serial in this._connection.AttachedSerials)
			{
				if(!this._projectors.ContainsKey(serial)) this._projectors[serial] = new ParallelProjector(serial, this._connection);
				found.Add(this._projectors[serial]);
			}
			return (Resource[]) found.ToArray(typeof(Resource));
		}

		public void Dispose() { this._connection.Dispose(); }
	}
}

namespace Obratec.CoreLaser.Lasers.ParallelProjectors.GalvoTiming.DynamicTiming.Processing
{
	using System;
	using System.Globalization;
	using System.IO;

	/// <summary>Reads a dynamic timing table (.dyn): lines of numbers; the stand-in only checks them.</summary>
	public class DynamicTimingTable
	{
		public static DynTimingData Load(StreamReader reader)
		{
			string line;
			while((line = reader.ReadLine()) != null)
			{
				foreach(string field in line.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
					double.Parse(field, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			return new DynTimingData();
		}
	}
}
