namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using declarations

	using System.Windows.Forms;

	using Obratec.DataBinding;
	using Obratec.CoreLaser.Lasers;
	using Obratec.Application.LaserEdge.LaserMount;

	#endregion

	/// <summary>
	/// Serves as a synchronization mechanism to synchronize a LaserProjection object with a Simple3D LaserProjection user control.
	/// </summary>
	public partial class GalvoSynchronizer : SynchronizerBase
	{
		#region Properties - Public

		/// <summary>
		/// Gets the galvo object from the model.
		/// </summary>
		public LaserGalvo ModelGalvo { get { return (LaserGalvo) this.Model; } }
		/// <summary>
		/// Gets the galvo object from the view.
		/// </summary>
		public LaserGalvo ViewGalvo { get { return (LaserGalvo) this.View; } }

		#endregion
	}
}
