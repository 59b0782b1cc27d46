namespace Obratec.SimpleGraphics3D
{
	public partial class ClipPlane
	{
		/// <summary>
		/// Views the plane an object describes.
		/// </summary>
		public ClipPlane(IPlaneObject planeObject)
		{
			this._originalObject = planeObject;
		}
	}
}
