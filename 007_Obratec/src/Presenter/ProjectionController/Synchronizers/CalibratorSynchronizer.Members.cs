namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;

	using Obratec.CoreLaser.Calibration;
	using Obratec.Application.LaserEdge.LaserMount;

	#endregion

	public partial class CalibratorSynchronizer
	{
		/// <summary>
		/// The calibrator settings kept the same on both sides.
		/// </summary>
		private static readonly string[] settings = { "MinimumTargetCount", "ErrorTolerance", "RefinementTolerance", "RefinementLevel", "Timeout", "ForceCalibrate" };

		/// <summary>
		/// Pushes the model calibrator's settings to the control calibrator and keeps them in step.
		/// </summary>
		public CalibratorSynchronizer(Calibrator model, NormalCalibrator view) : base(model, view)
		{
			foreach(string setting in settings) this.CopyValue(model, setting, view, setting);
		}

		protected override void OnModelChanged(string propertyPath, EventArgs arguments)
		{
			if(Array.IndexOf(settings, propertyPath) >= 0) this.CopyValue(this.Model, propertyPath, this.View, propertyPath);
		}

		protected override void OnViewChanged(string propertyPath, EventArgs arguments)
		{
			if(Array.IndexOf(settings, propertyPath) >= 0) this.CopyValue(this.View, propertyPath, this.Model, propertyPath);
		}
	}
}
