namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Holds whether data binding is used.
	/// </summary>
	public class Databind
	{
		/// <summary>
		/// Static, so one value is shared by the whole AppDomain; it is false until assigned.
		/// </summary>
		public static bool Using;
	}
}
