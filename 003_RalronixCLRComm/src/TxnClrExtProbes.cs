/*
 * Holds thirteen external probe readings as doubles and carries them through the shared Txn
 * packing hooks, which always write and read sixteen doubles so the wire layout stays fixed.
 */
using System;
using Ralronix.CLR.Core;


namespace Ralronix.CLR.Comm
{

    public class TxnClrExtProbes:Txn
    {
        private double[] _arrVals = new double[13];
        public TxnClrExtProbes()
        {
        }
        public double ExtProbeValue(int nWhich)
        {
            // Indices outside 0 to 12 give NaN rather than throwing.
            if (nWhich < 0 || nWhich > 12)
                return Double.NaN;
            return _arrVals[nWhich];
        }

        #region Binary packing/unpacking

        public override void PackMainData(BytePacker bp)
        {
            for (int i = 0; i < 16; i++)
            {
                // make sure we send 16
                bp.PackDouble(i < _arrVals.Length ? _arrVals[i] : 0);
            }
        }

        public override void UnpackMainData(ByteUnpacker bu)
        {
            for (int i = 0; i < 16; i++)
            {
                double d = bu.UnpackDouble();
                // Slots 13 to 15 are read to keep the stream aligned, then dropped.
                if (i < 13)
                    _arrVals[i] = d;
            }
        }
        #endregion
    }
}
