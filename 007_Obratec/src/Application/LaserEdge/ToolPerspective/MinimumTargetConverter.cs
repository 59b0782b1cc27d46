using System.ComponentModel;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for MinimumTargetConverter.
	/// </summary>
	public partial class MinimumTargetConverter : Int32Converter
	{
		/// <summary>
		/// The same floor of 4 that ToolPerspective.MinimumTargetsForAlignment applies in its
		/// setter.
		/// </summary>
		static int minTargets = 4;
	}
}
