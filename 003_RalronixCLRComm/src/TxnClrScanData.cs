/*
 * Carries scan points as AzElRangeVectorQuality records, each serialized in the TxnClrMeasure
 * main-data layout and padded to TxnClrTrihedralScanData.c_nBinarySize. A single point travels in
 * the main data with no aux data; any other count goes into the aux data, one padded record per
 * point. The raw AuxData property is disabled, so the aux payload is represented by ScanData
 * instead.
 */
using System;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	public class TxnClrScanData : TxnUnknown // Don't use TxnClrScan data as a base here since it's the base for TxnClrScan
	{
		public AzElRangeVectorQuality[] ScanData = null;

        public override byte[] AuxData
        {
            get { return null; }
            set { }
        }

		public override void PackMainData(BytePacker bp)
		{
			if (ScanData != null && ScanData.Length == 1)
			{
				TxnClrMeasure m = new TxnClrMeasure();
				m.Range1 = ScanData[0].Point.Range;
				m.Az1    = ScanData[0].Point.Az;
				m.El1    = ScanData[0].Point.El;
				m.Range2 = ScanData[0].Point2.Range;
				m.Az2    = ScanData[0].Point2.Az;
				m.El2    = ScanData[0].Point2.El;
				m.Quality = ScanData[0].Quality;
				int nLocation = bp.Location;
				m.PackMainData(bp);           
				// Pads from the record start to the fixed record size, so the record has that size
				// even when TxnClrMeasure writes fewer bytes.
				bp.PackZeros(nLocation + TxnClrTrihedralScanData.c_nBinarySize - bp.Location); // just in case...
			}
			else
				base.PackMainData(bp);
		}

		public override void UnpackMainData(ByteUnpacker bu)
		{
			// AuxDataSize reflects the current ScanData, not the incoming data; while ScanData is
			// null or has one entry it is 0, and the main data is read as a single point.
			if (AuxDataSize == 0)
			{
				ScanData = new AzElRangeVectorQuality[1];
				TxnClrMeasure m = new TxnClrMeasure();
				ScanData[0] = new AzElRangeVectorQuality();
				int nLocation = bu.Location;
				m.UnpackMainData(bu);
				bu.UnpackZeros(nLocation + TxnClrTrihedralScanData.c_nBinarySize - bu.Location);
				ScanData[0].Point.Range	= m.Range1;
				ScanData[0].Point.Az	= m.Az1;   
				ScanData[0].Point.El	= m.El1;   
				ScanData[0].Point2.Range	= m.Range2;
				ScanData[0].Point2.Az	= m.Az2;   
				ScanData[0].Point2.El	= m.El2;   
				ScanData[0].Quality		= m.Quality;
			}
			else
				base.UnpackMainData(bu);
		}
		/// <summary>
		/// Zero for null or exactly one point; otherwise one fixed-size record per point, so 3
		/// points take 3 times TxnClrTrihedralScanData.c_nBinarySize bytes.
		/// </summary>
		public override int AuxDataSize 
		{ get { return ScanData != null && ScanData.Length != 1 ? ScanData.Length * TxnClrTrihedralScanData.c_nBinarySize : 0 ; } }

		public override void PackAuxData(BytePacker bp)
		{
			if (ScanData != null && ScanData.Length > 1)
			{
				TxnClrMeasure m = new TxnClrMeasure();
				foreach (AzElRangeVectorQuality data in ScanData)
				{
					m.Range1 = data.Point.Range;
					m.Az1    = data.Point.Az;
					m.El1    = data.Point.El;
					m.Range2 = data.Point2.Range;
					m.Az2    = data.Point2.Az;
					m.El2    = data.Point2.El;
					m.Quality = data.Quality;
					int nLocation = bp.Location;
					m.PackMainData(bp);
					bp.PackZeros(nLocation + TxnClrTrihedralScanData.c_nBinarySize - bp.Location); // just in case...
				}
			}
		}
		public override void UnpackAuxData(ByteUnpacker bu, int nAuxSize)
		{
			// Integer division drops any trailing partial record; a count of 0 leaves ScanData
			// unchanged.
			int nCount = nAuxSize / TxnClrTrihedralScanData.c_nBinarySize;
			if (nCount > 0)
			{
				ScanData = new AzElRangeVectorQuality[nCount];
				TxnClrMeasure m = new TxnClrMeasure();
				for (int i = 0; i < nCount; i++)
				{
					ScanData[i] = new AzElRangeVectorQuality();
					int nLocation = bu.Location;
					m.UnpackMainData(bu);
					bu.UnpackZeros(nLocation + TxnClrTrihedralScanData.c_nBinarySize - bu.Location);
					ScanData[i].Point.Range	= m.Range1;
					ScanData[i].Point.Az	= m.Az1;   
					ScanData[i].Point.El	= m.El1;   
					ScanData[i].Point2.Range	= m.Range2;
					ScanData[i].Point2.Az	= m.Az2;   
					ScanData[i].Point2.El	= m.El2;   
					ScanData[i].Quality		= m.Quality;
				}
			}
		}
	}
}
