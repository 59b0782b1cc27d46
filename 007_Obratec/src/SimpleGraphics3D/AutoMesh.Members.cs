namespace Obratec.SimpleGraphics3D
{
	public partial class AutoMesh
	{
		/// <summary>
		/// Views the mesh an object describes.
		/// </summary>
		public AutoMesh(IMeshObject meshObject)
		{
			this._originalObject = meshObject;
		}
	}
}
