/*
 * Carries one flag, auto focus on or off, as the only field of a transaction's main block, packed
 * and unpacked as a BOOL.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// Camera auto focus on or off (BOOL, 4 bytes).
	/// </summary>
	public class TxnClrCameraAutoFocus : Txn
	{
		private bool _bAutoFocusEnabled = false;

		public TxnClrCameraAutoFocus()
		{
		}

		public bool AutoFocusEnabled
		{
			get { return _bAutoFocusEnabled; }
			set { _bAutoFocusEnabled = value; }
		}

		public override void PackMainData(BytePacker bp)
		{
			bp.PackBOOL(AutoFocusEnabled);
		}

		public override void UnpackMainData(ByteUnpacker bu)
		{
			AutoFocusEnabled = bu.UnpackBOOL();
		}
	}
}
