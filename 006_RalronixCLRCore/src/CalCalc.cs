/*
 * Runs the calibration solves: FullFullComp checks azimuth and elevation coverage, pairs each
 * front ball reading with its back reading through ClassifyFSBS, and then drives a chain of
 * Calculate routines against one shared TMapper and CompOut in staged loops. QuickCompInsertion
 * does a smaller version of the same with a single reading set, working on the mapper directly. In
 * FullFullComp the later stages re-solve on a TMapper built from pMap and copy it back only when
 * that joint solve ends without a positive sum. Both methods then mark reading confidence back
 * onto the inputs and call FinalValidate. Readings count as usable in these checks when their
 * Confidence is above 50, and failures come back as nonzero codes, with 0 meaning success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Core
{
    public partial class CalCalc
    {
        // LOCAL CONSTANTS
        private const double DANTH = 6.54e-06;
        private const double DANOUTH = 0.3491;
        private const double DRTH = 0.0000254;
        private const double DROUTH = 4.0;

        /// <param name="nFBB_CK">
        /// 0: FBB or, implicitly, FSB
        /// 1: Crazy Knife
        /// 2: APT FCB?? ske avdviki, nFBB_CK==2 ako ne mozemo da pratimo PM-to
        /// </param>
        public int FullFullComp(CalDriveFileMeasurement[] pVecIn,
            CalDriveFileMeasurement[] pVecOut, /***** FFC - FS inside ***/
            CalDriveFileMeasurement[] pVecExtraOut, //FFC - FS outside
            CalDriveFileMeasurement[] pVecFBB, // /* FFC - FB */ ///////////////OPTION
            int nCountBallsFBB,// /* FFC - FB */ ///////////////OPTION
            TMapper pMap,
            CompOut pCompOut,
            int nFBB_CK
            )
        {
            /// Local state variables
            int nCountPtsIn = pVecIn.Length;
            // Returns 0 when the final joint solve reaches zero, otherwise a nonzero code from the
            // first check that fails. pVecFBB may be null only when nFBB_CK is 2, since the other
            // modes read its readings, and nCountBallsFBB must then be positive because it divides
            // the reading count.
            int nCountPtsOut = pVecOut.Length;
            int nCountPtsExtraOut = pVecExtraOut.Length;
            // A null flying-ball array counts as zero readings, so mode 2 can pass none.
            int nCountPtsFBB = (pVecFBB != null) ? pVecFBB.Length : 0;
            int i;
            int iRet = 0;
            int kk = 0;
            int k = 0;
            // nLimit caps each settle loop: loops tested as k++ < nLimit allow at most 50 passes,
            // those tested as k++ > nLimit at the end of a pass allow up to 52.
            int nLimit = 50;
            int ikk;
            CalDriveFileMeasurement[] pFS_Fs = null;
            CalDriveFileMeasurement[] pFS_bs = null;
            CalDriveFileMeasurement[] pVec_FB_f = null;
            CalDriveFileMeasurement[] pVec_FB_b = null;
            CalDriveFileMeasurement[] pVecCKKKB = null;
            CalDriveFileMeasurement[] pVecCKKKF = null;
            // Sized four and passed to ClassifyOutside and to Calculate_bEl, the latter used only
            // in mode 2.
            CalDriveFileMeasurement[] pVecOut_CK3 = new CalDriveFileMeasurement[4]; // 3 fiducial spheres on CK
            int iFiducialBalls = 0;
            int iFrontBalls = 0;
            int nCountBalls = 0;

            // Counts trihedral targets anywhere in pVecIn; this count sizes the pair arrays below,
            // sets NEQMIN and scales the pass limits.
            for (i = 0; i < nCountPtsIn; i++)
            {
                if (pVecIn[i].TargetType == TargetType.TGT_TRIHEDRAL_110)
                {
                    iFiducialBalls++;
                }

            }

            // Modes 0 and 1 use the flying-ball readings; mode 2 skips their acceptance, pairing
            // and temperature mean, so the flying-ball arrays stay null.
            if (nFBB_CK != 2)
            {
                // Each view holds 2 * nCountBallsFBB readings, so this is the view count: 100
                // readings of 5 balls give 10 views.
                nCountBalls = nCountPtsFBB / (2 * nCountBallsFBB);
                double dDist = 0.0;
                // Its code lands in iRet, and any nonzero value skips the whole solve block below,
                // which runs only while iRet is 0. When it finds an end-on view it records that
                // view in pCompOut.m_nEndOnView, read next.
                iRet = AcceptFlyingAllViews(pVecFBB, nCountBallsFBB, ref dDist, pCompOut);
                ClassifyFSBS(pVecFBB, ref pVec_FB_f, ref pVec_FB_b, true);
                pVecCKKKB = new CalDriveFileMeasurement[pVec_FB_f.Length];
                // dTc becomes the mean Temperature of the paired front readings; with no pairs it
                // stays 0 because the division below is skipped.
                pMap.dTc = 0.0;

                for (i = 0; i < pVec_FB_f.Length; i++)
                {
                    pMap.dTc += pVec_FB_f[i].Temperature;
                    // pVecCKKKB keeps its own copies of the front readings, the set later given to
                    // CalculateFCKIB in mode 1.
                    pVecCKKKB[i] = new CalDriveFileMeasurement(pVec_FB_f[i]);
                    // The end-on view v fills indices nCountBallsFBB*v up to nCountBallsFBB*(v+1)
                    // of the paired arrays; with 5 balls and v = 3 that is 15 to 19, whose back
                    // partners are set to 50, not above the usable threshold. A v of -100 matches
                    // no index.
                    if (i >= nCountBallsFBB * pCompOut.m_nEndOnView && i < nCountBallsFBB * (pCompOut.m_nEndOnView + 1))
                    {
                        pVec_FB_b[i].Confidence = 50.0;
                    }
                }
                if (pVec_FB_f.Length > 0)
                {
                    pMap.dTc /= pVec_FB_f.Length;
                }
            }
            // NEQMIN is the fiducial count less 3 unless that falls below 6, in which case it is
            // the full count: 10 fiducials give 7, 8 give 8.
            NEQMIN = iFiducialBalls - 3;
            if (NEQMIN < 6)
            {
                NEQMIN = iFiducialBalls;
            }
            // Front shiny balls are counted from index 1 up to the first trihedral, so index 0 is
            // never counted and only the block before the fiducials contributes.
            for (i = 1; i < nCountPtsIn; i++)
            {
                if (pVecIn[i].TargetType == TargetType.TGT_TOOLING_BALL_SHINY && pVecIn[i].FrontSite)
                {
                    iFrontBalls++;
                }
                if (pVecIn[i].TargetType == TargetType.TGT_TRIHEDRAL_110)
                {
                    break;
                }
            }
            CalDriveFileMeasurement[] pVec_AB = null;
            // Room for two readings per fiducial; ClassifyPairs fills these through ref and may
            // replace the arrays.
            CalDriveFileMeasurement[] pVec_d2 = new CalDriveFileMeasurement[2 * iFiducialBalls];
            CalDriveFileMeasurement[] pVec_cm = new CalDriveFileMeasurement[2 * iFiducialBalls];
            // One slot per unordered pair of front balls, n(n-1)/2: 5 balls give 10 slots.
            int[] iCKIB = new int[iFrontBalls * (iFrontBalls - 1) / 2];
            long iLim = 0;

            // Needs at least one confident reading in each of 8 azimuth sectors; a gap returns 9
            // plus the sector index, which added to iRet keeps the solve block from running.
            iRet += AcceptViews(pVecIn, 9, 8);
            ClassifyFSBS(pVecIn, ref pFS_Fs, ref pFS_bs, true);

            // Copies of the paired front readings taken before the solve; they feed Calculate_bEl
            // in mode 2.
            pVecCKKKF = new CalDriveFileMeasurement[pFS_Fs.Length];
            for (i = 0; i < pFS_Fs.Length; i++)
            {
                pVecCKKKF[i] = new CalDriveFileMeasurement(pFS_Fs[i]);
            }


            // iIB 1 selects the CalculateFFCFSBS and CalculateFFCaxy123 forms; 0 switches to the
            // forms ending in 6 after the first round.
            int iIB = 1;

            int ikRound = 0;
            int iRet1;
            TMapper pT;
            // Runs once: every path ends in break, so the body acts as a block whose breaks jump
            // to the return with iRet holding the code.
            while (iRet == 0)
            {
                // At most two rounds: the first with iIB 1, and a second only if the spreads in
                // pCompOut are too large, which clears iIB so the loop ends after it.
                while (iIB == 1)
                {
                    if (ikRound == 1)
                    {
                        // Both spreads must lie under R2D * DANTH for the first round to stand;
                        // otherwise the pairs are rebuilt from the inputs and the stages rerun
                        // with the 6 forms.
                        if (pCompOut.m_dStdAz_fb < R2D * DANTH && pCompOut.m_dStdEl_fb < R2D * DANTH)
                        {
                            break;
                        }
                        iIB = 0;
                        if (nFBB_CK != 2)
                        {
                            // Rebuilding gives fresh back copies, so the end-on view's back
                            // partners must be set to 50 again, as at setup.
                            ClassifyFSBS(pVecFBB, ref pVec_FB_f, ref pVec_FB_b, true);
                            for (i = 0; i < pVec_FB_b.Length; i++)
                            {
                                if (i >= nCountBallsFBB * pCompOut.m_nEndOnView && i < nCountBallsFBB * (pCompOut.m_nEndOnView + 1))
                                {
                                    pVec_FB_b[i].Confidence = 50.0;
                                }
                            }
                        }
                        ClassifyFSBS(pVecIn, ref pFS_Fs, ref pFS_bs, true);
                    }
                    // Seeding iRet with 1 makes the settle run at least once; it repeats the
                    // mode-1 calls until their sum is 0 or kk reaches nLimit, and is skipped in
                    // mode 2.
                    iRet = 1;
                    while (iRet != 0 && (kk++ < nLimit) && nFBB_CK != 2)
                    {
                        iRet = CalculateFBBFSBS(pVec_FB_f, pVec_FB_b, pMap, pCompOut, 1);
                        if (iIB == 1)
                        {
                            iRet += CalculateFFCFSBS(pFS_Fs, pFS_bs, pMap, pCompOut, 1, 1);
                        }
                        else
                        {
                            iRet += CalculateFFCFSBS6(pFS_Fs, pFS_bs, pMap, pCompOut, 1);
                        }
                    }

                    // k is not reset between the outer passes that follow, so the inner settles of
                    // a stage draw on one shared budget of nLimit passes.
                    kk = 0;
                    k = 0;
                    iLim = 1;
                    // Outer passes continue while the mode-0 call returns 1, up to 0.1 *
                    // nCountBallsFBB * nCountBalls: 5 balls over 10 views allow 5. Each pass
                    // re-settles both groups with mode-1 calls.
                    while (iLim == 1 && kk++ < 0.1 * nCountBallsFBB * nCountBalls && nFBB_CK != 2)
                    {
                        iLim = CalculateFBBFSBS(pVec_FB_f, pVec_FB_b, pMap, pCompOut, 0);
                        iRet = 1;
                        while (iRet != 0 && (k++ < nLimit))
                        {
                            iRet = CalculateFBBFSBS(pVec_FB_f, pVec_FB_b, pMap, pCompOut, 1);
                            if (iIB == 1)
                            {
                                iRet += CalculateFFCFSBS(pFS_Fs, pFS_bs, pMap, pCompOut, 1, 1);
                            }
                            else
                            {
                                iRet += CalculateFFCFSBS6(pFS_Fs, pFS_bs, pMap, pCompOut, 1);
                            }
                        }
                    }

                    kk = 0;
                    k = 0;
                    iLim = 1;
                    // Same pattern for the front-ball group, capped at 0.05 * iFrontBalls *
                    // iFiducialBalls: 5 front balls and 20 fiducials allow 5 passes. In mode 2 the
                    // mode-0 calls still run but the re-settle does not.
                    while (iLim == 1 && kk++ < 0.05 * iFrontBalls * iFiducialBalls)
                    {
                        if (iIB == 1)
                        {
                            iLim = CalculateFFCFSBS(pFS_Fs, pFS_bs, pMap, pCompOut, 0, 1);
                        }
                        else
                        {
                            iLim = CalculateFFCFSBS6(pFS_Fs, pFS_bs, pMap, pCompOut, 0);
                        }
                        iRet = 1;
                        while (iRet != 0 && (k++ < nLimit && nFBB_CK != 2))
                        {
                            iRet = CalculateFBBFSBS(pVec_FB_f, pVec_FB_b, pMap, pCompOut, 1);
                            if (iIB == 1)
                            {
                                iRet += CalculateFFCFSBS(pFS_Fs, pFS_bs, pMap, pCompOut, 1, 1);
                            }
                            else
                            {
                                iRet += CalculateFFCFSBS6(pFS_Fs, pFS_bs, pMap, pCompOut, 1);
                            }
                        }
                    }
                    // Marks the first round done so the next pass tests the spreads.
                    ikRound = 1;
                }

                // Pair classification for each group in turn; a positive result stops the solve
                // with that value, offset by 0, 1, 2 or 3 by stage.
                iRet = ClassifyPairs(pVecIn, ref pVec_AB, pCompOut.m_n1_x0y0, pCompOut.m_n2_x0y0, 1);
                if (iRet > 0) break;
                iRet = ClassifyIBPairs(pFS_Fs, iCKIB, iFrontBalls);
                if (iRet > 0) { iRet++; break; }
                iRet = ClassifyPairs(pVecIn, ref pVec_d2, pCompOut.m_n1_d2, pCompOut.m_n2_d2, 1);
                if (iRet > 0) { iRet += 2; break; }
                iRet = ClassifyPairs(pVecIn, ref pVec_cm, pCompOut.m_n1_cm, pCompOut.m_n2_cm, 1);
                if (iRet > 0) { iRet += 3; break; }

                iRet = ClassifyOutside(pVecOut, pVecExtraOut, pVecOut_CK3);


                k = 0;
                // -50 is only a nonzero seed so the joint settle runs. It sums the mode-1 results
                // of the groups for this mode, working on pMap directly, until the sum is 0 or 52
                // passes have run.
                iRet = -50;
                while (iRet != 0)
                {
                    iRet = Calculate_x0y0(pVec_AB, pMap, pCompOut, 1);
                    // The mode picks the flying-ball term: 0 uses pVec_FB_f with CalculateFBBIB, 1
                    // uses pVecCKKKB with CalculateFCKIB, and 2 uses neither and swaps
                    // Calculate_cm for Calculate_bEl.
                    if (nFBB_CK == 0)
                    {
                        iRet += CalculateFBBIB(pVec_FB_f, pMap, nCountBallsFBB, nCountBalls, pCompOut, 1);
                    }
                    if (nFBB_CK == 1)
                    {
                        iRet += CalculateFCKIB(pVecCKKKB, pMap, nCountBallsFBB, nCountBalls, pCompOut, 1); // CK
                    }
                    if (iIB == 1)
                    {
                        iRet += CalculateFFCaxy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pMap, pCompOut, 1, 1);
                    }
                    else
                    {
                        iRet += CalculateFFC6axy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pMap, pCompOut, 1);
                    }
                    iRet += Calculate_d2(pVecOut, pVec_d2, pMap, pCompOut, 1);
                    if (nFBB_CK == 2)
                    {
                        iRet += Calculate_bEl(pVecOut_CK3, pVecCKKKF, iFiducialBalls, iFrontBalls, pMap, pCompOut, 1);
                    } // APT
                    else
                    {
                        iRet += Calculate_cm(pVecExtraOut, pVec_cm, pMap, pCompOut, 1);
                    }
                    if (k++ > nLimit) { break; }
                }

                // A positive sum ends the solve with that code; a zero or negative sum carries on
                // into the refinement stages.
                if (iRet > 0) break;

                // CALCULATE   CALCULATE   CALCULATE   CALCULATE   CALCULATE   CALCULATE   CALCULATE   
                while (Calculate_x0y0(pVec_AB, pMap, pCompOut, 0) > 0)
                {
                    // Each refinement stage follows one pattern: a mode-0 call on pMap asks for
                    // another pass, all groups are re-settled on pT, a TMapper built from pMap,
                    // and pT is copied into pMap with CopyFrom only if that settle ends without a
                    // positive sum.
                    k = 0;
                    iRet1 = -50;
                    pT = new TMapper(pMap);
                    while (iRet1 != 0)
                    {
                        iRet1 = Calculate_x0y0(pVec_AB, pT, pCompOut, 1);
                        if (nFBB_CK == 0)
                        {
                            iRet1 += CalculateFBBIB(pVec_FB_f, pT, nCountBallsFBB, nCountBalls, pCompOut, 1);
                        }
                        if (nFBB_CK == 1)
                        {
                            iRet1 += CalculateFCKIB(pVecCKKKB, pT, nCountBallsFBB, nCountBalls, pCompOut, 1); // CK
                        }
                        if (iIB == 1)
                        {
                            iRet1 += CalculateFFCaxy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1, 1);
                        }
                        else
                        {
                            iRet1 += CalculateFFC6axy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1);
                        }
                        iRet1 += Calculate_d2(pVecOut, pVec_d2, pT, pCompOut, 1);
                        if (nFBB_CK == 2)
                        {
                            iRet1 += Calculate_bEl(pVecOut_CK3, pVecCKKKF, iFiducialBalls, iFrontBalls, pT, pCompOut, 1);
                        } // APT
                        else
                        {
                            iRet1 += Calculate_cm(pVecExtraOut, pVec_cm, pT, pCompOut, 1);
                        }
                        if (k++ > nLimit) { break; }
                    }
                    // A failed re-settle ends this stage without copying pT; the later stages
                    // still run.
                    if (iRet1 > 0) break;
                    pMap.CopyFrom(pT);
                }

                kk = 0;
                k = 0;
                iLim = 1;
                // Limited to 0.05 * nCountBallsFBB * nCountBalls passes and skipped in mode 2; a
                // mode-0 result of 0 ends it early.
                while (iLim == 1 && (kk++ < 0.05 * nCountBallsFBB * nCountBalls && nFBB_CK != 2))
                {
                    if (nFBB_CK == 0)
                    {
                        iLim = CalculateFBBIB(pVec_FB_f, pMap, nCountBallsFBB, nCountBalls, pCompOut, 0);
                    }
                    if (nFBB_CK == 1)
                    {
                        iLim = CalculateFCKIB(pVecCKKKB, pMap, nCountBallsFBB, nCountBalls, pCompOut, 0); //CK
                    }
                    if (iLim == 0) break; /* zero ako prethodni nisu promenili*/
                    iRet1 = -50;
                    pT = new TMapper(pMap);
                    while (iRet1 != 0)
                    {
                        iRet1 = Calculate_x0y0(pVec_AB, pT, pCompOut, 1);
                        if (nFBB_CK == 0)
                        {
                            iRet1 += CalculateFBBIB(pVec_FB_f, pT, nCountBallsFBB, nCountBalls, pCompOut, 1);
                        }
                        if (nFBB_CK == 1)
                        {
                            iRet1 += CalculateFCKIB(pVecCKKKB, pT, nCountBallsFBB, nCountBalls, pCompOut, 1); //CK
                        }
                        if (iIB == 1)
                        {
                            iRet1 += CalculateFFCaxy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1, 1);
                        }
                        else
                        {
                            iRet1 += CalculateFFC6axy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1);
                        }
                        iRet1 += Calculate_d2(pVecOut, pVec_d2, pT, pCompOut, 1);
                        // This stage runs only outside mode 2, so it always uses Calculate_cm.
                        iRet1 += Calculate_cm(pVecExtraOut, pVec_cm, pT, pCompOut, 1);
                        if (k++ > nLimit) { break; }
                    }
                    if (iRet1 > 0) break;
                    pMap.CopyFrom(pT);
                }

                iLim = 1;
                // iLim is not changed in this loop, so it ends only through a break: the mode-0
                // call returning 0 or a failed re-settle. There is no pass cap.
                while (iLim == 1)
                {
                    if (iIB == 1)
                    {
                        if (CalculateFFCaxy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pMap, pCompOut, 0, 1) == 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (CalculateFFC6axy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pMap, pCompOut, 0) == 0)
                        {
                            break;
                        }
                    }
                    k = 0;
                    iRet1 = -50;
                    pT = new TMapper(pMap);
                    while (iRet1 != 0)
                    {
                        iRet1 = Calculate_x0y0(pVec_AB, pT, pCompOut, 1);
                        if (nFBB_CK == 0)
                        {
                            iRet1 += CalculateFBBIB(pVec_FB_f, pT, nCountBallsFBB, nCountBalls, pCompOut, 1);
                        }
                        if (nFBB_CK == 1)
                        {
                            iRet1 += CalculateFCKIB(pVecCKKKB, pT, nCountBallsFBB, nCountBalls, pCompOut, 1); // CK
                        }
                        if (iIB == 1)
                        {
                            iRet1 += CalculateFFCaxy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1, 1);
                        }
                        else
                        {
                            iRet1 += CalculateFFC6axy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1);
                        }
                        iRet1 += Calculate_d2(pVecOut, pVec_d2, pT, pCompOut, 1);
                        if (nFBB_CK == 2)
                        {
                            iRet1 += Calculate_bEl(pVecOut_CK3, pVecCKKKF, iFiducialBalls, iFrontBalls, pT, pCompOut, 1);
                        } // APT
                        else
                        {
                            iRet1 += Calculate_cm(pVecExtraOut, pVec_cm, pT, pCompOut, 1);
                        }
                        if (k++ > nLimit) { break; }
                    }
                    if (iRet1 > 0) break;
                    pMap.CopyFrom(pT);
                }

                // Continues while the mode-0 Calculate_d2 call returns a positive value, with no
                // pass cap.
                while (Calculate_d2(pVecOut, pVec_d2, pMap, pCompOut, 0) > 0)
                {
                    k = 0;
                    iRet1 = -50;
                    pT = new TMapper(pMap);
                    while (iRet1 != 0)
                    {
                        iRet1 = Calculate_x0y0(pVec_AB, pT, pCompOut, 1);
                        if (nFBB_CK == 0)
                        {
                            iRet1 += CalculateFBBIB(pVec_FB_f, pT, nCountBallsFBB, nCountBalls, pCompOut, 1);
                        }
                        if (nFBB_CK == 1)
                        {
                            iRet1 += CalculateFCKIB(pVecCKKKB, pT, nCountBallsFBB, nCountBalls, pCompOut, 1); // CK
                        }
                        if (iIB == 1)
                        {
                            iRet1 += CalculateFFCaxy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1, 1);
                        }
                        else
                        {
                            iRet1 += CalculateFFC6axy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1);
                        }
                        iRet1 += Calculate_d2(pVecOut, pVec_d2, pT, pCompOut, 1);
                        if (nFBB_CK == 2)
                        {
                            iRet1 += Calculate_bEl(pVecOut_CK3, pVecCKKKF, iFiducialBalls, iFrontBalls, pT, pCompOut, 1);
                        } // APT
                        else
                        {
                            iRet1 += Calculate_cm(pVecExtraOut, pVec_cm, pT, pCompOut, 1);
                        }
                        if (k++ > nLimit) { break; }
                    }
                    if (iRet1 > 0) break;
                    pMap.CopyFrom(pT);
                }

                iLim = 1;
                // iLim is still 1 here, so the cm stage runs outside mode 2 and the bEl stage
                // below only in mode 2; each ends when its mode-0 call returns 0 or a re-settle
                // fails.
                while (iLim > 0 && nFBB_CK != 2)
                {
                    if (Calculate_cm(pVecExtraOut, pVec_cm, pMap, pCompOut, 0) == 0) { break; }

                    k = 0;
                    iRet1 = -50;
                    pT = new TMapper(pMap);
                    while (iRet1 != 0)
                    {
                        iRet1 = Calculate_x0y0(pVec_AB, pT, pCompOut, 1);
                        if (nFBB_CK == 0)
                        {
                            iRet1 += CalculateFBBIB(pVec_FB_f, pT, nCountBallsFBB, nCountBalls, pCompOut, 1);
                        }
                        if (nFBB_CK == 1)
                        {
                            iRet1 += CalculateFCKIB(pVecCKKKB, pT, nCountBallsFBB, nCountBalls, pCompOut, 1); // CK
                        }
                        if (iIB == 1)
                        {
                            iRet1 += CalculateFFCaxy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1, 1);
                        }
                        else
                        {
                            iRet1 += CalculateFFC6axy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1);
                        }
                        iRet1 += Calculate_d2(pVecOut, pVec_d2, pT, pCompOut, 1);
                        iRet1 += Calculate_cm(pVecExtraOut, pVec_cm, pT, pCompOut, 1);
                        if (k++ > nLimit) { break; }
                    }
                    if (iRet1 > 0) break;
                    pMap.CopyFrom(pT);
                }

                while (iLim > 0 && nFBB_CK == 2)
                {
                    if (Calculate_bEl(pVecOut_CK3, pVecCKKKF, iFiducialBalls, iFrontBalls, pMap, pCompOut, 0) == 0) { break; }

                    k = 0;
                    iRet1 = -50;
                    pT = new TMapper(pMap);
                    while (iRet1 != 0)
                    {
                        iRet1 = Calculate_x0y0(pVec_AB, pT, pCompOut, 1);
                        if (nFBB_CK == 0)
                        {
                            iRet1 += CalculateFBBIB(pVec_FB_f, pT, nCountBallsFBB, nCountBalls, pCompOut, 1);
                        }
                        if (nFBB_CK == 1)
                        {
                            iRet1 += CalculateFCKIB(pVecCKKKB, pT, nCountBallsFBB, nCountBalls, pCompOut, 1); // CK
                        }
                        if (iIB == 1)
                        {
                            iRet1 += CalculateFFCaxy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1, 1);
                        }
                        else
                        {
                            iRet1 += CalculateFFC6axy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1);
                        }
                        iRet1 += Calculate_d2(pVecOut, pVec_d2, pT, pCompOut, 1);
                        iRet1 += Calculate_bEl(pVecOut_CK3, pVecCKKKF, iFiducialBalls, iFrontBalls, pT, pCompOut, 1);
                        if (k++ > nLimit)
                        {
                            break;
                        }
                    }
                    if (iRet1 > 0)
                    {
                        break;
                    }
                    pMap.CopyFrom(pT);
                }

                // Final joint settle over all groups, now adding the front-back terms, on a new
                // copy; 100 is only a nonzero seed, and it runs until the sum is 0 or 51 passes.
                ikk = 100;

                k = 0;
                pT = new TMapper(pMap);
                while (ikk != 0)
                {
                    // Mode 2 has no flying-ball pairs, so its front-back term starts the sum at 0.
                    if (nFBB_CK == 2) // no crazy knife data whatsoever
                    {
                        ikk = 0;
                    }
                    else
                    {
                        ikk = CalculateFBBFSBS(pVec_FB_f, pVec_FB_b, pT, pCompOut, 1);
                    }
                    if (iIB == 1)
                    {
                        ikk += CalculateFFCFSBS(pFS_Fs, pFS_bs, pT, pCompOut, 1, 1);
                    }
                    else
                    {
                        ikk += CalculateFFCFSBS6(pFS_Fs, pFS_bs, pT, pCompOut, 1);
                    }
                    ikk += Calculate_x0y0(pVec_AB, pT, pCompOut, 1);
                    if (nFBB_CK == 0)
                    {
                        ikk += CalculateFBBIB(pVec_FB_f, pT, nCountBallsFBB, nCountBalls, pCompOut, 1);
                    }
                    if (nFBB_CK == 1)
                    {
                        ikk += CalculateFCKIB(pVecCKKKB, pT, nCountBallsFBB, nCountBalls, pCompOut, 1); // CK
                    }
                    if (iIB == 1)
                    {
                        ikk += CalculateFFCaxy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1, 1);
                    }
                    else
                    {
                        ikk += CalculateFFC6axy123(pFS_Fs, iFrontBalls, iFiducialBalls, iCKIB, pT, pCompOut, 1);
                    }
                    ikk += Calculate_d2(pVecOut, pVec_d2, pT, pCompOut, 1);
                    if (nFBB_CK == 2)
                    {
                        ikk += Calculate_bEl(pVecOut_CK3, pVecCKKKF, iFiducialBalls, iFrontBalls, pT, pCompOut, 1);
                    } // APT
                    else
                    {
                        ikk += Calculate_cm(pVecExtraOut, pVec_cm, pT, pCompOut, 1);
                    }
                    k++;
                    if (k > nLimit) { break; }
                }
                // A nonzero sum is returned without copying pT; only a zero sum reaches the copy
                // and the write-back below.
                if (ikk != 0) { iRet = ikk; break; } /* zero ako su svi dobro kalibrisani*/
                pMap.CopyFrom(pT);
                // With bUpdate false, ClassifyFSBS lowers to 50 the confidence of input readings
                // whose paired copies ended at 50 or below; the ClassifyPairs calls use their 0
                // form at the same point.
                ClassifyFSBS(pVecIn, ref pFS_Fs, ref pFS_bs, false);
                ClassifyPairs(pVecIn, ref pVec_AB, pCompOut.m_n1_x0y0, pCompOut.m_n2_x0y0, 0);
                ClassifyPairs(pVecIn, ref pVec_d2, pCompOut.m_n1_d2, pCompOut.m_n2_d2, 0);
                ClassifyPairs(pVecIn, ref pVec_cm, pCompOut.m_n1_cm, pCompOut.m_n2_cm, 0);
                // The flag passed is nFBB_CK + 1, so 1, 2 or 3 here, while QuickCompInsertion
                // passes 0.
                FinalValidate(pVecIn, iFiducialBalls, pMap, pCompOut, nFBB_CK + 1, 1);
                break;
            }

            return iRet;
            // zero if OK
        }
        /// <summary>
        /// Smaller solve on one reading set: the front-back term from CalculateQCFSBSa, then the
        /// pairwise term from CalculateQC_axy, then both together, all on pMap directly. Returns 0
        /// only when that joint settle reaches zero, or the coverage code from AcceptViews.
        /// </summary>
        public int QuickCompInsertion(
            CalDriveFileMeasurement[] pVec,
            TMapper pMap,
            CompOut pQCOut)
        {
            /* Local state variables */
            int vecLen = pVec.Length;
            int i, nLimit = 50, iLimit2 = 100;
            int iRes = 0;
            int iCoorZero = 0;

            CalDriveFileMeasurement[] pFS_Fs = null;
            CalDriveFileMeasurement[] pFS_bs = null;

            int iFrontFiducialBalls = 0;

            /* Proceed with the function */
            for (i = 0; i < vecLen; i++)
            {
                // Counts trihedrals anywhere in pVec.
                if (pVec[i].TargetType == TargetType.TGT_TRIHEDRAL_110)
                {
                    iFrontFiducialBalls++;
                }
            }
            int iFrontBalls = 0;

            // Same rule as in FullFullComp: index 0 is skipped and counting stops at the first
            // trihedral.
            for (i = 1; i < vecLen; i++)
            {
                if (pVec[i].TargetType == TargetType.TGT_TOOLING_BALL_SHINY && pVec[i].FrontSite == true)
                {
                    iFrontBalls++;
                }
                if (pVec[i].TargetType == TargetType.TGT_TRIHEDRAL_110)
                {
                    break;
                }
            }
            // Without trihedrals the counts come from the layout: a DriveFile of 10 measurements
            // gives 5 balls, and 50 readings then give 50 / (2 * 5) = 5 views, held in
            // iFrontFiducialBalls.
            if (iFrontFiducialBalls == 0 && vecLen > 0)
            {
                if (pVec[0].DriveFile != null)
                {
                    iFrontBalls = (pVec[0].DriveFile.Measurements.Count / 2);
                    iFrontFiducialBalls = vecLen / (iFrontBalls * 2);
                }
                else
                {
                    // Otherwise views are counted as front readings sharing pVec[0]'s TargetName:
                    // if it appears front 4 times among 40 readings, iFrontBalls is 40 / (2 * 4) =
                    // 5. At least one such reading is needed since the count divides vecLen.
                    string csFrontSphereTargetName = pVec[0].TargetName;
                    for (int t = 0; t < vecLen; t++)
                    {
                        if (pVec[t].FrontSite && pVec[t].TargetName == csFrontSphereTargetName)
                        {
                            iFrontFiducialBalls++;
                        }
                    }
                    iFrontBalls = vecLen / (iFrontFiducialBalls * 2);
                }
            }
            int[] iCKIB = new int[iFrontBalls * (iFrontBalls - 1) / 2];
            // Azimuth coverage is checked over iFrontFiducialBalls sectors, which must be
            // positive; a gap returns 7 plus the sector index and skips the solve.
            iRes = AcceptViews(pVec, 7, iFrontFiducialBalls);
            ClassifyFSBS(pVec, ref pFS_Fs, ref pFS_bs, true);

            // This mode-1 call runs before the coverage result is tested.
            CalculateQCFSBSa(pFS_Fs, pFS_bs, pMap, pQCOut, 1);
            while (iRes == 0)
            {
                /* Improve rotation for view data */
                iCoorZero = 0;
                nLimit = 50;
                // Repeats the mode-0 call while it returns 1, up to 0.1 * iFrontFiducialBalls *
                // iFrontBalls passes: 5 views of 5 balls give a limit of 2.5, so 3 passes.
                while (CalculateQCFSBSa(pFS_Fs, pFS_bs, pMap, pQCOut, 0) == 1
                    && (iCoorZero++ < 0.1 * iFrontFiducialBalls * iFrontBalls))
                {
                }
                /* Sort out translation offsets */
                iRes = ClassifyIBPairs(pFS_Fs, iCKIB, iFrontBalls);
                // A mode-1 settle of the pairwise term, then mode-0 calls repeat while they return
                // a positive value, with no pass cap.
                CalculateQC_axy(pFS_Fs, iFrontBalls, iFrontFiducialBalls, iCKIB, pMap, pQCOut, 1);
                /* Improve translation offsets */
                while (CalculateQC_axy(pFS_Fs, iFrontBalls, iFrontFiducialBalls, iCKIB, pMap, pQCOut, 0) > 0)
                {
                }

                // iLimit2 starts at 100 only so the loop is entered; iCoorZero keeps counting from
                // the first stage, so both stages share the cap of nLimit.
                while (iLimit2 != 0)
                {
                    iLimit2 = 0;
                    iLimit2 += CalculateQCFSBSa(pFS_Fs, pFS_bs, pMap, pQCOut, 1);
                    iLimit2 += CalculateQC_axy(pFS_Fs, iFrontBalls, iFrontFiducialBalls, iCKIB, pMap, pQCOut, 1);
                    iCoorZero++;
                    if (iCoorZero > nLimit) { break; }
                }
                // The result is the last joint sum, 0 when both terms settle; the write-back and
                // FinalValidate below run whatever its value.
                iRes = iLimit2;
                ClassifyFSBS(pVec, ref pFS_Fs, ref pFS_bs, false);
                FinalValidate(pVec, iFrontFiducialBalls, pMap, pQCOut, 0, 0);
                break;
            }
            return iRes;
        }

        #region Helpers
        /// <summary>
        /// 
        ///  0 if accepted, other number to indicate missing view,
        /// zero is changed with respect to previous cali ver
        /// </summary>
        private int AcceptViews(CalDriveFileMeasurement[] pVec,
            int nFlag_0,
            int nSep)
        {
            // Splits azimuth from -π to π into nSep equal sectors, each widened by 5 degrees on
            // both sides so neighbours overlap and a reading near a border counts for both. With
            // nSep 8 the first sector spans -185 to -130 degrees.
            int nCount = pVec.Length;
            int i, k;
            int iRes = 0;
            double dDa2;
            double dAA1, dAA2;
            double dDangle = 5.0 * D2R; /*5.0 degrees*/
            dDa2 = Math.PI * 2.0 / nSep;

            int[] ik = new int[nSep];
            for (k = 0; k < nSep; k++)
            {
                ik[k] = 0;
            }
            /* first check if there are any fh firucial. if yes proceed with THs only */
            bool bThFound = false;
            // If any trihedral exists, only confident trihedrals are counted; otherwise a sample
            // of all confident readings is used.
            for (i = 0; !bThFound && i < nCount; i++)
            {
                bThFound = (pVec[i].TargetType == TargetType.TGT_TRIHEDRAL_110);
            }
            if (bThFound)
            {
                for (i = 0; i < nCount; i++)
                {
                    if (pVec[i].Confidence > 50 && pVec[i].TargetType == TargetType.TGT_TRIHEDRAL_110)
                    {
                        for (k = 0; k < nSep; k++)
                        {
                            dAA1 = -Math.PI - dDangle + k * dDa2;
                            dAA2 = -Math.PI + dDangle + (k + 1) * dDa2;
                            if (pVec[i].Az > dAA1 && pVec[i].Az < dAA2)
                            {
                                ik[k] += 1;
                            }
                        }
                    }
                }
            }
            else
            {
                // Samples every j-th reading from index 0, where j = nCount / nSep: 80 readings
                // and 8 sectors visit 0, 10, up to 70. nCount must be at least nSep so j is
                // positive and the walk advances.
                int j = nCount / nSep;/* typical step */
                i = 0;
                while (i < nCount)
                {
                    if (pVec[i].Confidence > 50)
                    {
                        for (k = 0; k < nSep; k++)
                        {
                            dAA1 = -Math.PI - dDangle + k * dDa2;
                            dAA2 = -Math.PI + dDangle + (k + 1) * dDa2;
                            if (pVec[i].Az > dAA1 && pVec[i].Az < dAA2)
                            {
                                ik[k] += 1;
                            }
                        }
                    }
                    i += j;
                }
            }
            // Reports only the first empty sector: with nFlag_0 9 and sector 2 empty the result is
            // 11.
            for (k = 0; k < nSep; k++)
            {
                if (ik[k] == 0)
                {
                    iRes = nFlag_0 + k;/* flag green - yellow - red  */
                    break;
                }
            }

            return iRes;

            /* end-of-AcceptViews() */
        }

        /// <summary>
        /// Accept flying ball data for all views
        /// </summary>
        /// <param name="pdElGap">
        /// output in degs
        /// </param>
        int AcceptFlyingAllViews(CalDriveFileMeasurement[] pVecFCK,
            int nCountBalls, ref double pdElGap, CompOut pCompOut)
        {
            // Returns 1 for too few views, 5 for no end-on view, 2, 3 or 4 for elevation failures,
            // and 0 when accepted; pdElGap is written only for code 4.
            int nCountFCK = pVecFCK.Length;
            int k;
            int i, j;
            int mm = 0, nn = 0, nnView = 0;
            int nAttRest = 0;
            int nc = 0;
            int iRet = 0;
            // Readings are grouped by view, each view taking 2 * nCountBalls consecutive entries.
            int nView = nCountFCK / (2 * nCountBalls);


            // At least 3 views are needed, or 7 when there are fewer than 3 balls: 2 balls over 6
            // views return 1.
            int nBallsOnView = 3;
            if (nCountBalls < nBallsOnView)
            {
                nBallsOnView = 7;
            }

            if (nView < nBallsOnView) /* reject */
            {
                iRet = 1;
                return iRet;
            }
            double dMaxEE = -100.0;
            double dDist;
            double dMinGap = 100.0;
            // Within the first view only, finds the two confident front shiny balls farthest
            // apart; their offsets mm and nn are then read in every view. If no such pair exists
            // both stay 0.
            for (i = 0; i < 2 * nCountBalls; i++)
            {
                for (k = i + 1; k < 2 * nCountBalls; k++)
                {
                    if (pVecFCK[i].TargetType == TargetType.TGT_TOOLING_BALL_SHINY
                        && pVecFCK[i].FrontSite == true
                        && pVecFCK[k].TargetType == TargetType.TGT_TOOLING_BALL_SHINY
                        && pVecFCK[k].FrontSite == true
                        && pVecFCK[i].Confidence > 50
                        && pVecFCK[k].Confidence > 50)
                    {

                        dDist = pVecFCK[i].Point.Distance(pVecFCK[k].Point);
                        if (dDist > dMaxEE)
                        {
                            dMaxEE = dDist;
                            mm = i;
                            nn = k;
                        }

                    }
                }
            }
            // -100 marks no end-on view and is left in place when code 5 is returned; code 1
            // returns before this and leaves the field unchanged.
            pCompOut.m_nEndOnView = -100;
            // The end-on view is the one where those two balls lie at the smallest angle to each
            // other, counting only views where both are confident; that angle must be under 10
            // degrees.
            for (j = 0; j < nView; j++)
            {
                i = j * 2 * nCountBalls + mm;
                k = j * 2 * nCountBalls + nn;
                var dAngle = InterVectorAngle(pVecFCK[i], pVecFCK[k]);
                if (dAngle < dMinGap
                    && pVecFCK[i].Confidence > 50
                    && pVecFCK[k].Confidence > 50)
                {
                    dMinGap = dAngle;
                    nc = j;
                }

            }
            if (dMinGap < 0.17455)// 10.0 degs
            {
                pCompOut.m_nEndOnView = nc;
            }
            else
            {
                iRet = 5; return iRet; /* Stress BIG */
            }
            // For each view except the end-on one, pdEl holds the lowest and pdElSub the highest
            // elevation of its front shiny readings; the 100 and -100 seeds give way to any real
            // elevation.
            double[] pdEl = new double[nView - 1];
            double[] pdElSub = new double[nView - 1];
            for (j = 0; j < nView - 1; j++)
            {
                pdEl[j] = 100.0;
                pdElSub[j] = -100.0;
            }
            for (i = 0; i < nCountFCK; i++)
            {
                if (pVecFCK[i].TargetType == TargetType.TGT_TOOLING_BALL_SHINY
                    && pVecFCK[i].FrontSite == true)
                {
                    // Skips the end-on view's block; each nCountBalls counted readings move on to
                    // the next view slot, so each view must hold exactly nCountBalls front shiny
                    // readings.
                    if (i < nc * 2 * nCountBalls || i >= (nc + 1) * 2 * nCountBalls)
                    {
                        if (pVecFCK[i].El > pdElSub[nnView])
                        {
                            pdElSub[nnView] = pVecFCK[i].El;
                        }
                        if (pVecFCK[i].El < pdEl[nnView])
                        {
                            pdEl[nnView] = pVecFCK[i].El;
                        }
                        nAttRest++;
                        if (nAttRest == nCountBalls)
                        {
                            nAttRest = 0;
                            nnView++;
                        }
                    }
                }
            }
            // Bubble sort of the views by lowest elevation, carrying each view's highest elevation
            // along; it repeats until a pass makes no swap.
            int iSorting = nView;
            while (iSorting != 0)
            {
                iSorting = 0;
                for (j = 1; j < nView - 1; j++)
                {
                    if (pdEl[j - 1] > pdEl[j])
                    {
                        double dTemp = pdEl[j];
                        pdEl[j] = pdEl[j - 1];
                        pdEl[j - 1] = dTemp;
                        dTemp = pdElSub[j];
                        pdElSub[j] = pdElSub[j - 1];
                        pdElSub[j - 1] = dTemp;
                        iSorting++;
                    }
                }
            }
            // After sorting, pdEl[0] is the lowest elevation overall and pdElSub[nView - 2] the
            // highest elevation of the view with the highest minimum.
            if (pdEl[0] > -0.6982) // -40 degs
            {
                iRet = 2; /* scanner buckled down */
            }
            if (pdElSub[nView - 2] < 0.6982 && iRet == 0) // 40 degs
            {
                iRet = 3;
            }
            if (iRet == 0)
            {
                // Neighbours in sorted order must overlap to within 10 degrees: if one view's
                // highest is 0.2 rad and the next one's lowest 0.5 rad, the gap of 0.3 exceeds
                // 0.17455 and pdElGap becomes R2D * 0.35, about 20 degrees.
                for (j = 1; j < nView - 1; j++)
                {
                    if (pdEl[j] > pdElSub[j - 1] + 0.17455) // 10 degs
                    {
                        pdElGap = R2D * (pdEl[j] + pdElSub[j - 1]) / 2.0;
                        iRet = 4; /* cross angle */
                        break;
                    }
                }
            }

            return iRet;

            /* end-of-AcceptFlyingAllViews() */
        }

        /// <summary>
        /// Desification of FSBS data;  
        /// eg, for a 5-ball cali file, we'll start with a file which contains
        /// 5 fs + 50 bs (+ ...) measurements. The output of this func will be
        /// 5 fs + 5 bs measurements.
        /// </summary>
        /// <param name="bUpdate">True iff we generate a new list</param>
        /// <returns>
        /// 0 if OK, 1 if error -> less than 2 front sphere measurements
        /// </returns>
        private int ClassifyFSBS(CalDriveFileMeasurement[] pVec,
            ref CalDriveFileMeasurement[] pVec_f,
            ref CalDriveFileMeasurement[] pVec_b, bool bUpdate)
        {
            // With bUpdate true, rebuilds pVec_f and pVec_b as parallel arrays of copies, one back
            // entry per front shiny reading. With false, uses the arrays from an earlier call on
            // the same input to lower the input confidences.
            List<CalDriveFileMeasurement> fs = new List<CalDriveFileMeasurement>();
            List<CalDriveFileMeasurement> bs = new List<CalDriveFileMeasurement>();

            int items = pVec.Length;
            int i, l;
            int iii = 0, k = 0; /* iii - number of shiny balls (25 for a 5ball calibration)*/
            int nMatched;
            double dDdal = D2R * 1.0;
            double dFlip = 0.01;

            /* prepare array of fs+bs data known */
            if (bUpdate)
            {
                for (i = 0; i < items; i++)
                {
                    if (pVec[i].FrontSite == true && pVec[i].TargetType == TargetType.TGT_TOOLING_BALL_SHINY)
                    {
                        nMatched = 0;
                        fs.Add(new CalDriveFileMeasurement(pVec[i]));
                        // The search starts at k, the index after the last matched back reading.
                        // Each back reading is therefore used at most once, and pairs keep the
                        // input order. A match needs range within 0.01 and azimuth and elevation
                        // within 1 degree; a back reading held as the instrument gives it (the
                        // flying-ball views keep them so) is compared in its front form.
                        for (l = k; l < items; l++)
                        {
                            AzElRange aerL = (Math.Abs(pVec[l].El) > Math.PI / 2) ? pVec[l].AER.Flip() : pVec[l].AER;
                            if ((Math.Abs(pVec[i].Range - aerL.Range) < dFlip) &&
                                (Math.Abs(pVec[i].Az - aerL.Az) < dDdal) &&
                                (Math.Abs(pVec[i].El - aerL.El) < dDdal) &&
                                (pVec[l].TargetType == TargetType.TGT_TOOLING_BALL_SHINY) &&
                                (pVec[l].FrontSite == false))
                            {
                                bs.Add(new CalDriveFileMeasurement(pVec[l]));
                                k = l + 1;
                                nMatched = 1;
                                break;
                            }
                        }
                        // With no back match, a copy of the front reading fills its back slot so
                        // the arrays stay parallel, and both that copy and the input front reading
                        // get confidence 18, below the usable threshold.
                        if (nMatched == 0)
                        {
                            bs.Add(new CalDriveFileMeasurement(pVec[i]));
                            bs[iii].Confidence = 18;
                            pVec[i].Confidence = 18;
                        }
                        iii++;
                    }
                }

                pVec_f = fs.ToArray();
                pVec_b = bs.ToArray();
            }
            /* if OKBack is false then set flags to red in eccm */
            if (!bUpdate)
            {
                // m counts readings from index 1 until the first trihedral or back reading; each
                // front shiny reading's back partner is then taken to lie m positions after it.
                int m = 0;
                for (i = 1; i < items; i++)
                {
                    if (pVec[i].TargetType == TargetType.TGT_TRIHEDRAL_110 || !pVec[i].FrontSite)
                    {
                        break;
                    }
                    m++;
                }
                // iii restarts at 0 and walks pVec_f and pVec_b in step with the front shiny
                // readings of pVec. Confidence is only lowered to 50 here, never raised.
                for (i = 0; i < items; i++)
                {
                    if (pVec[i].TargetType == TargetType.TGT_TOOLING_BALL_SHINY && pVec[i].FrontSite)
                    {
                        if (pVec_f[iii].Confidence <= 50 && pVec[i].Confidence > 50)
                        {
                            pVec[i].Confidence = 50;
                        }

                        if (pVec_b[iii].Confidence <= 50 && pVec[i + m].Confidence > 50)
                        {
                            pVec[i + m].Confidence = 50;
                        }
                        iii++;
                    }
                }
            }
            // iii counts front shiny readings in either mode; fewer than 2 returns 1.
            if (iii < 2)
            {
                return 1;
            } /* reject */
            else
            {
                return 0; /* zero if OK */
            }
        }

        #endregion Helpers

    }

}
