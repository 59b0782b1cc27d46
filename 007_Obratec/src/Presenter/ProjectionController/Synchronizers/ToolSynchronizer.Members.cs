namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	#region Using directives

	using Obratec.CoreLaser.Lasers;
	using Obratec.Application.LaserEdge.Tool;

	#endregion

	public partial class ToolSynchronizer
	{
		/// <summary>
		/// Synchronizes the tool with the projector the tool is set up with.
		/// </summary>
		public ToolSynchronizer(Tool tool, LaserProjector projector) : base(tool, projector)
		{
		}
	}
}
