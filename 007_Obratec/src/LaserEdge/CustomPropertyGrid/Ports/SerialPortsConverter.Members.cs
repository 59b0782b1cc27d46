/*
 * Offers the machine's serial port names as a drop-down for a property.
 */
namespace Obratec.LaserEdge.CustomPropertyGrid.Ports
{
	#region Using directives

	using System.Collections;
	using System.ComponentModel;
	using System.IO.Ports;

	#endregion

	public partial class SerialPortsConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// False lets the user type a port name that is not in the list, such as one not
			// attached at the moment.
			return false;
		}

		/// <summary>
		/// Gets the names of the serial ports of this machine, sorted.
		/// </summary>
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// The port list is read again each time the drop-down opens.
			this.portList = new ArrayList(SerialPort.GetPortNames());
			this.portList.Sort();
			return new StandardValuesCollection(this.portList);
		}
	}
}
