namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;
	using System.Windows.Forms;

	using Obratec.Coordinates;
	using Obratec.CoreLaser.Level;
	using Obratec.CoreLaser.Calibration;
	using Obratec.Application.LaserEdge.LaserMount;

	#endregion

	/// <summary>
	/// Provides a simple dynamic synchronization between the control calibrator and application model calibrator.
	/// </summary>
	public partial class CalibratorSynchronizer : SynchronizerBase
	{
		#region Fields - Private
		
		/// <summary>
		/// Kept in a field so the same delegate can be removed with -= later. ModelCalibrator and
		/// ControlCalibrator are direct casts: they throw InvalidCastException on another type and
		/// return null once DisposeResources has cleared Model and View.
		/// </summary>
		private EventHandler _calibrateShim;

		#endregion

		#region Properties - Public

		/// <summary>
		/// Gets the configuration calibrator from the model.
		/// </summary>
		public Calibrator ModelCalibrator { get { return (Calibrator) this.Model; } }
		/// <summary>
		/// Gets the calibration calibrator from the view.
		/// </summary>
		public NormalCalibrator ControlCalibrator { get { return (NormalCalibrator) this.View; } }

		#endregion
	}
}
