namespace Obratec.LaserEdge.CustomPropertyGrid.Ports
{
	#region Using directives

	using System.Collections;
	using System.ComponentModel;

	#endregion

	/// <summary>
	/// Offers the available serial ports as values.
	/// </summary>
	public partial class SerialPortsConverter : StringConverter
	{
		/// <summary>
		/// Untyped list; elements come back as object and need a cast.
		/// </summary>
		private ArrayList portList;
	}
}
