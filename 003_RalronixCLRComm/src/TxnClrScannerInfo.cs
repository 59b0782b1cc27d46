/*
 * Reports the scanner type and an int revision, sent as 8 bytes of aux data: a 4-byte enum, then a
 * 4-byte int. The raw AuxData property is disabled.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	public class TxnClrScannerInfo : TxnUnknown // don't derive from TxnClrConfiguration as we are overriding AuxData properties
	{
		public ScannerType ScannerType;
		public int MceRev = 0;

        public override byte[] AuxData
        {
            get { return null; }
            set { }
        }

		public override int AuxDataSize { get { return 4 + 4; } }

		public override void PackAuxData(BytePacker bp)
		{
			bp.PackEnum((int)ScannerType);
			bp.PackInt(MceRev);
		}

		public override void UnpackAuxData(ByteUnpacker bu, int nAuxSize)
		{
			ScannerType = (ScannerType)bu.UnpackEnum();
			MceRev		= bu.UnpackInt();
		}
	}
}
