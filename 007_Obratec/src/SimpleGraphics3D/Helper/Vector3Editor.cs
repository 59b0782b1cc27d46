namespace Obratec.SimpleGraphics3D.Helper
{
	using System.Drawing.Design;

	/// <summary>
	/// Editor for 3D vectors in the property grid.
	/// </summary>
	public partial class Vector3Editor : UITypeEditor
	{
	}
}
