namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Locates files used by the viewer.
	/// </summary>
	public class FileLocator
	{
	}
}
