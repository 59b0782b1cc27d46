namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using Obratec.Resources;
	using Obratec.Coordinates;
	using Obratec.CoreLaser.Level;
	using Obratec.Compensation;
	using Obratec.CoreLaser.Calibration;
	using Obratec.Application.LaserEdge.Tool;
	using Obratec.Application.LaserEdge.LaserMount;
	using Obratec.Application.LaserEdge.ToolStation;
	
	#endregion

	/// <summary>
	/// Provides a simple dynamic synchronization object wherein
	/// all changes made to the lead list are reflected in the synced list and 
	/// changes to the synced list are reflected in the lead list IF a destination
	/// and a conversion routine are provided.  
	/// </summary>
	public partial class ToolSynchronizer : SynchronizerBase
	{
	}
}
