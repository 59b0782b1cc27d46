namespace Obratec.SimpleGraphics3D.Helper
{
	/// <summary>
	/// Simple mouse interpretor for the viewer.
	/// </summary>
	public partial class SimpleMouseInterpretor : MouseInterpretor
	{
	}
}
