using Obratec.DataBinding;
using Obratec.CoreLaser.Projection.Projection2D.Controls;



namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// Summary description for LaserMenu.
	/// </summary>
	public class LaserMenu : Menu2D
	{
	}
}
