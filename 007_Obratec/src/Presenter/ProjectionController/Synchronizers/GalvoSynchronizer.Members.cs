namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using System;

	using Obratec.CoreLaser.Lasers;

	#endregion

	public partial class GalvoSynchronizer
	{
		/// <summary>
		/// Keeps the model galvo's serial number on the control galvo and follows the control galvo's position.
		/// </summary>
		public GalvoSynchronizer(LaserGalvo model, LaserGalvo view) : base(model, view)
		{
			if(model.SerialNumber != null) view.SerialNumber = model.SerialNumber;
			model.Position = view.Position;
		}

		protected override void OnViewChanged(string propertyPath, EventArgs arguments)
		{
			if(propertyPath == "Position") this.CopyValue(this.View, propertyPath, this.Model, propertyPath);
		}
	}
}
