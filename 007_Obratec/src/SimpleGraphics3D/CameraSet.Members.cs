/*
 * Starts each camera set with an empty camera table.
 */
namespace Obratec.SimpleGraphics3D
{
	using System.Collections;

	public partial class CameraSet
	{
		public CameraSet()
		{
			this._cameras = new Hashtable();
		}

	}
}
