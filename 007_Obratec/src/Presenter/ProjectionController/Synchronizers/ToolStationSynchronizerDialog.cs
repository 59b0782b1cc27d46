namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;
	using System.Threading;
	using System.Collections;
	using System.Windows.Forms;
	
	using ErrorLibrary;

	using Obratec.Core;
	using Obratec.Messaging;
	using Obratec.ErrorManager;
	using Obratec.Resources;

	using Obratec.Config;
	using Obratec.Logging;
	using Obratec.Repository;
	using Obratec.Application;
	using Obratec.CoreLaser;
	using Obratec.Coordinates;
	using Obratec.Application.LaserEdge;
	using Obratec.Application.LaserEdge.LaserMount;
	using Obratec.Application.LaserEdge.ToolStation;
	using Obratec.CoreLaser.Lasers;
	using Obratec.CoreLaser.Calibration;
	using Obratec.CoreLaser.Projection;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;
	using Obratec.Application.LaserEdge.ToolPerspective;
	using LaserTarget = Obratec.Application.LaserEdge.ToolPerspective.LaserTarget;

	using Obratec.Presenter.ProjectionController.TargetLocation;
	
	#endregion

	/// <summary>
	/// Provides a simple dynamic synchronization object wherein
	/// all changes made to the lead list are reflected in the synced list and 
	/// changes to the synced list are reflected in the lead list IF a destination
	/// and a conversion routine are provided.  
	/// </summary>
	public partial class ToolStationSynchronizer : SynchronizerBase
	{
		#region Event Handling

		/// <summary>
		/// LoadedHandler - Event handler delegate for toolstation load events
		/// </summary>
		public delegate void LoadedHandler(object source, EventArgs args);
		/// <summary>
		/// EventLoaded - Event routine called when a toolstation has been loaded and all its parts are repective event handlers called.
		/// </summary>
		public static event LoadedHandler EventLoaded;

		#endregion

		#region Private member variables

		[NonSerialized]
		private Log vtkLog;
		private ArrayList _toolPerspectiveSyncs;
		private ToolSynchronizer _toolSync;
		private ResourceManager _laserManager;

		#endregion

		#region Construction / Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="toolStation">The ToolStation to be synchronized.</param>
		/// <param name="laserManager">The laser manager controlling all knowledge of lasers for the ToolStationSynchronizer.</param>
		public ToolStationSynchronizer(ToolStation toolStation, ResourceManager laserManager)
		{

			this.vtkLog = new Log(Obratec.ErrorManager.ErrorManager.GetMethodName());
			// This is a static event, so it holds a reference to this instance and keeps it from
			// being collected until the handler is removed.
			LaserGalvo.EventGalvosPositioned += new LaserGalvo.PositionedEventHandler(OnGalvosPositioned);
			// ToolStation casts ModelObject back, so this must be a ToolStation; DisplayContext
			// also needs its DisplayDistributor to be set.
			this.ModelObject = toolStation;

			this._laserManager = laserManager;
		}

		/// <summary>
		/// Initializes the object.
		/// </summary>
		public override void Initialize()
		{
			// ToolStation.Tool and its LaserProjector must be non-null. The projector is looked up
			// in the laser manager by FullName and cast to LaserProjector, which throws
			// InvalidCastException for another resource type.
			this._toolSync = new ToolSynchronizer(
				this.ToolStation.Tool, 
				(LaserProjector) this.LaserManager.ResourceObject(this.ToolStation.Tool.LaserProjector.FullName));

			this.WriteVerbose(this.ClassType, Obratec.ErrorManager.ErrorManager.GetMethodName(), "constructing tool perspectives...");
			// A new list on every call; syncs from an earlier call are no longer held in this
			// field.
			this._toolPerspectiveSyncs = new ArrayList();
			// Sync i is built for ToolStation[i], so this list keeps the station's perspective
			// order. The public methods rely on this: they use the same PerspectiveIndexOf result
			// to index both this list and the station.
			foreach (ToolPerspective toolPerspective in this.ToolStation)
			{
				ToolPerspectiveSynchronizer perspectiveSync = new ToolPerspectiveSynchronizer(toolPerspective, (LaserProjector) this.LaserManager.ResourceObject(toolPerspective.LaserProjector.FullName));
				this._toolPerspectiveSyncs.Add(perspectiveSync);
			}

			// Sleep(0) gives up the rest of the time slice so other ready threads can run before
			// listeners are called.
			Thread.Sleep(0);
			// The static event is copied to a local, so a handler unsubscribing on another thread
			// between the check and the call cannot leave it null.
			LoadedHandler copy = EventLoaded;
			// Raised on the thread that called Initialize, with this synchronizer as sender.
			if(copy != null) copy (this, new EventArgs());
		}

		#endregion
		#region Members
		#region Properties

		/// <summary>
		/// Gets the ToolStation object being synchronized with.
		/// </summary>
		public ToolStation ToolStation { get { return (ToolStation) this.ModelObject; } }
		/// <summary>
		/// Gets the DisplayContext object associated with the ToolStation.
		/// </summary>
		public DisplayContext DisplayContext { get { return this.ToolStation.DisplayDistributor.DisplayContext; } }
		/// <summary>
		/// Gets the LaserManager for the ToolStationSynchronizer.
		/// </summary>
		public ResourceManager LaserManager { get { return this._laserManager; } }

		/// <summary>
		/// Gets the synchronizers associated with the tool perspectives.
		/// </summary>
		public ToolPerspectiveSynchronizer[] ToolPerspectiveSynchronizers
		{
			get
			{
				// ArrayList.ToArray copies, so changing the returned array does not change the
				// held list. Before Initialize the list is null and this throws
				// NullReferenceException.
				return (ToolPerspectiveSynchronizer[])this._toolPerspectiveSyncs.ToArray(typeof(ToolPerspectiveSynchronizer));
			}
		}

		#endregion
		#region Properties - Protected

		/// <summary>
		/// Gets the synchronizer collection for the tool perspectives.
		/// </summary>
		protected IList ToolPerspectiveSyncs { get { return this._toolPerspectiveSyncs; } }
		/// <summary>
		/// Gets the synchronizer for the Tool.
		/// </summary>
		protected ToolSynchronizer ToolSynchronizer { get { return this._toolSync; } }

		#endregion
		#region Methods - Public

		/// <summary>
		/// Executes a CalibrateCompleteEvent of a ToolPerspectiveSynchronizer
		/// </summary>
		/// <param name="toolPerspective">The ToolPerspective whose events need handling</param>
		public void CalibrateComplete(string toolPerspective)
		{
			((ToolPerspectiveSynchronizer)this._toolPerspectiveSyncs[this.PerspectiveIndexOf(toolPerspective)]).CalibrateComplete((LaserProjector) this.LaserManager.ResourceObject(this.ToolStation[this.PerspectiveIndexOf(toolPerspective)].LaserProjector.FullName));
		}

		/// <summary>
		/// Executes a ShowCalibrationGridEvent of a ToolPerspectiveSynchronizer
		/// </summary>
		/// <param name="toolPerspective">The ToolPerspective whose events need handling</param>
		public void ShowCalibrationGrid(string toolPerspective)
		{
			((ToolPerspectiveSynchronizer)this._toolPerspectiveSyncs[this.PerspectiveIndexOf(toolPerspective)]).ShowCalibrationGrid();
		}

		/// <summary>
		/// Executes a HideCalibrationGridEvent of a ToolPerspectiveSynchronizer
		/// </summary>
		/// <param name="toolPerspective">The ToolPerspective whose events need handling</param>
		public void HideCalibrationGrid(string toolPerspective)
		{
			((ToolPerspectiveSynchronizer)this._toolPerspectiveSyncs[this.PerspectiveIndexOf(toolPerspective)]).HideCalibrationGrid();
		}

		/// <summary>
		/// Executes a DisplayClipPlanesEvent of a ToolPerspectiveSynchronizer
		/// </summary>
		/// <param name="toolPerspective">The ToolPerspective whose events need handling</param>
		public void DisplayClipPlanes(string toolPerspective)
		{
			((ToolPerspectiveSynchronizer)this._toolPerspectiveSyncs[this.PerspectiveIndexOf(toolPerspective)]).DisplayClipPlanes();
		}

		/// <summary>
		/// Executes a HideClipPlanesEvent of a ToolPerspectiveSynchronizer
		/// </summary>
		/// <param name="toolPerspective">The ToolPerspective whose events need handling</param>
		public void HideClipPlanes(string toolPerspective)
		{
			((ToolPerspectiveSynchronizer)this._toolPerspectiveSyncs[this.PerspectiveIndexOf(toolPerspective)]).HideClipPlanes();
		}

		/// <summary>
		/// Executes an EvaluateCompleteEvent of a ToolPerspectiveSynchronizer
		/// </summary>
		/// <param name="toolPerspective">The ToolPerspective whose events need handling.</param>
		public void EvaluateComplete(string toolPerspective)
		{
			((ToolPerspectiveSynchronizer)this._toolPerspectiveSyncs[this.PerspectiveIndexOf(toolPerspective)]).EvaluateComplete((LaserProjector) this.LaserManager.ResourceObject(this.ToolStation[this.PerspectiveIndexOf(toolPerspective)].LaserProjector.FullName));
		}

		/// <summary>
		/// Gets the index of the tool perspective with the given name.
		/// </summary>
		/// <param name="perspective">The name of the tool perspective.</param>
		/// <returns>The index of the tool perspective, or -1 if none has the name.</returns>
		public int PerspectiveIndexOf(string perspective)
		{
			// Linear scan, first match wins, so with duplicate names only the first perspective is
			// ever found. The == comparison is ordinal and case-sensitive. A miss returns -1, and
			// the methods above that index _toolPerspectiveSyncs with it get
			// ArgumentOutOfRangeException.
			for(int index = 0; index < this.ToolStation.Count; index++)
			{
				if(this.ToolStation[index].PerspectiveName == perspective) return index;
			}
			return -1;
		}

		#endregion
		#endregion
  }
}
