namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives
	
	using Obratec.Coordinates;

	using Obratec.DataBinding;
	using Obratec.CoreLaser.Projection.Projection2D.Controls;
	using Obratec.Application.LaserEdge.LaserMount;

	#endregion

	/// <summary>
	/// Provides a simple dynamic synchronization between the laser object and control laser.
	/// </summary>
	public partial class CursorSynchronizer : SynchronizerBase
	{

		#region Fields - Private

		/// <summary>
		/// Kept in a field so the same delegate can be removed later. ModelCursor and ControlCursor
		/// are direct casts, throwing InvalidCastException on a wrong type and giving null after
		/// disposal.
		/// </summary>
		private System.EventHandler _droppedShim;

		#endregion

		#region Properties - Public

		/// <summary>
		/// Gets the cursor object from the model; the LaserEdge configuration cursor.
		/// </summary>
		public ILaserCursor ModelCursor { get { return (ILaserCursor) this.Model; } }
		/// <summary>
		/// Gets the cursor object from the view; the WinForm drawn projected cursor.
		/// </summary>
		public ICursor2D ControlCursor { get { return (ICursor2D) this.View; } }

		#endregion
	}
}
