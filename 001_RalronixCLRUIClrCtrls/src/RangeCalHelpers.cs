/*
 * Chooses which LO pairing, and so which range-calibration region, a measured range falls in.
 * RangeToLO fills the AutoFocusInfo with fixed sampling values and the caller's LO lengths. It
 * then builds the lookup table with SetupAFTable, finds the matching entry with RangeToEntry, and
 * maps that entry's primary and secondary LO indices to a RangeCalRegion. SetupAFTableVar writes
 * the table columns into the static arrays below, and SetupAFTable then copies them into
 * pInfo.AFTable, so the two run in that order and the arrays hold the columns of the most recent
 * build. Only LO counts of 1, 2 and 6 have tables.
 */
using System.Linq;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.UI.ClrCtrls
{
    class RangeCalHelpers
    {
        /// <summary>
        /// Columns of the lookup table, one element per entry, shared by every caller. Each is
        /// replaced whenever SetupAFTableVar handles a supported LO count, and each stays null
        /// until the first such call.
        /// </summary>
        static int[] g_nRegionCheck = null;
        static int[] g_nLOPri = null;
        static int[] g_nLOSec = null;
        static int[] g_nSideLOPri = null;
        static int[] g_nSideLOSec = null;
        static int[] g_nAmbiguityLO = null;
        static float[] g_fMaxRange = null;

        /// <summary>
        /// Based on the measurement given, determine the LO combo that
        /// we should be using.  It returns an enum value of
        /// RangingCalRegion.  In the event of an unexpected situation,
        /// it returns RangingCalRegion.INVALID_REGION.
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="rRefLen"></param>
        /// <param name="arrLOLengths"></param>
        /// <param name="afInfo"></param>
        /// <returns></returns>
        public static RangeCalRegion RangeToLO(TxnClrMeasure measurement, ref int nMainLO, ref int nSecondaryLO, double rRefLen, double[] arrLOLengths, AutoFocusInfo afInfo, int nNumLOs)
        {

            // Starts as the invalid region and stays so in three cases: no table entry fits the
            // range, the main LO lies outside 0 to 5, or the secondary LO is neither the same LO
            // nor a neighbour.
            RangeCalRegion region = RangeCalRegion.RANGECAL_REG_IVALID_REGION;

            // Setup the relevant information in the AutoFocusInfo structure
            // that we are going to pass to the AutoFocus routines.
            afInfo.nNumLO = nNumLOs;
            // Fixed sampling values give a bandwidth of 25 / 96, about 0.2604, and a decimation of
            // 96. RangeToLO passes that same 96 to RangeToEntry as its decimation, so the
            // decimation ratio there is 1.
            afInfo.fSampleFreq = (float)25;
            afInfo.fBandWidth = afInfo.fSampleFreq / (float)96;
            afInfo.fRefMix = (float)measurement.RefArmMixFreq;
            afInfo.fRefLen = (float)rRefLen;
            afInfo.fExclusionFreq = (float).05;  // Value from Legacy CLR
            afInfo.fDecimation = (float)96;
            // Copies exactly nNumLOs lengths, so arrLOLengths and afInfo.fLOLen must each hold at
            // least that many. SetupAFTableVar reads fLOLen at indices up to the LO count minus
            // one.
            for (int i = 0; i < nNumLOs; i++)
                afInfo.fLOLen[i] = (float)arrLOLengths[i];

            // Setup the function's idea of what the AutoFocus table should look like.
            SetupAFTable(afInfo);

            // Determine the nMainLO and nSecLO values
            var nMainIdx = RangeToEntry((float)measurement.Range1, afInfo, (int)afInfo.fDecimation);

            bool bSuccess;
            // Only a found entry updates the ref outputs. On -1 the caller's nMainLO and
            // nSecondaryLO come back unchanged and the region stays invalid.
            if (nMainIdx != -1)
            {
                nMainLO = afInfo.AFTable[nMainIdx].nLOPri;
                nSecondaryLO = afInfo.AFTable[nMainIdx].nLOSec;
                bSuccess = true;
            }
            else
                bSuccess = false;

            if (bSuccess)
            {
                // Equal LO indices give the single region of that LO, with index 0 as region ONE
                // and index 5 as SIX. A secondary LO one index away gives the shared region of the
                // two, and any other pairing is invalid. Example: main 2 with secondary 3 gives
                // THREE_FOUR, while main 2 with secondary 4 gives the invalid region.
                switch (nMainLO)
                {
                    case 0:
                        if (nSecondaryLO == nMainLO)
                            region = RangeCalRegion.RANGECAL_REG_ONE;
                        else if (nSecondaryLO == 1)
                            region = RangeCalRegion.RANGECAL_REG_ONE_TWO;
                        else
                            region = RangeCalRegion.RANGECAL_REG_IVALID_REGION;
                        break;

                    case 1:
                        if (nSecondaryLO == nMainLO)
                            region = RangeCalRegion.RANGECAL_REG_TWO;
                        else if (nSecondaryLO == 0)
                            region = RangeCalRegion.RANGECAL_REG_ONE_TWO;
                        else if (nSecondaryLO == 2)
                            region = RangeCalRegion.RANGECAL_REG_TWO_THREE;
                        else
                            region = RangeCalRegion.RANGECAL_REG_IVALID_REGION;
                        break;

                    case 2:
                        if (nSecondaryLO == nMainLO)
                            region = RangeCalRegion.RANGECAL_REG_THREE;
                        else if (nSecondaryLO == 1)
                            region = RangeCalRegion.RANGECAL_REG_TWO_THREE;
                        else if (nSecondaryLO == 3)
                            region = RangeCalRegion.RANGECAL_REG_THREE_FOUR;
                        else
                            region = RangeCalRegion.RANGECAL_REG_IVALID_REGION;
                        break;

                    case 3:
                        if (nSecondaryLO == nMainLO)
                            region = RangeCalRegion.RANGECAL_REG_FOUR;
                        else if (nSecondaryLO == 2)
                            region = RangeCalRegion.RANGECAL_REG_THREE_FOUR;
                        else if (nSecondaryLO == 4)
                            region = RangeCalRegion.RANGECAL_REG_FOUR_FIVE;
                        else
                            region = RangeCalRegion.RANGECAL_REG_IVALID_REGION;
                        break;

                    case 4:
                        if (nSecondaryLO == nMainLO)
                            region = RangeCalRegion.RANGECAL_REG_FIVE;
                        else if (nSecondaryLO == 3)
                            region = RangeCalRegion.RANGECAL_REG_FOUR_FIVE;
                        else if (nSecondaryLO == 5)
                            region = RangeCalRegion.RANGECAL_REG_FIVE_SIX;
                        else
                            region = RangeCalRegion.RANGECAL_REG_IVALID_REGION;
                        break;

                    case 5:
                        if (nSecondaryLO == nMainLO)
                            region = RangeCalRegion.RANGECAL_REG_SIX;
                        else if (nSecondaryLO == 4)
                            region = RangeCalRegion.RANGECAL_REG_FIVE_SIX;
                        else
                            region = RangeCalRegion.RANGECAL_REG_IVALID_REGION;
                        break;
                }
            }

            return region;
        }

        /// <summary>
        /// Builds the columns for pInfo.nNumLO and copies the first nNumAFEntry entries into
        /// pInfo.AFTable, which must already have that many slots. The side-LO and ambiguity
        /// columns are copied along, but RangeToLO reads only the region check, the max range and
        /// the two LO indices. It returns 0 whatever the table size.
        /// </summary>
        public static int SetupAFTable(AutoFocusInfo pInfo)
        {
            //
            //===========================================================================
            // function: SetupAFTable
            //
            // description:
            // The routine will setup auto focus table for funtion RangeToLO().
            //
            // Return Values: 
            // the number of entries in this table
            //
            // Input arguments: 
            // pInfo  pointer to AutoFocusInfo structure. The result will store in this structure.
            //
            //===========================================================================

            SetupAFTableVar(pInfo);

            // For an unsupported LO count, nNumAFEntry keeps whatever value pInfo already had, and
            // the arrays hold the previous build's columns.
            for (int i = 0; i < pInfo.nNumAFEntry; i++)
            {
                pInfo.AFTable[i].nRegionCheck = g_nRegionCheck[i];
                pInfo.AFTable[i].fMaxRange = g_fMaxRange[i];
                pInfo.AFTable[i].nLOPri = g_nLOPri[i];
                pInfo.AFTable[i].nLOSec = g_nLOSec[i];
                pInfo.AFTable[i].nSideLOPri = g_nSideLOPri[i];
                pInfo.AFTable[i].nSideLOSec = g_nSideLOSec[i];
                pInfo.AFTable[i].nAmbiguityLO = g_nAmbiguityLO[i];
            }

            return (0);
        }
        //============================================================================
        // function: RangeToEntry
        //
        // description:
        // Based on given length (fRange), finds the closet matched entry in 
        // pInfo->AFTable. It returns the index of this entry in the table.
        //
        // Return Values: 
        //                        the index
        //
        // Input Arguments: 
        // fRange                       given range length
        // pInfo                          AutoFocusInfo structure
        //============================================================================
        public static int RangeToEntry(float fRange, AutoFocusInfo pInfo, int nDecimation)
        {
            float fMinFreqStep;  //	step size between sample points
            float fTestRange;  //	range to test
            int nIndex;

            //
            //--------------- calculate range-frequency transformation factor  ---------
            //
            fMinFreqStep = pInfo.fDecimation / nDecimation * pInfo.fBandWidth / 2;
            // The step is half the bandwidth, scaled by the reference length over the reference
            // mix frequency. With RangeToLO's values, fRefLen 10 and fRefMix 5, it is 96 / 96 ×
            // 0.2604 / 2 × 10 / 5 ≈ 0.2604.
            fMinFreqStep = fMinFreqStep * pInfo.fRefLen / pInfo.fRefMix; // correct to accounet for reference arm length
                                                                             //
                                                                             //---------------- find the entry -------------------
                                                                             //
            nIndex = 0;
            // Each entry shifts the range by its region check of -1, 0 or +1 steps before
            // comparing it with that entry's upper bound. A range near a bound can therefore fall
            // on either side of it, depending on the entry.
            fTestRange = fRange + pInfo.AFTable[nIndex].nRegionCheck * fMinFreqStep;
            // Walks the entries in table order and stops at the first whose bound is not exceeded,
            // so the result depends on entry order. Example with one LO, LOLen[0] of 20 and the
            // values above: the bound is 20 − 0.1 = 19.9. A range of 19.5 tests as 19.76 and gives
            // entry 0. A range of 19.7 tests as 19.96, passes the only entry and yields -1.
            while ((nIndex < pInfo.nNumAFEntry) && (fTestRange > pInfo.AFTable[nIndex].fMaxRange))
            {
                nIndex++;
                fTestRange = fRange + pInfo.AFTable[nIndex].nRegionCheck * fMinFreqStep;
            }

            // Running past the last entry means the range exceeds every shifted bound, and -1
            // makes RangeToLO report the invalid region.
            if (nIndex == pInfo.nNumAFEntry)
            {
                // this range is too large
                nIndex = -1;
            }

            return (nIndex);
        }
        //============================================================================
        // function: SetupAFTableVar
        //
        // description:
        // The internal routine of function SetupAFTable(). It setup the table.
        //============================================================================
        private static int SetupAFTableVar(AutoFocusInfo pInfo)
        {
            //
            //----------------- calculate the exclusion range ----
            //
            float fExcluRange = pInfo.fExclusionFreq;
            // Uses the same reference-arm scaling as the step in RangeToEntry, giving 0.05 × 10 /
            // 5 = 0.1 for the example values. The bounds below place this amount on either side of
            // the LO lengths.
            fExcluRange = fExcluRange * pInfo.fRefLen / pInfo.fRefMix; // correct to account for reference arm length

            int nNumLOs = pInfo.nNumLO;
            // Only 1, 2 and 6 LOs have tables, with 1, 8 and 22 entries. The default branch
            // changes nothing.
            switch (nNumLOs)
            {
                case 1:
                    pInfo.nNumAFEntry = 1;
                    g_nRegionCheck = new int[] { 1 };
                    g_nLOPri = new int[] { 0 };
                    g_nLOSec = new int[] { 0 };
                    g_nSideLOPri = new int[] { -1 };
                    g_nSideLOSec = new int[] { -1 };
                    g_nAmbiguityLO = new int[] { 0 };
                    // A single entry whose bound lies just below the one LO length, so longer
                    // ranges find no entry.
                    g_fMaxRange = new float[] { pInfo.fLOLen[0] - fExcluRange };
                    break;
                case 2:
                    g_nRegionCheck =
                        new int[]
                        {
                            -1, 1, -1, 0, 1, -1, 1, 0
                        };
                    g_nLOPri =
                        new int[]
                        {
                            0, 0, 1, 0, 1, 0, 1, 1
                        };
                    g_nLOSec =
                        new int[]
                        {
                            0, 0, 1, 1, 0, 0, 1, 1
                        };
                    g_nSideLOPri =
                        new int[]
                        {
                            -1, -1, -1, 1, -1, 1, 1, 1
                        };
                    g_nSideLOSec =
                        new int[]
                        {
                            -1, -1, -1, -1, 1, 1, 1, 1
                        };
                    g_nAmbiguityLO =
                        new int[]
                        {
                            0, -2, 0, 2, 1, 0, -1, 0
                        };
                    // Bounds are built from the LO lengths in four ways: each length minus or plus
                    // the exclusion range, midpoints of adjacent lengths, and terms of the form
                    // 2·L[a] − L[b]. The last entry's bound is a fixed value plus half the
                    // exclusion range.
                    g_fMaxRange =
                        new float[]
                        {
                            2* pInfo.fLOLen[0] -pInfo.fLOLen[1] + fExcluRange,
                            pInfo.fLOLen[0] - fExcluRange,
                            pInfo.fLOLen[0] + fExcluRange,
                            (pInfo.fLOLen[0] + pInfo.fLOLen[1]) / 2,
                            pInfo.fLOLen[1] - fExcluRange,
                            pInfo.fLOLen[1] + fExcluRange,
                            2 * pInfo.fLOLen[1] - pInfo.fLOLen[0] - fExcluRange,
                            24 + fExcluRange/2
                        };
                    // Must match the length of every column array above, since SetupAFTable
                    // indexes all of them up to this count.
                    pInfo.nNumAFEntry = 8;
                    break;
                case 6:
                    g_nRegionCheck =
                        new int[]
                            {
                                -1, 1, -1, 0,
                                 1, -1, 0, 1,
                                -1, 1, 0, -1,
                                 1, -1, 0, 1, -1,
                                 0, 1, -1, 1, 0
                            };
                    // The primary and secondary LO columns decide the region that RangeToLO
                    // reports. Element i of every column belongs to the same table row, so edits
                    // must keep the rows aligned across all seven arrays.
                    g_nLOPri =
                        new int[]
                            {
                                  0, 0, 1,  0, 
                                  1, 2,  1, 2,
                                  1, 2,  2,  3,3,
                                  4, 3, 4, 5,  4,5,
                                  4,5,  5
                            };
                    g_nLOSec =
                        new int[]
                            {
                                   0, 0, 1, 1, 
                                  0, 0, 2, 1, 
                                  1, 1, 3, 2, 3,
                                  4, 4, 3, 3, 5, 4,4,
                                  4, 5
                            };
                    g_nSideLOPri =
                        new int[]
                            {
                                  -1, -1, -1, 1,
                                  -1, -1, 1, -1,
                                  1, 1, 1, -1, -1,
                                  -1, 1, -1, -1, 1, -1,
                                  1, 1, 1
                            };
                    g_nSideLOSec =
                        new int[]
                            {
                                 -1, -1, -1, -1,
                                 1, 1, -1, 1,
                                 1, 1, -1, 1, -1,
                                 -1, -1, 1, 1, -1, 1, 1,
                                 1, 1
                            };
                    g_nAmbiguityLO =
                        new int[]
                            {
                                 -3, -2, -3, 2,
                                 1, 1, 3, 2,
                                 -1, -2, -1, -6, -5,
                                 -6, 5, 4, 4, 6,
                                 5, -4, -5, -4
                            };


                    // Uses the same kinds of bounds as the two-LO table across all six lengths,
                    // and ends with a fixed bound of 60.
                    g_fMaxRange =
                        new float[]
                            {	
                                2*pInfo.fLOLen[0] - pInfo.fLOLen[1] + fExcluRange,
                                pInfo.fLOLen[0] - fExcluRange,
				                pInfo.fLOLen[0] + fExcluRange,
                                (pInfo.fLOLen[0]+pInfo.fLOLen[1])/2, 
                                pInfo.fLOLen[1] - fExcluRange,
				                pInfo.fLOLen[1] + fExcluRange,

                                (pInfo.fLOLen[1]+pInfo.fLOLen[2])/2, 
                                pInfo.fLOLen[2] - fExcluRange,
				                pInfo.fLOLen[2] + fExcluRange,
                                2 * pInfo.fLOLen[2] - (pInfo.fLOLen[1] + fExcluRange), 

                                (pInfo.fLOLen[2]+pInfo.fLOLen[3])/2, 
                                2*pInfo.fLOLen[3] - pInfo.fLOLen[4] + fExcluRange,
				                pInfo.fLOLen[3] - fExcluRange,
                                pInfo.fLOLen[3] + fExcluRange,
                                (pInfo.fLOLen[3]+pInfo.fLOLen[4])/2, 

                                pInfo.fLOLen[4] - fExcluRange,
				                pInfo.fLOLen[4] + fExcluRange,
                                (pInfo.fLOLen[4]+pInfo.fLOLen[5])/2, 
                                pInfo.fLOLen[5] - fExcluRange,
				                pInfo.fLOLen[5] + fExcluRange, 

                                2 * pInfo.fLOLen[5] - (pInfo.fLOLen[4] + fExcluRange),
                                60
                             };

                    pInfo.nNumAFEntry = 22;
                    break;

                default:
                    break;
            } // end switch

            return (0);
        }
    }
}
