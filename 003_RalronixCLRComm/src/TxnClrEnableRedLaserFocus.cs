/*
 * Carries one enable flag for red laser focus, written and read as a single BOOL in 4 bytes of
 * main data.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	public class TxnClrEnableRedLaserFocus : Txn
	{
		private const int c_nBinarySize = 4;

		public TxnClrEnableRedLaserFocus() {}

		private bool _bEnable = false;

		public bool Enable 
		{
			get { return _bEnable; }
			set { _bEnable = value; }
		}

        public override void PackMainData(BytePacker bp)
		{
			bp.PackBOOL(Enable);
		}

		public override void UnpackMainData(ByteUnpacker bu)
		{
			Enable	= bu.UnpackBOOL();
		}
	}
}
