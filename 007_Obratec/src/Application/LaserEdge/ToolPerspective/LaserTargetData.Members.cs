using Obratec.Coordinates;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	public partial class LaserTargetData
	{
		/// <summary>
		/// Copies the target data, with its own copies of the locations.
		/// </summary>
		public object Clone()
		{
			LaserTargetData copy = (LaserTargetData)MemberwiseClone();
			if (_toolLocation != null)
				copy._toolLocation = new Coord3D(_toolLocation);
			if (_galvoLocation != null)
				copy._galvoLocation = new Coord2D(_galvoLocation);
			return copy;
		}
	}
}
