namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// One row of the autofocus region table: the LO pair used up to fMaxRange.
    /// </summary>
    public struct AFEntry
    {
        public int nRegionCheck;
        public int nLOPri;
        public int nLOSec;
        public int nSideLOPri;
        public int nSideLOSec;
        public int nAmbiguityLO;
        public float fMaxRange;
    }

    /// <summary>
    /// Autofocus set-up that RangeCalHelpers fills and reads (legacy CLR structure).
    /// </summary>
    public class AutoFocusInfo
    {
        public const int MAX_LO = 6;
        /// <summary>
        /// The largest table has 22 rows; RangeToEntry may read the row after the last one.
        /// </summary>
        public const int MAX_AF_ENTRY = 23;

        public int nNumLO;
        public int nNumAFEntry;
        public float fSampleFreq;
        public float fBandWidth;
        public float fRefMix;
        public float fRefLen;
        public float fExclusionFreq;
        public float fDecimation;
        public float[] fLOLen = new float[MAX_LO];
        public AFEntry[] AFTable = new AFEntry[MAX_AF_ENTRY];
    }
}
