namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;
	using System.Collections;

	using Obratec.Coordinates;
	using Obratec.CoreLaser.Calibration;
	using Obratec.CoreLaser.Lasers;
	using Obratec.CoreLaser.Projection.Projection3D;
	using Obratec.CoreLaser.Targets;
	using Obratec.Logging;
	using Obratec.Application.LaserEdge.ToolPerspective;

	using ManualClipper = Obratec.CoreLaser.Projection.Clipping.ManualClipper;

	#endregion

	public partial class ToolPerspectiveSynchronizer
	{
		private LaserProjector _projector;

		/// <summary>
		/// Synchronizes a tool perspective with its projector: the laser, the calibrator, the targets and the
		/// clippers.
		/// </summary>
		/// <param name="toolPerspective">The perspective.</param>
		/// <param name="projector">The projector the perspective uses.</param>
		public ToolPerspectiveSynchronizer(ToolPerspective toolPerspective, LaserProjector projector)
			: base(toolPerspective, projector)
		{
			this.vtkLog = new Log(typeof(ToolPerspectiveSynchronizer).FullName);
			this._projector = projector;
			this._targetSetSyncs = new ArrayList();
			this._certificationTargets = new Obratec.CoreLaser.Targets.LaserTargetSet();

			if(toolPerspective.LaserMount != null && toolPerspective.LaserMount.ActiveLaser != null)
				this._laserSync = (LaserSynchronizer) this.AddChild(new LaserSynchronizer(toolPerspective.LaserMount.ActiveLaser, projector));
			this._calibratorSync = (CalibratorSynchronizer) this.AddChild(new CalibratorSynchronizer(toolPerspective.Calibrator, projector.Calibrator));
			this._targetSetSyncs.Add(this.AddChild(new TargetSetSynchronizer(toolPerspective.Targets, projector, projector.Targets, null)));

			this.PushClippers();
		}

		#region Methods - Public

		/// <summary>
		/// Takes the results of a calibration from the projector: the laser position and the targets' locations
		/// and states.
		/// </summary>
		public void CalibrateComplete(LaserProjector projector)
		{
			LaserModel model = this.Laser3D.Model;
			LaserPosition position = this.ToolPerspective.LaserPosition;
			position.Valid = model.Valid;
			if(model.Valid)
			{
				Transform pose = model.Pose;
				position.Origin = (~pose).Translation;
				position.Orientation = pose.Rotation;
			}
			this.TakeTargets(projector);
		}

		/// <summary>
		/// Takes the targets' locations and states from the projector after the certification targets were evaluated,
		/// and keeps the certification targets.
		/// </summary>
		public void EvaluateComplete(LaserProjector projector)
		{
			this.TakeTargets(projector);
			this._certificationTargets.BeginUpdate();
			this._certificationTargets.Clear();
			foreach(Obratec.Application.LaserEdge.ToolPerspective.LaserTarget target in this.ToolPerspective.Targets)
			{
				if(!target.CertificationTarget) continue;
				foreach(ILaserTarget control in projector.Targets)
				{
					if(control.Name == target.Name) this._certificationTargets.Add(control);
				}
			}
			this._certificationTargets.EndUpdate();
		}

		/// <summary>
		/// Projects the calibration grid.
		/// </summary>
		public void ShowCalibrationGrid()
		{
			this._projector.ShowCalibrationGrid = true;
		}

		/// <summary>
		/// Stops projecting the calibration grid.
		/// </summary>
		public void HideCalibrationGrid()
		{
			this._projector.ShowCalibrationGrid = false;
		}

		/// <summary>
		/// Projects the clip planes of the perspective.
		/// </summary>
		public void DisplayClipPlanes()
		{
			this.PushClippers();
			this._projector.ShowClipPlanes = true;
		}

		/// <summary>
		/// Stops projecting the clip planes.
		/// </summary>
		public void HideClipPlanes()
		{
			this._projector.ShowClipPlanes = false;
		}

		#endregion

		#region Methods - Protected

		protected override void OnModelChanged(string propertyPath, EventArgs arguments)
		{
			if(propertyPath == "ManualClippers" || propertyPath == "Clippers" || propertyPath == "IgnoreClipZones") this.PushClippers();
			else if(propertyPath == "MinimumTargetsForAlignment") this.CopyValue(this.ToolPerspective, propertyPath, this._projector.Calibrator, "MinimumTargetCount");
		}

		protected override void DisposeResources()
		{
			this.DisposeChildren();
			base.DisposeResources();
		}

		#endregion

		#region Methods - Private

		/// <summary>
		/// Gives the projection the perspective's clippers (none while clip zones are ignored).
		/// </summary>
		private void PushClippers()
		{
			ArrayList clippers = new ArrayList();
			foreach(object clipper in this.ToolPerspective.Clippers)
			{
				if(clipper is ManualClipper) clippers.Add(clipper);
			}
			this.Laser3D.AddManualClippers((ManualClipper[]) clippers.ToArray(typeof(ManualClipper)), true);
		}

		private void TakeTargets(LaserProjector projector)
		{
			foreach(Obratec.Application.LaserEdge.ToolPerspective.LaserTarget target in this.ToolPerspective.Targets)
			{
				foreach(ILaserTarget control in projector.Targets)
				{
					if(control.Name != target.Name) continue;
					if(control.GalvoLocation != null) target.GalvoLocation = control.GalvoLocation;
					target.State = control.State;
				}
			}
		}

		#endregion
	}
}
