namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Detects the graphics device.
	/// </summary>
	public class DeviceDetector
	{
	}
}
