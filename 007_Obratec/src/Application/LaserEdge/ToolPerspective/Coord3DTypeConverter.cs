using System.ComponentModel;
using Obratec.Coordinates;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// Summary description for Coord3DTypeConverter.
	/// </summary>
	public class Coord3DTypeConverter : Obratec.Coordinates.Coord3DTypeConverter
	{
	}
}
