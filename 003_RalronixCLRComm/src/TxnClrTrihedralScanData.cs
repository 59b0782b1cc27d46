using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// One scan point as it travels in scan data: a TxnClrMeasure main block, padded with zeros
	/// to c_nBinarySize bytes.
	/// </summary>
	public class TxnClrTrihedralScanData : TxnClrMeasure
	{
		internal new const int c_nBinarySize = 96;

		public TxnClrTrihedralScanData()
		{
		}
	}
}
