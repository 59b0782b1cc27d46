namespace Obratec.SimpleGraphics3D.Helper
{
	using System.ComponentModel;

	/// <summary>
	/// Converts 3D coordinates for the property grid.
	/// </summary>
	public class Coord3DTypeConverter : Obratec.Coordinates.Coord3DTypeConverter
	{
	}
}
