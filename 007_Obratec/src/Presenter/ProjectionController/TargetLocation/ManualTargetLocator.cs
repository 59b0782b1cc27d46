namespace Obratec.Presenter.ProjectionController.TargetLocation
{
	#region Using directives

	using System;
	using System.Threading;
	using System.Windows.Forms;

	using ErrorLibrary;

	using Obratec.Config;
	using Obratec.Logging;
	using Obratec.Repository;
	using Obratec.Application;
	using Obratec.Coordinates;
	using Obratec.DataBinding;

	using Obratec.CoreLaser;

	using Obratec.Application.LaserEdge;
	using Obratec.Application.LaserEdge.LaserMount;
	using LaserTarget = Obratec.Application.LaserEdge.ToolPerspective.LaserTarget;
	using LaserEdge = Obratec.Application.LaserEdge.LaserEdge;

	#endregion

	/// <summary>
	/// Helper class handling all specifics of manual target location.
	/// </summary>
	public partial class ManualTargetLocator : Obratec.DataBinding.BindingSource, IDisposable
	{
		#region Fields - Private

		private EventHandler _droppedEventShim;
		private Laser _laser;
		private LaserTarget _target;
		private int _promptTimeout;
		private TargetPromptEventArgs _arguments;
		private ProjectTargetOptions _projectTargetOptions;
		private ManualResetEvent _completeEvent;

		#endregion

		#region Construction / Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="laser">Laser to attempt finding target with.</param>
		/// <param name="target">Target to find.</param>
		public ManualTargetLocator(Laser laser, LaserTarget target)
		{
			this._laser = laser;
			this._target = target;
			// Timeout.Infinite is -1, so the prompt does not time out until PromptTimeout is
			// changed.
			this._promptTimeout = System.Threading.Timeout.Infinite;
			// Press is set through the property and is cleared again once the user answers OK.
			this.ProjectTargetOptions = ProjectTargetOptions.Press;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~ManualTargetLocator()
		{
			this.disposed = true;
			// Exceptions are caught because one escaping a finalizer ends the process.
			try
			{
				this.Dispose();
			}
			catch(Exception e) 
			{
				this.WriteVerbose(this.ClassType, Obratec.ErrorManager.ErrorManager.GetMethodName(), "Exception:" + e.ToString());
			}
		}

		#region Dispose

		/// <summary>
		/// Releases the laser, the target and the event handlers.
		/// </summary>
		protected override void DisposeResources()
		{
			// Setting the events to null drops all subscribers, which is why OnComplete copies
			// Complete before calling Dispose.
			this.TargetPrompt = null;
			this.Complete = null;

			// Needs _laser to be non-null; it is cleared on the next line.
			this._laser.Dropped -= this._droppedEventShim;
			this._laser = null;
			this._target = null;
		}

		#endregion

		#endregion
		#region Members
		#region Properties - Public

		/// <summary>
		/// Gets or sets the prompt timeout if any.
		/// </summary>
		public int PromptTimeout { get { return this._promptTimeout; } set { this._promptTimeout = value; } }
		/// <summary>
		/// Gets or sets the ways in which the target can be projected.
		/// </summary>
		public ProjectTargetOptions ProjectTargetOptions { get { return this._projectTargetOptions; } set { this._projectTargetOptions = value; } }

		#endregion
		#region Events - Public

		/// <summary>
		/// The event invoker for the TargetPromptHandler.
		/// </summary>
		public event TargetPromptHandler TargetPrompt;
		/// <summary>
		/// The event invoker for the EventHandler.
		/// </summary>
		public event EventHandler Complete;

		#endregion
		#region Methods - Protected

		/// <summary>
		/// Prompts for the target and handles the response.
		/// </summary>
		protected void _promptTimer_Elapsed(object sender,EventArgs e)
		{
			// Fire event
			if(this.TargetPrompt != null) this.TargetPrompt(this, this._arguments);

			// Read after the event returns, because handlers answer by setting Response on the
			// shared arguments object.
			DialogResult response = this._arguments.Response;
			// Responses other than OK, Cancel and Abort leave the locator as it is.
			if(response == DialogResult.OK)
			{
				// Clears only the Press flag and keeps any other options; the laser's dropped
				// notification is hooked again.
				this._projectTargetOptions &= ~ProjectTargetOptions.Press;
				this._laser.Drop = false;
				this._laser.HookDroppedEvent();
			}
			else if(response == DialogResult.Cancel)
			{
				// Cancel completes the locator, which disposes it before raising Complete.
				this.OnComplete(null, new EventArgs());
			}
			else if(response == DialogResult.Abort)
			{
				// User bailed without cancel, must cancel everything.
				vtk_Singleton<LaserEdge>.Access.CancelManual(this.ClassType);
			}
		}

		#endregion
		#region Methods - Private

		/// <summary>
		/// Disposes the locator and raises the Complete event.
		/// </summary>
		/// <param name="sender">Sender as applicable.</param>
		/// <param name="e">Event Arguments as applicable.</param>
		private void OnComplete(object sender, EventArgs e)
		{	// Keep the handlers, which disposing clears, then dispose all resources first
			EventHandler complete = this.Complete;
			this.Dispose();

			// Now call next sink
			this.WriteVerbose(this.ClassType, Obratec.ErrorManager.ErrorManager.GetMethodName(), "TargetLocator Known Callee System.EventHandler:");
			if(complete != null)
			{
				// A failing handler is logged and not rethrown, so its exception does not escape
				// OnComplete.
				try {complete(sender, e);}
				catch(Exception err){this.WriteException(this.ClassType, Obratec.ErrorManager.ErrorManager.GetMethodName(), err);}
			}
			else 
			{
				this.WriteVerbose(this.ClassType, Obratec.ErrorManager.ErrorManager.GetMethodName(), "NULL");
			}
		}

		#endregion
		#endregion
	}
}
