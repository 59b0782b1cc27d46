namespace Obratec.Application.LaserEdge.Tool
{
	/// <summary>
	/// Tests whether a name may be given to a tool target.
	/// </summary>
	public delegate bool TestTargetNameValid(ToolTarget target, string name);
}
