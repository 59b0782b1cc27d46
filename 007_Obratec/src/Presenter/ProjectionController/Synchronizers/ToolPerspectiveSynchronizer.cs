namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;
	using System.Collections;

	using Obratec.Logging;
	using Obratec.CoreLaser.Projection.Projection3D;
	using Obratec.Application.LaserEdge.ToolPerspective;

	#endregion

	/// <summary>
	/// Synchronizes a tool perspective with its laser, calibrator and target sets.
	/// </summary>
	public partial class ToolPerspectiveSynchronizer : SynchronizerBase
	{
		#region Fields - Private

		[NonSerialized]
		private Log vtkLog;
		private EventHandler _calibrateShim;
		private EventHandler _evaluateShim;
		/// <summary>
		/// TargetSetSyncs hands out this same list as IList, so subclasses can add and remove
		/// entries through it.
		/// </summary>
		private ArrayList _targetSetSyncs;
		/// <summary>
		/// LaserSync returns this field. ToolPerspective and Laser3D are direct casts of Model and
		/// View, so a wrong type throws InvalidCastException, and after disposal both return null.
		/// </summary>
		private LaserSynchronizer _laserSync;
		private CalibratorSynchronizer _calibratorSync;
		private Obratec.CoreLaser.Targets.LaserTargetSet _certificationTargets;

		#endregion
		#region Properties - Public

		/// <summary>
		/// Gets the ToolPerspective object being synchronized with.
		/// </summary>
		public ToolPerspective ToolPerspective { get { return (ToolPerspective) this.Model; } }
		/// <summary>
		/// Gets the 3D laser from the view.
		/// </summary>
		public ILaser3D Laser3D { get { return (ILaser3D) this.View; } }

		#endregion
		#region Properties - Protected

		/// <summary>
		/// Gets the synchronizers of the target sets.
		/// </summary>
		protected IList TargetSetSyncs { get { return this._targetSetSyncs; } }
		/// <summary>
		/// Gets the synchronizer of the laser.
		/// </summary>
		protected LaserSynchronizer LaserSync { get { return this._laserSync; } }

		#endregion
	}
}
