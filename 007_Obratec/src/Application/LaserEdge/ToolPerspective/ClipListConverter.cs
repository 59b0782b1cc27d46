using Obratec.LaserEdge.CustomPropertyGrid.ExpandableList;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for ClipListConverter.
	/// </summary>
	public class ClipListConverter : ExpandableListConverter
	{
	}
}
