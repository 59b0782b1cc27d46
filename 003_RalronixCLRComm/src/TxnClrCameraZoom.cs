/*
 * Sends a single camera zoom value as one double in the transaction's main data, read back from
 * the same position by UnpackMainData.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary> Measurement </summary>
	public class TxnClrCameraZoom : Txn
	{
      private const int c_nBinarySize = sizeof(double);

      double _rCameraZoom;

      public double CameraZoom
      {
         get	{	return(_rCameraZoom);	}
         set	{	_rCameraZoom	=	value;	}
      }

		public override void  PackMainData(BytePacker bp)
		{
            bp.PackDouble(CameraZoom);
		}

		public override void  UnpackMainData(ByteUnpacker bu)
		{
            CameraZoom = bu.UnpackDouble();
		}
	}
}
