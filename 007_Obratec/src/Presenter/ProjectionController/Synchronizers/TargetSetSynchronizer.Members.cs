namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;
	using System.Collections;

	using Obratec.CoreLaser.Lasers;
	using Obratec.CoreLaser.Projection;
	using Obratec.CoreLaser.Targets;

	using LaserTarget = Obratec.Application.LaserEdge.ToolPerspective.LaserTarget;

	#endregion

	public partial class TargetSetSynchronizer
	{
		private DisplayContext _displayContext;

		/// <summary>
		/// Links the model target set with the laser's target set: each model target gets a control target of the
		/// laser, and the laser projects them all (origin, reference and control targets).
		/// </summary>
		/// <param name="model">The model targets.</param>
		/// <param name="viewLaser">The laser whose targets are synchronized.</param>
		/// <param name="view">The laser's target set.</param>
		/// <param name="displayContext">The display context of the laser, if any.</param>
		public TargetSetSynchronizer(Obratec.Application.LaserEdge.ToolPerspective.LaserTargetSet model, ILaser2D viewLaser, Obratec.CoreLaser.Targets.LaserTargetSet view, DisplayContext displayContext)
			: base(model, view)
		{
			this._modelTargets = model;
			this._viewLaser = viewLaser;
			this._displayContext = displayContext;
			this._targetTypes = TargetTypes.Origin | TargetTypes.Reference | TargetTypes.Control;
			this._targetSyncs = new ArrayList();

			this._clTargets = new ILaserTarget[model.Count];
			for(int index = 0; index < model.Count; index++)
			{
				LaserTarget target = model[index];
				target.Index = index;
				if((target.TargetTypes & TargetTypes.Origin) == TargetTypes.Origin) target.LaserTargetType = LocationOptions.Origin;
				else if((target.TargetTypes & TargetTypes.Reference) == TargetTypes.Reference) target.LaserTargetType = LocationOptions.Reference;
				else target.LaserTargetType = LocationOptions.Control;
				ILaserTarget control = viewLaser != null ? viewLaser.CreateLaserTarget(target.ToolTarget) : new Obratec.CoreLaser.Targets.LaserTarget(null, target.ToolTarget);
				if(target.GalvoLocation != null) control.GalvoLocation = target.GalvoLocation;
				this._clTargets[index] = control;

				LaserTargetSyncEventHandlers handlers = new LaserTargetSyncEventHandlers(displayContext, target, control);
				this._targetSyncs.Add(handlers);
				this.AddChild(handlers);
			}
			view.ReloadTargets(this._clTargets);
		}

		/// <summary>
		/// Gets the display context of the laser.
		/// </summary>
		public DisplayContext DisplayContext { get { return this._displayContext; } }

		protected override void DisposeResources()
		{
			this.DisposeChildren();
			base.DisposeResources();
		}
	}
}
