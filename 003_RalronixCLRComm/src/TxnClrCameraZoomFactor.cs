/*
 * Carries one camera zoom factor as a double in the main data, written by PackMainData and read
 * back in the same position by UnpackMainData.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary> Measurement </summary>
	public class TxnClrCameraZoomFactor : Txn
	{
      private const int c_nBinarySize = sizeof(double);

      double _rCameraZoomFactor;

      public double CameraZoomFactor
      {
         get	{	return(_rCameraZoomFactor);	}
         set	{	_rCameraZoomFactor	=	value;	}
      }

		public override void  PackMainData(BytePacker bp)
		{
			bp.PackDouble(CameraZoomFactor);
		}

		public override void  UnpackMainData(ByteUnpacker bu)
		{
			CameraZoomFactor = bu.UnpackDouble();
		}
	}
}
