using System;
using System.Collections.Generic;
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// The fitting steps of FullFullComp and QuickCompInsertion. Each Calculate* step fits some
    /// TMapper coefficients by Gauss-Newton least squares on one kind of data, with the model of
    /// CalDriveFileMeasurement.Calibrate:
    ///   FSBS: front/back sight of one target       A1, A2, A3 (the second, "6" round adds
    ///                                              A3_a2, A3_b2; the flying-ball FSBS fits those two)
    ///   axy: front-ball distances, which must not  Ax, Ay
    ///   change from view to view
    ///   x0y0: one target pair over the views       X0, Y0
    ///   d2, cm: the inner pair against the same    D2, C_minus
    ///   pair measured from the outer station
    ///   bEl: cross distances d2 pair - cm pair     El_ElS (APT mode)
    ///   against the outer station
    ///   IB: flying-ball / knife ball distances     D1, El_ElS (flying-ball and knife modes)
    ///   over the views
    /// Only the A-terms differ between front and back sight, so the FSBS steps see nothing else;
    /// the views turn the instrument about its axis, so the view-to-view steps see only terms
    /// that change with azimuth. A step may also solve for a neighbour's coefficients without
    /// writing them (axy: X0, Y0, and A3_a2, A3_b2 in the "6" round; bEl: D2; IB: D2, C_minus),
    /// so that its answer does not hang on that neighbour's current value and the loops that
    /// alternate the steps settle.
    /// Return codes: 0 = the step would change no coefficient by more than DANTH (angles) or
    /// DRTH (lengths), 1 = still changing, 2 = out of limits (fewer than NEQMIN equations, or a
    /// coefficient beyond DANOUTH / DROUTH); out of limits never updates. upd 0 only evaluates,
    /// upd 1 also writes the new coefficients into the TMapper.
    /// </summary>
    public partial class CalCalc
    {
        // Coefficient ids for the fitting steps.
        private const int COEF_A1 = 0;
        private const int COEF_A2 = 1;
        private const int COEF_A3 = 2;
        private const int COEF_A3_A2 = 3;
        private const int COEF_A3_B2 = 4;
        private const int COEF_EL_ELS = 5;
        private const int COEF_AX = 6;
        private const int COEF_AY = 7;
        private const int COEF_X0 = 8;
        private const int COEF_Y0 = 9;
        private const int COEF_D2 = 10;
        private const int COEF_C_MINUS = 11;
        private const int COEF_D1 = 12;

        private static readonly int[] s_nFSBS = { COEF_A1, COEF_A2, COEF_A3 };
        private static readonly int[] s_nFSBS6 = { COEF_A1, COEF_A2, COEF_A3, COEF_A3_A2, COEF_A3_B2 };
        private static readonly int[] s_nFBBFSBS = { COEF_A3_A2, COEF_A3_B2 };
        private static readonly int[] s_nAxy = { COEF_AX, COEF_AY };
        private static readonly int[] s_nAxyX = { COEF_AX, COEF_AY, COEF_X0, COEF_Y0 };
        private static readonly int[] s_nAxy6 = { COEF_AX, COEF_AY, COEF_X0, COEF_Y0, COEF_A3_A2, COEF_A3_B2 };
        private static readonly int[] s_nIB = { COEF_D1, COEF_EL_ELS, COEF_D2, COEF_C_MINUS };
        private static readonly int[] s_nX0Y0 = { COEF_X0, COEF_Y0 };
        private static readonly int[] s_nD2 = { COEF_D2 };
        private static readonly int[] s_nCm = { COEF_C_MINUS };
        private static readonly int[] s_nBEl = { COEF_EL_ELS, COEF_D2 };

        #region Steps

        /// <summary>Flying-ball front/back pairs: A3_a2, A3_b2; also the front/back spreads (deg).</summary>
        private int CalculateFBBFSBS(CalDriveFileMeasurement[] pVec_f, CalDriveFileMeasurement[] pVec_b,
            TMapper pMap, CompOut pCompOut, int upd)
        {
            int iRet = FitStep(m => ResidualFSBS(pVec_f, pVec_b, m), s_nFBBFSBS, 2, pMap, upd);
            SpreadFSBS(ResidualFSBS(pVec_f, pVec_b, pMap), out pCompOut.m_dStdAz_fb, out pCompOut.m_dStdEl_fb);
            return iRet;
        }

        /// <summary>Inner front/back pairs: A1, A2, A3 (nModel 1), otherwise also A3_a2, A3_b2.</summary>
        private int CalculateFFCFSBS(CalDriveFileMeasurement[] pVec_f, CalDriveFileMeasurement[] pVec_b,
            TMapper pMap, CompOut pCompOut, int upd, int nModel)
        {
            return FitStep(m => ResidualFSBS(pVec_f, pVec_b, m), nModel == 1 ? s_nFSBS : s_nFSBS6, nModel == 1 ? 3 : 5, pMap, upd);
        }

        /// <summary>Inner front/back pairs, second round: A1, A2, A3, A3_a2, A3_b2.</summary>
        private int CalculateFFCFSBS6(CalDriveFileMeasurement[] pVec_f, CalDriveFileMeasurement[] pVec_b,
            TMapper pMap, CompOut pCompOut, int upd)
        {
            return CalculateFFCFSBS(pVec_f, pVec_b, pMap, pCompOut, upd, 6);
        }

        /// <summary>Quick calibration, front/back pairs: the rotation terms A1, A2, A3.</summary>
        private int CalculateQCFSBSa(CalDriveFileMeasurement[] pVec_f, CalDriveFileMeasurement[] pVec_b,
            TMapper pMap, CompOut pCompOut, int upd)
        {
            return FitStep(m => ResidualFSBS(pVec_f, pVec_b, m), s_nFSBS, 3, pMap, upd);
        }

        /// <summary>Quick calibration, front-ball distances over the views: Ax, Ay.</summary>
        private int CalculateQC_axy(CalDriveFileMeasurement[] pVecFs, int nFront, int nFid, int[] pPairs,
            TMapper pMap, CompOut pCompOut, int upd)
        {
            List<int> pI = IBPairs(nFront, pPairs, true);
            List<int> pJ = IBPairs(nFront, pPairs, false);
            int iRet = FitStep(m => ResidualInvariant(pVecFs, nFront, pI, pJ, m), s_nAxy, 2, pMap, upd);
            // QuickCompInsertion repeats the evaluation in a loop with no body and no cap, so an
            // evaluation that no pass could change reports 0; the update pass after it reports 2.
            return (upd == 0 && iRet == 2) ? 0 : iRet;
        }

        /// <summary>
        /// Front-ball distances (pairs flagged by ClassifyIBPairs) over the views: Ax, Ay, with
        /// X0, Y0 (nModel 1) or X0, Y0, A3_a2, A3_b2 (six unknowns) solved alongside.
        /// </summary>
        private int CalculateFFCaxy123(CalDriveFileMeasurement[] pVecFs, int nFront, int nFid, int[] pPairs,
            TMapper pMap, CompOut pCompOut, int upd, int nModel)
        {
            List<int> pI = IBPairs(nFront, pPairs, true);
            List<int> pJ = IBPairs(nFront, pPairs, false);
            return FitStep(m => ResidualInvariant(pVecFs, nFront, pI, pJ, m), nModel == 1 ? s_nAxyX : s_nAxy6, 2, pMap, upd);
        }

        /// <summary>First (bFirst) or second ball of every pair slot ClassifyIBPairs flagged.</summary>
        private static List<int> IBPairs(int nFront, int[] pPairs, bool bFirst)
        {
            List<int> pList = new List<int>();
            int k = 0;
            for (int i = 0; i < nFront; i++)
            {
                for (int j = i + 1; j < nFront; j++, k++)
                {
                    if (pPairs[k] > 0)
                    {
                        pList.Add(bFirst ? i : j);
                    }
                }
            }
            return pList;
        }

        private int CalculateFFC6axy123(CalDriveFileMeasurement[] pVecFs, int nFront, int nFid, int[] pPairs,
            TMapper pMap, CompOut pCompOut, int upd)
        {
            return CalculateFFCaxy123(pVecFs, nFront, nFid, pPairs, pMap, pCompOut, upd, 6);
        }

        /// <summary>Flying ball bar: every ball-to-ball distance over the views: D1, El_ElS, with D2 and C_minus solved alongside.</summary>
        private int CalculateFBBIB(CalDriveFileMeasurement[] pVec_f, TMapper pMap, int nBalls, int nViews,
            CompOut pCompOut, int upd)
        {
            List<int> pI = new List<int>();
            List<int> pJ = new List<int>();
            for (int i = 0; i < nBalls; i++)
            {
                for (int j = i + 1; j < nBalls; j++)
                {
                    pI.Add(i);
                    pJ.Add(j);
                }
            }
            return FitStep(m => ResidualInvariant(pVec_f, nBalls, pI, pJ, m), s_nIB, 2, pMap, upd);
        }

        /// <summary>Crazy-knife balls: same fit as the flying ball bar.</summary>
        private int CalculateFCKIB(CalDriveFileMeasurement[] pVec_f, TMapper pMap, int nBalls, int nViews,
            CompOut pCompOut, int upd)
        {
            return CalculateFBBIB(pVec_f, pMap, nBalls, nViews, pCompOut, upd);
        }

        /// <summary>The x0y0 pair (ClassifyPairs, two readings per view) over the views: X0, Y0.</summary>
        private int Calculate_x0y0(CalDriveFileMeasurement[] pVec_AB, TMapper pMap, CompOut pCompOut, int upd)
        {
            return FitStep(m => ResidualInvariant(pVec_AB, 2, new List<int> { 0 }, new List<int> { 1 }, m), s_nX0Y0, 2, pMap, upd);
        }

        /// <summary>The d2 pair of every view against the mean outer-station length of the same pair: D2.</summary>
        private int Calculate_d2(CalDriveFileMeasurement[] pVecOut, CalDriveFileMeasurement[] pVec_d2,
            TMapper pMap, CompOut pCompOut, int upd)
        {
            return FitStep(m => ResidualRefDistance(pVecOut, pVec_d2, m), s_nD2, 1, pMap, upd);
        }

        /// <summary>The cm pair of every view against the extra outer measurements of that pair: C_minus.</summary>
        private int Calculate_cm(CalDriveFileMeasurement[] pVecExtraOut, CalDriveFileMeasurement[] pVec_cm,
            TMapper pMap, CompOut pCompOut, int upd)
        {
            return FitStep(m => ResidualRefDistance(pVecExtraOut, pVec_cm, m), s_nCm, 1, pMap, upd);
        }

        /// <summary>
        /// The four cross distances between the d2 pair and the cm pair, in every view (front
        /// balls, nFront per view), against the same distances at the outer station (pVecCK3 from
        /// ClassifyOutside): El_ElS, with D2 solved alongside.
        /// </summary>
        private int Calculate_bEl(CalDriveFileMeasurement[] pVecCK3, CalDriveFileMeasurement[] pVecFs,
            int nFid, int nFront, TMapper pMap, CompOut pCompOut, int upd)
        {
            if (pVecCK3[0] == null || pCompOut.m_n1_d2 < 1 || pCompOut.m_n2_d2 < 1 || pCompOut.m_n1_cm < 1 || pCompOut.m_n2_cm < 1)
            {
                return 2;
            }
            // Pair indices count the trihedral at 0, the front-ball list does not.
            int[] pIdx = { pCompOut.m_n1_d2 - 1, pCompOut.m_n2_d2 - 1, pCompOut.m_n1_cm - 1, pCompOut.m_n2_cm - 1 };
            return FitStep(m => ResidualCross(pVecCK3, pVecFs, nFront, pIdx, m), s_nBEl, 1, pMap, upd);
        }

        /// <summary>
        /// Final check after the fit: spread (deg) of the calibrated front/back differences of
        /// pVec. Modes 0 (quick) and 3 (APT) have no flying-ball spreads of their own, so with upd 1
        /// the figures are stored in m_dStdAz_fb / m_dStdEl_fb. Returns 0 when both are within
        /// DANTH, 1 when not, 2 when fewer pairs than views were found.
        /// </summary>
        private int FinalValidate(CalDriveFileMeasurement[] pVec, int nFid, TMapper pMap, CompOut pCompOut,
            int nMode, int upd)
        {
            CalDriveFileMeasurement[] pFs = null;
            CalDriveFileMeasurement[] pBs = null;
            ClassifyFSBS(pVec, ref pFs, ref pBs, true);
            double[] pdRes = ResidualFSBS(pFs, pBs, pMap);
            if (pdRes.Length / 2 < nFid)
            {
                return 2;
            }
            double dStdAz, dStdEl;
            SpreadFSBS(pdRes, out dStdAz, out dStdEl);
            if (upd == 1 && (nMode == 0 || nMode == 3))
            {
                pCompOut.m_dStdAz_fb = dStdAz;
                pCompOut.m_dStdEl_fb = dStdEl;
            }
            return (dStdAz < R2D * DANTH && dStdEl < R2D * DANTH) ? 0 : 1;
        }

        #endregion Steps

        #region Classification

        /// <summary>
        /// upd 1: collects, for every view (a view starts at its trihedral), copies of the readings
        /// n1 and n2 of that view, two per view. upd 0: pushes a lowered confidence (50 or less) of
        /// the collected copies back onto the input readings. Returns 1 when the pair is not chosen
        /// (n1 == n2) or fewer than NEQMIN views have both readings above 50, else 0.
        /// </summary>
        private int ClassifyPairs(CalDriveFileMeasurement[] pVecIn, ref CalDriveFileMeasurement[] pVecOut,
            int n1, int n2, int upd)
        {
            List<int> pStarts = new List<int>();
            for (int i = 0; i < pVecIn.Length; i++)
            {
                if (pVecIn[i].TargetType == TargetType.TGT_TRIHEDRAL_110)
                {
                    pStarts.Add(i);
                }
            }
            List<CalDriveFileMeasurement> pList = new List<CalDriveFileMeasurement>();
            int nGood = 0;
            int k = 0;
            for (int v = 0; v < pStarts.Count; v++)
            {
                int nEnd = (v + 1 < pStarts.Count) ? pStarts[v + 1] : pVecIn.Length;
                int i1 = pStarts[v] + n1, i2 = pStarts[v] + n2;
                if (n1 == n2 || i1 >= nEnd || i2 >= nEnd)
                {
                    continue;
                }
                if (upd == 1)
                {
                    pList.Add(new CalDriveFileMeasurement(pVecIn[i1]));
                    pList.Add(new CalDriveFileMeasurement(pVecIn[i2]));
                }
                else if (pVecOut != null && k + 1 < pVecOut.Length)
                {
                    if (pVecOut[k].Confidence <= 50 && pVecIn[i1].Confidence > 50)
                    {
                        pVecIn[i1].Confidence = 50;
                    }
                    if (pVecOut[k + 1].Confidence <= 50 && pVecIn[i2].Confidence > 50)
                    {
                        pVecIn[i2].Confidence = 50;
                    }
                }
                k += 2;
                if (pVecIn[i1].Confidence > 50 && pVecIn[i2].Confidence > 50)
                {
                    nGood++;
                }
            }
            if (upd == 1)
            {
                pVecOut = pList.ToArray();
            }
            return (n1 == n2 || nGood < NEQMIN) ? 1 : 0;
        }

        /// <summary>
        /// Flags (1/0) the pairs of front balls (slot order (0,1), (0,2), ... (1,2), ...) that can
        /// carry a distance equation: the balls are more than 10 degrees apart in the first view
        /// and both are above 50 in at least three views. Returns 1 when no pair qualifies.
        /// </summary>
        private int ClassifyIBPairs(CalDriveFileMeasurement[] pVecFs, int[] pPairs, int nFront)
        {
            int nViews = (nFront > 0) ? pVecFs.Length / nFront : 0;
            int nUsable = 0;
            int k = 0;
            for (int i = 0; i < nFront; i++)
            {
                for (int j = i + 1; j < nFront; j++, k++)
                {
                    int nGood = 0;
                    for (int v = 0; v < nViews; v++)
                    {
                        if (pVecFs[v * nFront + i].Confidence > 50 && pVecFs[v * nFront + j].Confidence > 50)
                        {
                            nGood++;
                        }
                    }
                    pPairs[k] = (nViews > 0 && nGood >= 3 && InterVectorAngle(pVecFs[i], pVecFs[j]) > 0.17455) ? 1 : 0;
                    nUsable += pPairs[k];
                }
            }
            return (nUsable > 0) ? 0 : 1;
        }

        /// <summary>
        /// Takes the first outer group whose four readings are all above 50: slots 0, 1 = the d2
        /// pair (pVecOut), slots 2, 3 = the cm pair (pVecExtraOut), measured from the same station.
        /// Returns 0 when found, 1 when not (slots stay null).
        /// </summary>
        private int ClassifyOutside(CalDriveFileMeasurement[] pVecOut, CalDriveFileMeasurement[] pVecExtraOut,
            CalDriveFileMeasurement[] pVecCK3)
        {
            for (int k = 0; k + 1 < pVecOut.Length && k + 1 < pVecExtraOut.Length; k += 2)
            {
                if (pVecOut[k].Confidence > 50 && pVecOut[k + 1].Confidence > 50
                    && pVecExtraOut[k].Confidence > 50 && pVecExtraOut[k + 1].Confidence > 50)
                {
                    pVecCK3[0] = new CalDriveFileMeasurement(pVecOut[k]);
                    pVecCK3[1] = new CalDriveFileMeasurement(pVecOut[k + 1]);
                    pVecCK3[2] = new CalDriveFileMeasurement(pVecExtraOut[k]);
                    pVecCK3[3] = new CalDriveFileMeasurement(pVecExtraOut[k + 1]);
                    return 0;
                }
            }
            return 1;
        }

        #endregion Classification

        #region Fit helpers

        /// <summary>Angle (radians) between the directions from the instrument to the two readings.</summary>
        private double InterVectorAngle(CalDriveFileMeasurement pA, CalDriveFileMeasurement pB)
        {
            double dDot = pA.X * pB.X + pA.Y * pB.Y + pA.Z * pB.Z;
            double dLen = Math.Sqrt((pA.X * pA.X + pA.Y * pA.Y + pA.Z * pA.Z) * (pB.X * pB.X + pB.Y * pB.Y + pB.Z * pB.Z));
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, dDot / dLen)));
        }

        /// <summary>
        /// Solves A x = b by Gaussian elimination with partial pivoting (A is n x n, n = b.Length,
        /// 6 for every caller). A and b are left unchanged; an unknown without a pivot gets 0.
        /// </summary>
        public static void SysLinEq(double[,] pdA, double[] pdB, double[] pdX)
        {
            int n = pdB.Length;
            int i, j, k;
            double[,] a = new double[n, n + 1];
            for (i = 0; i < n; i++)
            {
                for (j = 0; j < n; j++)
                {
                    a[i, j] = pdA[i, j];
                }
                a[i, n] = pdB[i];
            }
            for (k = 0; k < n; k++)
            {
                int p = k;
                for (i = k + 1; i < n; i++)
                {
                    if (Math.Abs(a[i, k]) > Math.Abs(a[p, k])) p = i;
                }
                for (j = k; j <= n; j++)
                {
                    double t = a[k, j]; a[k, j] = a[p, j]; a[p, j] = t;
                }
                if (a[k, k] == 0) continue;
                for (i = k + 1; i < n; i++)
                {
                    double f = a[i, k] / a[k, k];
                    for (j = k; j <= n; j++)
                    {
                        a[i, j] -= f * a[k, j];
                    }
                }
            }
            for (i = n - 1; i >= 0; i--)
            {
                double s = a[i, n];
                for (j = i + 1; j < n; j++)
                {
                    s -= a[i, j] * pdX[j];
                }
                pdX[i] = (a[i, i] == 0) ? 0.0 : s / a[i, i];
            }
        }

        /// <summary>
        /// One Gauss-Newton step for the coefficients pnCoef: the Jacobian of the residuals is
        /// taken by finite differences, the 6x6 normal equations (unused rows set to identity) are
        /// solved by SysLinEq, and with upd 1 the step of the first nApply coefficients is
        /// subtracted from the TMapper (the others are only solved alongside).
        /// </summary>
        private int FitStep(Func<TMapper, double[]> fnResidual, int[] pnCoef, int nApply, TMapper pMap, int upd)
        {
            const double dH = 1.0e-6;
            int n = pnCoef.Length;
            int i, j, l;
            double[] pdRes = fnResidual(pMap);
            int nEq = pdRes.Length;
            if (nEq < NEQMIN || nEq < n)
            {
                return 2;
            }
            double[][] pdJac = new double[n][];
            TMapper pT = new TMapper(pMap);
            for (j = 0; j < n; j++)
            {
                double dOld = GetCoef(pT, pnCoef[j]);
                SetCoef(pT, pnCoef[j], dOld + dH);
                double[] pdResH = fnResidual(pT);
                SetCoef(pT, pnCoef[j], dOld);
                pdJac[j] = new double[nEq];
                for (i = 0; i < nEq; i++)
                {
                    pdJac[j][i] = (pdResH[i] - pdRes[i]) / dH;
                }
            }
            double[,] pdN = new double[6, 6];
            double[] pdB = new double[6];
            double[] pdX = new double[6];
            for (j = 0; j < 6; j++)
            {
                if (j >= n)
                {
                    pdN[j, j] = 1.0;
                    continue;
                }
                for (l = 0; l < n; l++)
                {
                    for (i = 0; i < nEq; i++)
                    {
                        pdN[j, l] += pdJac[j][i] * pdJac[l][i];
                    }
                }
                for (i = 0; i < nEq; i++)
                {
                    pdB[j] += pdJac[j][i] * pdRes[i];
                }
            }
            SysLinEq(pdN, pdB, pdX);

            int iRet = 0;
            for (j = 0; j < nApply; j++)
            {
                bool bLength = (pnCoef[j] == COEF_X0 || pnCoef[j] == COEF_Y0 || pnCoef[j] == COEF_D2 || pnCoef[j] == COEF_D1);
                double dNew = GetCoef(pMap, pnCoef[j]) - pdX[j];
                if (double.IsNaN(dNew) || Math.Abs(dNew) > (bLength ? DROUTH : DANOUTH))
                {
                    return 2;
                }
                if (Math.Abs(pdX[j]) > (bLength ? DRTH : DANTH))
                {
                    iRet = 1;
                }
            }
            if (upd == 1)
            {
                for (j = 0; j < nApply; j++)
                {
                    SetCoef(pMap, pnCoef[j], GetCoef(pMap, pnCoef[j]) - pdX[j]);
                }
            }
            return iRet;
        }

        private static CalDriveFileMeasurement[] CalibrateAll(CalDriveFileMeasurement[] pVec, TMapper pMap)
        {
            CalDriveFileMeasurement[] pCal = new CalDriveFileMeasurement[pVec.Length];
            for (int i = 0; i < pVec.Length; i++)
            {
                if (pVec[i] != null)
                {
                    pCal[i] = new CalDriveFileMeasurement(pVec[i]);
                    pCal[i].Calibrate(pMap);
                }
            }
            return pCal;
        }

        /// <summary>
        /// Calibrated front minus back, per pair with both readings above 50: azimuth times cos(El)
        /// and elevation (radians), two rows per pair.
        /// </summary>
        private static double[] ResidualFSBS(CalDriveFileMeasurement[] pVec_f, CalDriveFileMeasurement[] pVec_b, TMapper pMap)
        {
            List<double> pRes = new List<double>();
            int nCount = Math.Min(pVec_f.Length, pVec_b.Length);
            for (int i = 0; i < nCount; i++)
            {
                if (pVec_f[i].Confidence > 50 && pVec_b[i].Confidence > 50)
                {
                    CalDriveFileMeasurement f = new CalDriveFileMeasurement(pVec_f[i]);
                    CalDriveFileMeasurement b = new CalDriveFileMeasurement(pVec_b[i]);
                    f.Calibrate(pMap);
                    b.Calibrate(pMap);
                    // A back reading held as the instrument gives it is compared in its front form.
                    AzElRange aerB = (Math.Abs(b.El) > Math.PI / 2) ? b.AER.Flip() : b.AER;
                    double dAz = f.Az - aerB.Az;
                    if (dAz > Math.PI) dAz -= 2 * Math.PI;
                    if (dAz < -Math.PI) dAz += 2 * Math.PI;
                    pRes.Add(dAz * Math.Cos(f.El));
                    pRes.Add(f.El - aerB.El);
                }
            }
            return pRes.ToArray();
        }

        /// <summary>Sample spreads, in degrees, of the azimuth rows and the elevation rows of ResidualFSBS.</summary>
        private static void SpreadFSBS(double[] pdRes, out double dStdAz, out double dStdEl)
        {
            AsiStat pStatAz = new AsiStat();
            AsiStat pStatEl = new AsiStat();
            for (int i = 0; i + 1 < pdRes.Length; i += 2)
            {
                pStatAz.AddValue(pdRes[i]);
                pStatEl.AddValue(pdRes[i + 1]);
            }
            dStdAz = R2D * pStatAz.StandardDeviation;
            dStdEl = R2D * pStatEl.StandardDeviation;
        }

        /// <summary>
        /// pVec holds nPerView readings per view. For each pair (pI[p], pJ[p]) the calibrated
        /// distance in every view where both readings are above 50, minus its mean over those
        /// views (a pair seen in fewer than two views gives no row).
        /// </summary>
        private static double[] ResidualInvariant(CalDriveFileMeasurement[] pVec, int nPerView, List<int> pI, List<int> pJ, TMapper pMap)
        {
            List<double> pRes = new List<double>();
            if (nPerView <= 0)
            {
                return pRes.ToArray();
            }
            CalDriveFileMeasurement[] pCal = CalibrateAll(pVec, pMap);
            int nViews = pVec.Length / nPerView;
            List<double> pDist = new List<double>();
            for (int p = 0; p < pI.Count; p++)
            {
                pDist.Clear();
                for (int v = 0; v < nViews; v++)
                {
                    CalDriveFileMeasurement a = pCal[v * nPerView + pI[p]];
                    CalDriveFileMeasurement b = pCal[v * nPerView + pJ[p]];
                    if (a.Confidence > 50 && b.Confidence > 50)
                    {
                        pDist.Add(a.Point.Distance(b.Point));
                    }
                }
                if (pDist.Count < 2)
                {
                    continue;
                }
                double dMean = 0;
                foreach (double d in pDist) dMean += d;
                dMean /= pDist.Count;
                foreach (double d in pDist) pRes.Add(d - dMean);
            }
            return pRes.ToArray();
        }

        /// <summary>
        /// Calibrated length of the pair (2v, 2v+1) of every view minus the mean calibrated length
        /// of the reference pairs (2k, 2k+1); readings at or below 50 are left out.
        /// </summary>
        private static double[] ResidualRefDistance(CalDriveFileMeasurement[] pVecRef, CalDriveFileMeasurement[] pVecPair, TMapper pMap)
        {
            List<double> pRes = new List<double>();
            CalDriveFileMeasurement[] pRef = CalibrateAll(pVecRef, pMap);
            CalDriveFileMeasurement[] pPair = CalibrateAll(pVecPair, pMap);
            AsiStat pStat = new AsiStat();
            for (int k = 0; k + 1 < pRef.Length; k += 2)
            {
                if (pRef[k].Confidence > 50 && pRef[k + 1].Confidence > 50)
                {
                    pStat.AddValue(pRef[k].Point.Distance(pRef[k + 1].Point));
                }
            }
            if (pStat.Count == 0)
            {
                return pRes.ToArray();
            }
            for (int v = 0; v + 1 < pPair.Length; v += 2)
            {
                if (pPair[v].Confidence > 50 && pPair[v + 1].Confidence > 50)
                {
                    pRes.Add(pPair[v].Point.Distance(pPair[v + 1].Point) - pStat.Mean);
                }
            }
            return pRes.ToArray();
        }

        /// <summary>
        /// For every view: the calibrated distances from the two d2 balls (pIdx[0], pIdx[1]) to the
        /// two cm balls (pIdx[2], pIdx[3]) minus the same distances between the outer readings
        /// pVecCK3[0..3].
        /// </summary>
        private static double[] ResidualCross(CalDriveFileMeasurement[] pVecCK3, CalDriveFileMeasurement[] pVecFs,
            int nFront, int[] pIdx, TMapper pMap)
        {
            List<double> pRes = new List<double>();
            CalDriveFileMeasurement[] pRef = CalibrateAll(pVecCK3, pMap);
            CalDriveFileMeasurement[] pCal = CalibrateAll(pVecFs, pMap);
            int nViews = (nFront > 0) ? pVecFs.Length / nFront : 0;
            for (int v = 0; v < nViews; v++)
            {
                for (int a = 0; a < 2; a++)
                {
                    for (int b = 2; b < 4; b++)
                    {
                        CalDriveFileMeasurement pA = pCal[v * nFront + pIdx[a]];
                        CalDriveFileMeasurement pB = pCal[v * nFront + pIdx[b]];
                        if (pA.Confidence > 50 && pB.Confidence > 50)
                        {
                            pRes.Add(pA.Point.Distance(pB.Point) - pRef[a].Point.Distance(pRef[b].Point));
                        }
                    }
                }
            }
            return pRes.ToArray();
        }

        private static double GetCoef(TMapper m, int nCoef)
        {
            switch (nCoef)
            {
                case COEF_A1: return m.dA1;
                case COEF_A2: return m.dA2;
                case COEF_A3: return m.dA3;
                case COEF_A3_A2: return m.dA3_a2;
                case COEF_A3_B2: return m.dA3_b2;
                case COEF_EL_ELS: return m.dEl_ElS;
                case COEF_AX: return m.dAx;
                case COEF_AY: return m.dAy;
                case COEF_X0: return m.dX0;
                case COEF_Y0: return m.dY0;
                case COEF_D2: return m.dD2;
                case COEF_D1: return m.dD1;
                default: return m.dC_minus;
            }
        }

        private static void SetCoef(TMapper m, int nCoef, double dValue)
        {
            switch (nCoef)
            {
                case COEF_A1: m.dA1 = dValue; break;
                case COEF_A2: m.dA2 = dValue; break;
                case COEF_A3: m.dA3 = dValue; break;
                case COEF_A3_A2: m.dA3_a2 = dValue; break;
                case COEF_A3_B2: m.dA3_b2 = dValue; break;
                case COEF_EL_ELS: m.dEl_ElS = dValue; break;
                case COEF_AX: m.dAx = dValue; break;
                case COEF_AY: m.dAy = dValue; break;
                case COEF_X0: m.dX0 = dValue; break;
                case COEF_Y0: m.dY0 = dValue; break;
                case COEF_D2: m.dD2 = dValue; break;
                case COEF_D1: m.dD1 = dValue; break;
                default: m.dC_minus = dValue; break;
            }
        }

        #endregion Fit helpers
    }
}
