namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;

	using Obratec.CoreLaser.Targets;
	using Obratec.CoreLaser.Projection;

	using LaserTarget = Obratec.Application.LaserEdge.ToolPerspective.LaserTarget;

	#endregion

	/// <summary>
	/// An entry of a target set synchronizer's target list.
	/// </summary>
	public abstract class LaserTargetSync
	{
		/// <summary>
		/// Gets the event handlers linking the entry's model and view targets.
		/// </summary>
		public LaserTargetSyncEventHandlers SyncEventHandlers { get { return this as LaserTargetSyncEventHandlers; } }
	}

	/// <summary>
	/// Links a model laser target with its view (CoreLaser) target: locating the model target locates the view
	/// target and brings its galvo location and state back.
	/// </summary>
	public class LaserTargetSyncEventHandlers : LaserTargetSync, IDisposable
	{
		#region Fields - Private

		private DisplayContext _displayContext;
		private LaserTarget _model;
		private ILaserTarget _view;
		private EventHandler _locatingShim;

		#endregion

		#region Construction / Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="displayContext">The display context the target is shown in, if any.</param>
		/// <param name="model">The model target.</param>
		/// <param name="view">The view target.</param>
		public LaserTargetSyncEventHandlers(DisplayContext displayContext, LaserTarget model, ILaserTarget view)
		{
			this._displayContext = displayContext;
			this._model = model;
			this._view = view;
			this._locatingShim = new EventHandler(this.OnModelLocating);
			this._model.Locating += this._locatingShim;
		}

		#endregion

		#region Properties - Public

		/// <summary>
		/// Gets the view target.
		/// </summary>
		public ILaserTarget View { get { return this._view; } }
		/// <summary>
		/// Gets the model target.
		/// </summary>
		public LaserTarget Model { get { return this._model; } }
		/// <summary>
		/// Gets the display context.
		/// </summary>
		public DisplayContext DisplayContext { get { return this._displayContext; } }

		#endregion

		#region Methods

		/// <summary>
		/// Unhooks the model target.
		/// </summary>
		public void Dispose()
		{
			if(this._model != null) this._model.Locating -= this._locatingShim;
			this._model = null;
			this._view = null;
		}

		private void OnModelLocating(object sender, EventArgs e)
		{
			if(this._view == null) return;
			if(this._view.GalvoLocation == null && this._model.GalvoLocation != null) this._view.GalvoLocation = this._model.GalvoLocation;
			try
			{
				this._view.Locate();
				this._model.GalvoLocation = this._view.GalvoLocation;
				this._model.State = this._view.State;
			}
			catch(InvalidOperationException)
			{
				this._model.State = TargetState.Invalid;
			}
		}

		#endregion
	}
}
