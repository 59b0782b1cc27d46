using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    // Transaction to set the camera focus adjustment
    public class TxnClrCameraFocus: Txn
    {
        private double _rCameraFocus = 0;
        
        public double CameraFocus
        {
            get { return _rCameraFocus; }
            set { _rCameraFocus = value; }
        }

        #region Binary packing/unpacking
        // Sizes needed to unpack a transaction
        private const int c_nBinarySize =
            8;      // total size needed to serialize this transaction
        /// <summary>
        /// A single 8-byte double makes up the whole payload, matching c_nBinarySize.
        /// </summary>
        public override void PackMainData(BytePacker bp)
        {
            bp.PackDouble(CameraFocus);
        }

        public override void UnpackMainData(ByteUnpacker bu)
        {
            CameraFocus = bu.UnpackDouble();
        }
        #endregion  
    }

}
