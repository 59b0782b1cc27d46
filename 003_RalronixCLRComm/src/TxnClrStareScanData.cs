/*
 * Carries stare-scan results as auxiliary data: an array of points, each with range, azimuth,
 * elevation and quality. The base raw aux byte array is bypassed, and the size, pack and unpack
 * overrides work straight from ScanData.
 */
using System;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
    public class TxnClrStareScanData : TxnUnknown
    {
        /// <summary>
        /// Four doubles per point, 32 bytes, so 10 points need 320 aux bytes.
        /// </summary>
        private const int c_nStareScanDataSize = (3*sizeof(double) + sizeof(double));
        
        public AzElRangeQuality[] ScanData;

        /// <summary> Aux data stored within the array is ignored </summary>
        public override byte[] AuxData
        {
            get { return null; }
            set { }
        }
        public override int AuxDataSize
        {
            get {
                if( ScanData != null)
                    return ScanData.Length * c_nStareScanDataSize;
                else
                    return 0;
            }
        }

        public override void PackAuxData(BytePacker bp)
        {
            if( ScanData != null)
            {
                foreach( AzElRangeQuality azerq in ScanData)
                    azerq.Pack(bp);
            }
        }
        public override void UnpackAuxData(ByteUnpacker bu, int nAuxSize)
        {
            // Integer division drops a partial trailing record: 70 bytes give 2 points, and fewer
            // than 32 bytes set ScanData to null.
            int nSize = nAuxSize/c_nStareScanDataSize;
            if( nSize == 0)
            {
                ScanData = null;
                return;
            }
            ScanData = new AzElRangeQuality[nSize];
            for (int i = 0; i < nSize; i++)
            {
                ScanData[i] = new AzElRangeQuality();
                int next = bu.Location;
                // Fields are read range first, then azimuth, elevation and quality.
                ScanData[i].Range = bu.UnpackDouble();
                ScanData[i].Az = bu.UnpackDouble();
                ScanData[i].El = bu.UnpackDouble();
                ScanData[i].Quality = bu.UnpackDouble();
            }
        }

    }
}
