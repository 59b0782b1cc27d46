namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives


	using Obratec.DataBinding;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;
	using Obratec.Application.LaserEdge.LaserMount;
	
	#endregion

	/// <summary>
	/// Provides a first-pass synchronization of all other synchronization operations related to
	/// application menu items and their associated controls on the projected interface.
	/// </summary>
	public partial class MenuSynchronizer : SynchronizerBase
	{
		#region Properties - Public

		/// <summary>
		/// Gets the menu object from the model; the LaserEdge configuration menu.
		/// </summary>
		public IMenu2D ModelMenu { get { return (IMenu2D) this.Model; } }
		/// <summary>
		/// Gets the menu object from the view; the WinForm drawn projected menu.
		/// </summary>
		public IMenu2D ControlMenu { get { return (IMenu2D) this.View; } }

		#endregion
	}
}
