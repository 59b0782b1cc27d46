namespace Obratec.Application.LaserEdge.ProjectedData
{
	/// <summary>
	/// Data the application projects through a laser's display list.
	/// </summary>
	public interface IProjectedData
	{
	}
}
