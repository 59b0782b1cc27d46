/*
 * Selects pairs of measured targets and fits a rigid-body transform between nominal target
 * positions and calibrated measurements. TB_Transform tries every triple of positively weighted
 * points. For each triple it builds orthonormal frames with BasisMatrix, turns them into three
 * angles plus an averaged origin offset, and keeps the transform with the lowest weighted RMS from
 * RMS_Transform. With more than three measurements, TB_UpdateTransform then refines those six
 * parameters by iterated linearized least squares. The selectors and EvaluateInside optionally
 * transform nominal points and store chosen indices and sensitivities in a shared CompOut, with
 * integer status codes returned.
 */
using System;
using ArcSecond.Gemini.MathLibCS;


namespace Ralronix.CLR.Core
{
  public partial class CalCalc
  {
    //============
    private static readonly double D2R = (Math.PI / 180);
    private static readonly double R2D = (180 / Math.PI);
    /// <summary>
    /// Quarter-pi base angle that EvaluateInside halves elevation against when forming its
    /// derivative terms.
    /// </summary>
    private static readonly double PIo4 = (Math.PI / 4);
    //============
    private int NEQMIN = 6;

    //================
    //------------------------------------------------------
    public static int EvaluateExtraOutside(CalDriveFileMeasurement[] pVecNom/*RF Frame*/, AsiABGTransformationMatrix pParms, CompOut pCompOut/*d2 selected*/, int nFlagEFC_FFC)
    {
      //****************************************************************
      /*
      First,build pair can not combine with existing pair,
      Second,select pair which elevation average is the lowest between two side.elevation is smaller of that.
      */
      //****************************************************************
      var nCountPoint = pVecNom.Length;
      // Status result. It stays 202 when no pair passes every filter, becomes 1 once any pair
      // does, and the final threshold test can override it to 0.
      int nFlag = 202;

      //Eliminate from selection points are conatined in previous selected pair
      int n1_d2 = pCompOut.m_n1_d2, n2_d2 = pCompOut.m_n2_d2;

      int m, n;
      double distance;
      // Starts far above any real elevation average, so the first qualifying pair always replaces
      // it.
      double pElAveBest = (double)10000;
      double azMid, azDif1, azDif2, elAveCur;

      // Works on copies so the caller's measurements are not altered; when pParms is null the
      // copies keep whatever Point and AER the copy constructor carries over.
      CalDriveFileMeasurement[] pVec = new CalDriveFileMeasurement[nCountPoint];
      for (m = 0; m < nCountPoint; m++)
      {
        pVec[m] = new CalDriveFileMeasurement(pVecNom[m]);

        if (pParms != null)
        {
          // AER is recomputed from the transformed point so that the Az and El read below describe
          // the transformed frame, not the nominal one.
          pVec[m].Point = pParms.Multiply(pVecNom[m].PointNom);
          pVec[m].AER = AzElRange.FromPoint(pVec[m].Point);
        }
      }

      //Mid azimuth of abmiguity
      azMid = (pVec[n1_d2].Az + pVec[n2_d2].Az) * 0.5;

      // Visits each unordered pair once, with m always below n.
      for (m = 0; m < nCountPoint; m++)
      {
        for (n = m + 1; n < nCountPoint; n++)
        {
          //Second, selection two sides of arc in rotator's rotational direction
          //Select outside balls (10Deg either side of mid-azimuth.)
          if (pVec[m].TargetType != TargetType.TGT_TRIHEDRAL_110 && pVec[n].TargetType != TargetType.TGT_TRIHEDRAL_110)
          {
            // Rejects a candidate whose first index is m_n1_d2 or whose second index is m_n2_d2;
            // those indices must already have been set in pCompOut.
            if (m != n1_d2 && n != n2_d2)
            {
              azDif1 = Math.Abs(pVec[m].Az - azMid);
              azDif2 = Math.Abs(pVec[n].Az - azMid);
              // The 3.0 bound is in the units of Point and keeps only pairs that are far enough
              // apart.
              distance = (pVec[m].Point).Distance(pVec[n].Point);

              if (azDif1 < 0.17455 && azDif2 < 0.17455 && distance > 3.0)
              {
                // The factor (1 - 2 * nFlagEFC_FFC) is +1 for flag 0 and -1 for flag 1. For
                // example, El values 0.2 and 0.1 give 0.15 with flag 0 (mean elevation) and 0.05
                // with flag 1 (half the difference).
                elAveCur = 0.5 * (pVec[m].El + (1 - 2 * nFlagEFC_FFC) * pVec[n].El);

                // In flag-1 mode the score is forced to be non-positive, so the 0.05 from the
                // example becomes -0.05 and a larger elevation spread scores lower.
                if ((nFlagEFC_FFC == 1) && (elAveCur > 0)) elAveCur = (-1) * (elAveCur);

                // Strict comparison, so on a tie the pair found first is kept.
                if (elAveCur < pElAveBest)
                {
                  nFlag = 1;
                  pElAveBest = elAveCur;
                  // The cm indices are written as soon as a better pair appears, and they remain
                  // in pCompOut even if the final threshold turns the result into 0.
                  pCompOut.m_n1_cm = m; pCompOut.m_n2_cm = n;
                }
              }
            }
          }
          //==============
        }//for n
      }//for m

      // Reached whether or not a pair was found; a best score of 10000 never satisfies this test
      // as long as DANOUTH is not below -10000.
      if (pElAveBest < (-1 * DANOUTH)) nFlag = 0;  //If selected pair's angle is lower than -20Deg, the pair is never selected.

      return nFlag;
    }

    //------------------------------------------------------
    public int SelectPair_d2cm(CalDriveFileMeasurement[] pVecOut, CalDriveFileMeasurement[] pVecIn/*transformed b*/, CompOut pCompOut, bool bExtra)
    {
      // Accumulates the separations of the reference pairs, whose mean becomes the target distance
      // for the search below.
      AsiStat pStat = new AsiStat();

      int k;

      // Treats pVecOut as consecutive pairs (0,1), (2,3) and so on; an odd length makes k + 1 run
      // past the end and throws.
      for (k = 0; k < pVecOut.Length; k += 2)
        pStat.AddValue(pVecOut[k].Point.Distance(pVecOut[k + 1].Point));

      // The mean distance is the only value the pair search uses; the standard deviation is only
      // stored, in the outside field or the extra-outside field depending on bExtra.
      double dDistMean = pStat.Mean;
      if (!bExtra)
        pCompOut.m_dStdOutside = pStat.StandardDeviation;
      else
        pCompOut.m_dStdExtraOutside = pStat.StandardDeviation;

      // The azimuth difference must fall strictly between 150 and 210 degrees (in radians here),
      // which keeps roughly opposite targets; 0.004 is the allowed distance mismatch.
      double PITHETA = 210 * Math.PI / 180;
      double PI2THETA = 150 * Math.PI / 180;
      double DTHETAD = 0.004;  //dist

      int i, j;
      int nSelectCount = 0, n1Select = 0, n2Select = 0;//count of pair, 1d2 to be selected

      double dDistCur;
      double dAzDif;

      // Indices run from 1 through Length/2 inclusive, so index 0 and the upper half are never
      // tried. With Length 8, for example, only pairs drawn from 1 to 4 are compared.
      for (i = 1; i < pVecIn.Length / 2 + 1; i++)
      {
        for (j = i + 1; j < pVecIn.Length / 2 + 1; j++)
        {
          //Evaulate all pair candidates, between two balls
          dDistCur = pVecIn[i].Point.Distance(pVecIn[j].Point);
          // The plain absolute difference is used with no wrap-around, so the 150 to 210 degree
          // window applies to raw azimuth values.
          dAzDif = Math.Abs(pVecIn[i].Az - pVecIn[j].Az);

          if (Math.Abs(dDistCur - dDistMean) < DTHETAD &&  //dist between pair and cal dist
              dAzDif < PITHETA &&          //eliminate symmetry ball
              dAzDif > PI2THETA)         //remove small angle
          {
            // If several pairs match, the last one found overwrites the earlier ones; the count is
            // what reveals the ambiguity.
            n1Select = i; n2Select = j;
            nSelectCount += 1;
          }
        }
      }

      // Returns 0 only for exactly one match, -1 for none, and a positive number when extra
      // matches make the choice ambiguous; indices are stored only in the 0 case.
      int nReturn = nSelectCount - 1;
      if (nReturn == 0)
      {
        if (!bExtra)
        {
          pCompOut.m_n1_d2 = n1Select;
          pCompOut.m_n2_d2 = n2Select;
        }
        else
        {
          pCompOut.m_n1_cm = n1Select;
          pCompOut.m_n2_cm = n2Select;
        }
      }


      return nReturn;
    }

    //------------------------------------------------------
    public int EvaluateInside(CalDriveFileMeasurement[] pVecNom, AsiABGTransformationMatrix pParms, CompOut pCompOut)
    {
      int nReturn = 0;
      int n1;

      double[] dDADX = new double[2];
      double[] dDADY = new double[2];
      double[] dDADZ = new double[2];
      double dDenominator, dNumerator;
      double div;
      double costheta, el, sinfi, cosazm, sinazm;


      // Only the two targets of the d2 pair are evaluated, so m_n1_d2 and m_n2_d2 must be set
      // beforehand.
      CalDriveFileMeasurement[] pVec = new CalDriveFileMeasurement[2];

      pVec[0] = new CalDriveFileMeasurement(pVecNom[pCompOut.m_n1_d2]);
      pVec[1] = new CalDriveFileMeasurement(pVecNom[pCompOut.m_n2_d2]);
      if (pParms != null)
      {
        pVec[0].Point = pParms.Multiply(pVecNom[pCompOut.m_n1_d2].PointNom);
        pVec[0].AER = AzElRange.FromPoint(pVec[0].Point);
        pVec[1].Point = pParms.Multiply(pVecNom[pCompOut.m_n2_d2].PointNom);
        pVec[1].AER = AzElRange.FromPoint(pVec[1].Point);
      }

      // For each of the two points this forms the partial derivatives of X, Y and Z with respect
      // to the modeled parameter, using the half-angle term div = pi/4 - El/2.
      for (n1 = 0; n1 < 2; n1++)
      {
        el = pVec[n1].El;
        div = PIo4 - 0.5 * el;
        costheta = Math.Cos(div);
        sinfi = Math.Sin(el); sinazm = Math.Sin(pVec[n1].Az);
        cosazm = Math.Cos(pVec[n1].Az);
        dDADX[n1] = (-2) * costheta * (1 - Math.Sin(div)) * sinazm;
        dDADY[n1] = (-1) * sinfi - 2 * Math.Sin(div);
        dDADZ[n1] = (2 * costheta) * (1 - Math.Sin(div)) * cosazm;
      }
      // Chain-rule derivative of the squared separation: the sum of 2 * (coordinate difference) *
      // (difference of the coordinate derivatives) over X, Y and Z.
      dNumerator = 2 * (pVec[0].X - pVec[1].X) * (dDADX[0] - dDADX[1]) +
                    2 * (pVec[0].Y - pVec[1].Y) * (dDADY[0] - dDADY[1]) +
                    2 * (pVec[0].Z - pVec[1].Z) * (dDADZ[0] - dDADZ[1]);

      // Plain, not squared, separation of the two points. Dividing it by the derivative above
      // yields how far the parameter must move to change the distance by DRTH.
      dDenominator = (pVec[0].Point).Distance(pVec[1].Point);

      // A zero numerator with a nonzero distance gives infinity, which exceeds DRTH and returns 5.
      // If both are zero the result is NaN, the comparison is false, and the method returns 0.
      pCompOut.m_dDd2_model = Math.Abs(dDenominator * DRTH / dNumerator);
      if (pCompOut.m_dDd2_model > DRTH) nReturn = 5;

      return nReturn;
    }

    //------------------------------------------------------
    public int Evaluate_x0y0(CalDriveFileMeasurement[] pVecNom/*RF Frame*/, int nCount, AsiABGTransformationMatrix pParms, CompOut pCompOut)
    {
      //****************************************************************
      /*
      First, ball by rotated another,distances are not short as the constant,
      Second, selection two arc angles such as abmiguity status.
      */
      //****************************************************************
        

      int nFlag = 6;
      // A negative start, so the first qualifying pair (dist is never negative) is always taken.
      double dist, nDist_best = -100;

      double[] dDADX = new double[2];
      double[] dDADY = new double[2];
      double[] dDADZ = new double[2];
      double[] dDBDX = new double[2];
      double[] dDBDY = new double[2];
      double[] dDBDZ = new double[2];

      double dDenominator, dNumeratorA, dNumeratorB;

      int m, n;

      // Sized by nCount rather than by the array length, so only the first nCount entries of
      // pVecNom are considered.
      CalDriveFileMeasurement[] pVec = new CalDriveFileMeasurement[nCount];
      CalDriveFileMeasurement[] pVec2 = new CalDriveFileMeasurement[2];

      double costheta, el, sinfi, sinazm, cosazm;
      double azm_dif;

      for (m = 0; m < nCount; m++)
      {
        pVec[m] = new CalDriveFileMeasurement(pVecNom[m]);

        if (pParms != null)
        {
          pVec[m].Point = pParms.Multiply(pVecNom[m].PointNom);
          pVec[m].AER = AzElRange.FromPoint(pVec[m].Point);
        }
      }

      for (m = 0; m < nCount; m++)
      {
        for (n = m + 1; n < nCount; n++)
        {

          if (pVec[m].TargetType != TargetType.TGT_TRIHEDRAL_110 && pVec[n].TargetType != TargetType.TGT_TRIHEDRAL_110)
          {
            // Score is |range difference * sin(elevation difference)|; the strict greater-than
            // below keeps the earliest pair on ties.
            dist = Math.Abs((pVec[m].Range - pVec[n].Range) * Math.Sin(pVec[m].El - pVec[n].El));

            // Raw azimuth difference with no wrap-around; candidate pairs must lie within DANOUTH
            // of each other in azimuth.
            azm_dif = Math.Abs(pVec[m].Az - pVec[n].Az);
            if (azm_dif < DANOUTH && dist > nDist_best)
            {
              nFlag = 7;
              nDist_best = dist;
              pCompOut.m_n1_x0y0 = m; pCompOut.m_n2_x0y0 = n;
            }
          }
        }
      }

      // The sensitivity model is evaluated only when a pair was found. Otherwise the method
      // returns 6 and leaves the x0y0 indices untouched.
      if (nFlag == 7)
      { //save nominal before tr
        // Rebuilds the chosen two points from the nominal input with the same optional transform
        // as above.
        pVec2[0] = new CalDriveFileMeasurement(pVecNom[pCompOut.m_n1_x0y0]);
        pVec2[1] = new CalDriveFileMeasurement(pVecNom[pCompOut.m_n2_x0y0]);

        if (pParms != null)
        {
          pVec2[0].Point = pParms.Multiply(pVecNom[pCompOut.m_n1_x0y0].PointNom); pVec2[0].AER = AzElRange.FromPoint(pVec2[0].Point);
          pVec2[1].Point = pParms.Multiply(pVecNom[pCompOut.m_n2_x0y0].PointNom); pVec2[1].AER = AzElRange.FromPoint(pVec2[1].Point);
        }

        // Two independent sets of coordinate derivatives (A and B), one for each of the two
        // modeled parameters.
        for (n = 0; n < 2; n++)
        {
          el = pVec2[n].El;
          costheta = Math.Cos(el);
          sinfi = Math.Sin(el); sinazm = Math.Sin(pVec2[n].Az);
          cosazm = Math.Cos(pVec2[n].Az);
          dDADZ[n] = (-1) * sinfi * cosazm * cosazm + sinazm * sinazm;
          dDADX[n] = (sinfi + 1) * sinazm * cosazm;
          dDADY[n] = costheta * cosazm;

          dDBDZ[n] = (sinfi + 1) * sinazm * cosazm;
          dDBDX[n] = (-1) * sinfi * sinazm * sinazm + cosazm * cosazm;
          dDBDY[n] = (-1) * costheta * sinazm;
        }

        // Same chain-rule form as EvaluateInside, giving the derivative of the squared separation
        // with respect to parameter A and, on the next line, parameter B.
        dNumeratorA = 2 * (pVec2[0].X - pVec2[1].X) * (dDADX[0] - dDADX[1]) + 2 * (pVec2[0].Y - pVec2[1].Y) * (dDADY[0] - dDADY[1]) + 2 * (pVec2[0].Z - pVec2[1].Z) * (dDADZ[0] - dDADZ[1]);
        dNumeratorB = 2 * (pVec2[0].X - pVec2[1].X) * (dDBDX[0] - dDBDX[1]) + 2 * (pVec2[0].Y - pVec2[1].Y) * (dDBDY[0] - dDBDY[1]) + 2 * (pVec2[0].Z - pVec2[1].Z) * (dDBDZ[0] - dDBDZ[1]);

        dDenominator = (pVec2[0].Point).Distance(pVec2[1].Point);

        // The two derivatives are combined into a magnitude sqrt(A^2 + B^2) and the result is
        // divided by 4 of it. A zero magnitude gives infinity, which leaves the flag at 7.
        pCompOut.m_dDx0y0_model = dDenominator * DRTH / (4 * Math.Sqrt(dNumeratorA * dNumeratorA + dNumeratorB * dNumeratorB));
        // Final codes: 6 for no pair, 7 when a pair exists but the model value is DRTH or more,
        // and 0 when it is below DRTH.
        if (pCompOut.m_dDx0y0_model < DRTH) nFlag = 0;

      }

      return nFlag;
    }


    //-------------------------------------------------
    public static int TB_Transform(CalDriveFileMeasurement[] pVecs, double[] pdWeight,
                                    int nCountMeas, AsiABGTransformationMatrix pParms, TMapper pMap)
    {
      int m, n, k, l, i, j;
      int nFlag_basis = 0;
      // Stays 5 unless some RMS-improving triple had two valid bases; 4 is returned earlier when
      // fewer than three weights are positive.
      int nReturn = 5;
      int nFlagUpdate, nBasisNom, nBasisMeas;

      double[,] dBasisMatrixNom = new double[3, 3];
      double[,] dBasisMatrixMeas = new double[3, 3];
      double[,] dMtrx = new double[3, 3];
      double aa, xy, dRms;
      // RMS sentinel; a triple must score below 1000 to be accepted at all.
      double dRMS_Best = (double)1000;

      AsiABGTransformationMatrix cTrans_Best = new AsiABGTransformationMatrix();
      CalDriveFileMeasurement[] pVecNom_alt = new CalDriveFileMeasurement[3];
      CalDriveFileMeasurement[] pVecMeas_alt = new CalDriveFileMeasurement[3];
      CalDriveFileMeasurement[] pVecNomTr = new CalDriveFileMeasurement[nCountMeas];
      CalDriveFileMeasurement[] pVecNom = new CalDriveFileMeasurement[nCountMeas];
      CalDriveFileMeasurement[] pVecMeas = new CalDriveFileMeasurement[nCountMeas];

      for (m = 0; m < nCountMeas; m++)
      {
        // The nominal side always starts from PointNom, discarding any Point already on the input,
        // with AER recomputed to match.
        pVecNom[m] = new CalDriveFileMeasurement(pVecs[m]);
        pVecNom[m].Point = new AsiPoint3D(pVecNom[m].PointNom);
        pVecNom[m].AER = AzElRange.FromPoint(pVecNom[m].Point);

        pVecMeas[m] = new CalDriveFileMeasurement(pVecs[m]);
        // The measured side is the same input record after Calibrate(pMap). Both arrays are
        // index-aligned, so point k in one corresponds to point k in the other.
        pVecMeas[m].Calibrate(pMap);

        if (pdWeight[m] > 0) nFlag_basis += 1;//num of point available for rigid body transformation
      }

      // Exits before pParms is touched, because a basis needs three weighted points.
      if (nFlag_basis < 3)
      {
        nReturn = 4;
        return nReturn;
      }

      // Enumerates every triple m < n < l of positively weighted points; for example, 5 such
      // points give 10 triples.
      for (m = 0; m < nCountMeas; m++)
      {
        if (pdWeight[m] > 0)
        {
          pVecNom_alt[0] = new CalDriveFileMeasurement(pVecNom[m]);
          pVecMeas_alt[0] = new CalDriveFileMeasurement(pVecMeas[m]);
          for (n = m + 1; n < nCountMeas; n++)
          {
            if (pdWeight[n] > 0)
            {
              pVecNom_alt[1] = new CalDriveFileMeasurement(pVecNom[n]);
              pVecMeas_alt[1] = new CalDriveFileMeasurement(pVecMeas[n]);
              for (l = n + 1; l < nCountMeas; l++)
              {
                if (pdWeight[l] > 0)
                {
                  pVecNom_alt[2] = new CalDriveFileMeasurement(pVecNom[l]);
                  pVecMeas_alt[2] = new CalDriveFileMeasurement(pVecMeas[l]);

                  // Each call returns 1 if its three points are too close to collinear, and that
                  // flag later blocks nReturn = 0 for this triple.
                  nBasisNom = BasisMatrix(pVecNom_alt, dBasisMatrixNom);
                  nBasisMeas = BasisMatrix(pVecMeas_alt, dBasisMatrixMeas);

                  //Make transformation matrix
                  //get direction coscines(?) from (a,b,g) rotation
                  for (k = 0; k < 3; k++)
                  {
                    // dMtrx = transpose(measured basis) * nominal basis, the rotation that maps
                    // the nominal frame onto the measured frame when both bases are orthonormal.
                    for (i = 0; i < 3; i++)
                    {
                      dMtrx[k, i] = 0;
                      for (j = 0; j < 3; j++)
                      {
                        dMtrx[k, i] += dBasisMatrixMeas[j, k] * dBasisMatrixNom[j, i];
                      }
                    }
                  }

                  // Euler extraction from the rotation: alpha = atan2(M12, M22), beta =
                  // atan2(-M02, sqrt(M00^2 + M01^2)), and gamma = atan2(M01, M00).
                  xy = Math.Sqrt(Math.Abs(dMtrx[0, 0] * dMtrx[0, 0] + dMtrx[0, 1] * dMtrx[0, 1]));
                  aa = (-1) * dMtrx[0, 2];

                  //Preliminary Tranformation matrix(no origin transformation)
                  pParms.SetTransform(0, 0, 0,
                                      Math.Atan2(dMtrx[1, 2], dMtrx[2, 2]),
                                      Math.Atan2(aa, xy),
                                      Math.Atan2(dMtrx[0, 1], dMtrx[0, 0]));

                  // Rotation-only pass with a zero origin. The origin is then set to the mean,
                  // over the three basis points, of measured minus rotated nominal, and all points
                  // are transformed again with that origin.
                  for (i = 0; i < nCountMeas; i++)
                  {
                    pVecNomTr[i] = new CalDriveFileMeasurement(pVecNom[i]);
                    pVecNomTr[i].Point = pParms.Multiply(pVecNom[i].Point);
                    pVecNomTr[i].AER = AzElRange.FromPoint(pVecNomTr[i].Point);
                  }

                  //offset with sangaku origin point calculate
                  pParms.Origin.X = (pVecMeas[m].X + pVecMeas[n].X + pVecMeas[l].X - pVecNomTr[m].X - pVecNomTr[n].X - pVecNomTr[l].X) / 3;
                  pParms.Origin.Y = (pVecMeas[m].Y + pVecMeas[n].Y + pVecMeas[l].Y - pVecNomTr[m].Y - pVecNomTr[n].Y - pVecNomTr[l].Y) / 3;
                  pParms.Origin.Z = (pVecMeas[m].Z + pVecMeas[n].Z + pVecMeas[l].Z - pVecNomTr[m].Z - pVecNomTr[n].Z - pVecNomTr[l].Z) / 3;

                  // Reapplies pParms, now including the origin offset, to every point so that the
                  // RMS is scored over all measurements, not just the triple.
                  for (i = 0; i < nCountMeas; i++)
                  {
                    pVecNomTr[i] = new CalDriveFileMeasurement(pVecNom[i]);
                    pVecNomTr[i].Point = pParms.Multiply(pVecNom[i].Point);
                    pVecNomTr[i].AER = AzElRange.FromPoint(pVecNomTr[i].Point);
                  }

                  dRms = RMS_Transform(pVecMeas, pVecNomTr, pdWeight, nCountMeas);
                  // A lower RMS replaces the stored best even if that triple's bases were flagged.
                  // In that case nReturn is not set to 0 here, but it keeps any 0 set by an
                  // earlier triple.
                  if (dRms < dRMS_Best)
                  {
                    dRMS_Best = dRms;
                    cTrans_Best.SetTransform(pParms);
                    if (nBasisNom + nBasisMeas == 0) //Check - are basis vectors valid?
                      nReturn = 0;
                  }
                }
              }
            }
          }
        }
      }

      // When no triple qualified, pParms is left holding the transform of the last triple tried,
      // not the best one.
      if (nReturn == 0)
        pParms.SetTransform(cTrans_Best);

      nFlagUpdate = 0;
      // The refinement is gated on the total measurement count; TB_UpdateTransform itself
      // separately requires four positive weights.
      if (nCountMeas > 3)
      {
        nFlagUpdate = TB_UpdateTransform(pVecNom, pVecMeas, pdWeight, nCountMeas, pParms);

        for (m = 0; m < nCountMeas; m++)
        {
          pVecNomTr[m] = new CalDriveFileMeasurement(pVecNom[m]);
          pVecNomTr[m].Point = pParms.Multiply(pVecNom[m].Point);
          pVecNomTr[m].AER = AzElRange.FromPoint(pVecNomTr[m].Point);
        }

        dRms = RMS_Transform(pVecMeas, pVecNomTr, pdWeight, nCountMeas);
      }

      // Basis failure wins. A refusal for too few weights (3) also returns nReturn, which is 0 at
      // that point if the basis search succeeded; otherwise the refinement code 0, 1 or 2 is
      // returned.
      if ((nReturn > 0) || (nFlagUpdate == 3))
        return nReturn;

      return nFlagUpdate;
    }

    //--------------------------------------------------
    static int BasisMatrix(CalDriveFileMeasurement[] Vec, double[,] dBasisMatrix)
    {//make basisis matrix about 3pts(vec[0]'s y & z coord` is equal, vec[1] from vec[0] is positive direction of y coord)
      int k, nFlag = 0;
      double xMean, yMean, zMean, ocTmp;
      double[] dDistOc = new double[3];
      CalDriveFileMeasurement[] Vec_alt = new CalDriveFileMeasurement[3];

      // Copies the three records so that centring them on their centroid does not move the
      // caller's points.
      for (k = 0; k < 3; k++) Vec_alt[k] = new CalDriveFileMeasurement(Vec[k]);

      xMean = (Vec_alt[0].X + Vec_alt[1].X + Vec_alt[2].X) / 3;
      yMean = (Vec_alt[0].Y + Vec_alt[1].Y + Vec_alt[2].Y) / 3;
      zMean = (Vec_alt[0].Z + Vec_alt[1].Z + Vec_alt[2].Z) / 3;

      for (k = 0; k < 3; k++)
      {
        Vec_alt[k].X -= xMean; Vec_alt[k].Y -= yMean; Vec_alt[k].Z -= zMean;//consideration for origin
        // Each value is a point's distance from the centroid after centring; only the first two
        // are used below.
        dDistOc[k] = Math.Sqrt(Math.Abs((Vec_alt[k].X * Vec_alt[k].X + Vec_alt[k].Y * Vec_alt[k].Y + Vec_alt[k].Z * Vec_alt[k].Z)));
      }

      // Row 0 is the unit vector from the centroid towards point 0. A zero distance (point at the
      // centroid) yields NaN entries.
      dBasisMatrix[0, 0] = (Vec_alt[0].X) / dDistOc[0];
      dBasisMatrix[0, 1] = (Vec_alt[0].Y) / dDistOc[0];
      dBasisMatrix[0, 2] = (Vec_alt[0].Z) / dDistOc[0];

      // Row 2 is cross(v0, v1) / (|v0| * |v1|); its length is |sin| of the angle between the two
      // centred vectors.
      dBasisMatrix[2, 0] = (Vec_alt[0].Y * Vec_alt[1].Z - Vec_alt[0].Z * Vec_alt[1].Y) / (dDistOc[0] * dDistOc[1]);
      dBasisMatrix[2, 1] = (Vec_alt[0].Z * Vec_alt[1].X - Vec_alt[0].X * Vec_alt[1].Z) / (dDistOc[0] * dDistOc[1]);
      dBasisMatrix[2, 2] = (Vec_alt[0].X * Vec_alt[1].Y - Vec_alt[0].Y * Vec_alt[1].X) / (dDistOc[0] * dDistOc[1]);

      ocTmp = Math.Sqrt(Math.Abs(dBasisMatrix[2, 0] * dBasisMatrix[2, 0] + dBasisMatrix[2, 1] * dBasisMatrix[2, 1] + dBasisMatrix[2, 2] * dBasisMatrix[2, 2]));
      // The asin of that length lies in 0 to 90 degrees, so both near-parallel and near-opposite
      // vectors are flagged. For example, 3 degrees gives a sine of about 0.052 and an asin of 3
      // degrees, which is below 5 and sets the flag.
      if (Math.Abs(Math.Asin(ocTmp)) < (5 * D2R)) //if not, third vector is not always perpendicular
        nFlag = 1;

      // Normalises row 2 to unit length; exactly collinear points make ocTmp zero and fill the row
      // with NaN or infinity.
      for (k = 0; k < 3; k++) dBasisMatrix[2, k] /= ocTmp;

      // Row 1 = row 2 x row 0, which completes a right-handed orthonormal frame with row 0 x row 1
      // = row 2.
      dBasisMatrix[1, 0] = dBasisMatrix[2, 1] * dBasisMatrix[0, 2] - dBasisMatrix[2, 2] * dBasisMatrix[0, 1];
      dBasisMatrix[1, 1] = dBasisMatrix[2, 2] * dBasisMatrix[0, 0] - dBasisMatrix[2, 0] * dBasisMatrix[0, 2];
      dBasisMatrix[1, 2] = dBasisMatrix[2, 0] * dBasisMatrix[0, 1] - dBasisMatrix[2, 1] * dBasisMatrix[0, 0];

      return nFlag;
    }

    //------------------------------------------------------
    //Newton-Laphson Software
    static int TB_UpdateTransform(CalDriveFileMeasurement[] pVecNom, CalDriveFileMeasurement[] pVecMeas,
                                  double[] pdWeight, int nCountMeas, AsiABGTransformationMatrix pParms)
    {
      int k, l;
      int nReturn = 0;
      int nCnt_diffloop = 0;
      // Cap on accepted steps; reaching it returns 2 with the last accepted transform kept.
      int nIterMax = 30;
      int nCountMeas_flag = 0;

      double[,] dNeqnMatrx = new double[6, 6];
      double[] aConst = new double[6];
      double[] x = new double[6];

      double rmsCur;
      // Start above the 1e-6 thresholds so the loop body always runs at least once.
      double dx_aggre = (double)10000, dx_rot_aggre = (double)10000;
      double DX_AGGRE = 0.000001, DX_ROT_AGGRE = 0.000001;
      double rmsPre;
      AsiABGTransformationMatrix pPrecTrans = new AsiABGTransformationMatrix();

      for (k = 0; k < nCountMeas; k++)
      {
        if (pdWeight[k] > 0) nCountMeas_flag += 1;
      }

      // Six unknowns are solved, and fewer than four weighted points are refused, returning 3
      // without changing pParms.
      if (nCountMeas_flag < 4)
      {
        nReturn = 3;
        return nReturn;
      }

      double[] dDiffX = new double[nCountMeas];
      double[] dDiffY = new double[nCountMeas];
      double[] dDiffZ = new double[nCountMeas];
      double[] dDXdalpha = new double[nCountMeas];
      double[] dDYdalpha = new double[nCountMeas];
      double[] dDZdalpha = new double[nCountMeas];
      double[] dDXdbeta = new double[nCountMeas];
      double[] dDYdbeta = new double[nCountMeas];
      double[] dDZdbeta = new double[nCountMeas];
      double[] dDXdgamma = new double[nCountMeas];
      double[] dDYdgamma = new double[nCountMeas];
      double[] dDZdgamma = new double[nCountMeas];

      CalDriveFileMeasurement[] pVecNomTr = new CalDriveFileMeasurement[nCountMeas];
      CalDriveFileMeasurement[] pVecMeasLoc = new CalDriveFileMeasurement[nCountMeas];
      CalDriveFileMeasurement[] pVecNomLoc = new CalDriveFileMeasurement[nCountMeas];

      for (k = 0; k < nCountMeas; k++)
      {
        pVecNomLoc[k] = new CalDriveFileMeasurement(pVecNom[k]);
        pVecMeasLoc[k] = new CalDriveFileMeasurement(pVecMeas[k]);
      }

      // Sums every weight, including non-positive ones, and normalises the equations and the RMS
      // with it.
      double sumWeight = 0;
      for (k = 0; k < nCountMeas; k++)
        sumWeight += pdWeight[k];

      // Iterates until both the rotation step norm and the translation step norm fall to 1e-6 or
      // below.
      while ((dx_aggre > DX_AGGRE) || (dx_rot_aggre > DX_ROT_AGGRE))
      {
        nCnt_diffloop += 1;
        for (k = 0; k < nCountMeas; k++)
        {
          pVecNomTr[k] = new CalDriveFileMeasurement(pVecNomLoc[k]);
          pVecNomTr[k].Point = pParms.Multiply(pVecNomLoc[k].Point); pVecNomTr[k].AER = AzElRange.FromPoint(pVecNomTr[k].Point);
        }

        // Baseline RMS for the transform as it stands, which the candidate step must not worsen.
        rmsPre = RMS_Transform(pVecMeasLoc, pVecNomTr, pdWeight, nCountMeas);

        double cosGamma = Math.Cos(pParms.Matrix.Gamma);
        double sinGamma = Math.Sin(pParms.Matrix.Gamma);

        double cosBeta = Math.Cos(pParms.Matrix.Beta);
        double sinBeta = Math.Sin(pParms.Matrix.Beta);

        double cosAlpha = Math.Cos(pParms.Matrix.Alpha);
        double sinAlpha = Math.Sin(pParms.Matrix.Alpha);

        for (k = 0; k < nCountMeas; k++)
        {
          // The residual is transformed nominal minus measured, which is why the solved step is
          // subtracted later on.
          dDiffX[k] = pVecNomTr[k].X - pVecMeasLoc[k].X;
          dDiffY[k] = pVecNomTr[k].Y - pVecMeasLoc[k].Y;
          dDiffZ[k] = pVecNomTr[k].Z - pVecMeasLoc[k].Z;

          // Analytic derivatives of each transformed coordinate with respect to alpha, beta and
          // gamma at the current angles; X does not depend on alpha, so its alpha derivative is
          // zero.
          dDXdalpha[k] = 0;
          dDXdbeta[k] = (-1) * sinBeta * cosGamma * pVecNomLoc[k].X - sinBeta * sinGamma * pVecNomLoc[k].Y - cosBeta * pVecNomLoc[k].Z;
          dDXdgamma[k] = (-1) * cosBeta * sinGamma * pVecNomLoc[k].X + cosBeta * cosGamma * pVecNomLoc[k].Y;
          //
          dDYdalpha[k] = (sinAlpha * sinGamma + cosAlpha * sinBeta * cosGamma) * pVecNomLoc[k].X + ((-1) * sinAlpha * cosGamma + cosAlpha * sinBeta * sinGamma) * pVecNomLoc[k].Y + cosAlpha * cosBeta * pVecNomLoc[k].Z;
          dDYdbeta[k] = sinAlpha * cosBeta * cosGamma * pVecNomLoc[k].X + sinAlpha * cosBeta * sinGamma * pVecNomLoc[k].Y - sinAlpha * sinBeta * pVecNomLoc[k].Z;
          dDYdgamma[k] = ((-1) * cosAlpha * cosGamma - sinAlpha * sinBeta * sinGamma) * pVecNomLoc[k].X + ((-1) * cosAlpha * sinGamma + sinAlpha * sinBeta * cosGamma) * pVecNomLoc[k].Y;
          //
          dDZdalpha[k] = (cosAlpha * sinGamma - sinAlpha * sinBeta * cosGamma) * pVecNomLoc[k].X + ((-1) * cosAlpha * cosGamma - sinAlpha * sinBeta * sinGamma) * pVecNomLoc[k].Y - sinAlpha * cosBeta * pVecNomLoc[k].Z;
          dDZdbeta[k] = cosAlpha * cosBeta * cosGamma * pVecNomLoc[k].X + cosAlpha * cosBeta * sinGamma * pVecNomLoc[k].Y - cosAlpha * sinBeta * pVecNomLoc[k].Z;
          dDZdgamma[k] = (sinAlpha * cosGamma - cosAlpha * sinBeta * sinGamma) * pVecNomLoc[k].X + (sinAlpha * sinGamma + cosAlpha * sinBeta * cosGamma) * pVecNomLoc[k].Y;
        }

        for (k = 0; k < 6; k++)
        {
          aConst[k] = 0;
          for (l = 0; l < 6; l++) dNeqnMatrx[k, l] = 0;
        }
        // Builds the weighted normal equations: the upper triangle of J^T W J in dNeqnMatrx and
        // J^T W r in aConst. The translation-translation block is not accumulated here.
        for (k = 0; k < nCountMeas; k++)
        {
          aConst[0] += (dDiffX[k] * dDXdalpha[k] + dDiffY[k] * dDYdalpha[k] + dDiffZ[k] * dDZdalpha[k]) * pdWeight[k];
          aConst[1] += (dDiffX[k] * dDXdbeta[k] + dDiffY[k] * dDYdbeta[k] + dDiffZ[k] * dDZdbeta[k]) * pdWeight[k];
          aConst[2] += (dDiffX[k] * dDXdgamma[k] + dDiffY[k] * dDYdgamma[k] + dDiffZ[k] * dDZdgamma[k]) * pdWeight[k];

          aConst[3] += dDiffX[k] * pdWeight[k];
          aConst[4] += dDiffY[k] * pdWeight[k];
          aConst[5] += dDiffZ[k] * pdWeight[k];

          dNeqnMatrx[0, 0] += (dDXdalpha[k] * dDXdalpha[k] + dDYdalpha[k] * dDYdalpha[k] + dDZdalpha[k] * dDZdalpha[k]) * pdWeight[k];
          dNeqnMatrx[0, 1] += (dDXdalpha[k] * dDXdbeta[k] + dDYdalpha[k] * dDYdbeta[k] + dDZdalpha[k] * dDZdbeta[k]) * pdWeight[k];
          dNeqnMatrx[0, 2] += (dDXdalpha[k] * dDXdgamma[k] + dDYdalpha[k] * dDYdgamma[k] + dDZdalpha[k] * dDZdgamma[k]) * pdWeight[k];
          dNeqnMatrx[0, 3] += dDXdalpha[k] * pdWeight[k];
          dNeqnMatrx[0, 4] += dDYdalpha[k] * pdWeight[k];
          dNeqnMatrx[0, 5] += dDZdalpha[k] * pdWeight[k];

          dNeqnMatrx[1, 1] += (dDXdbeta[k] * dDXdbeta[k] + dDYdbeta[k] * dDYdbeta[k] + dDZdbeta[k] * dDZdbeta[k]) * pdWeight[k];
          dNeqnMatrx[1, 2] += (dDXdbeta[k] * dDXdgamma[k] + dDYdbeta[k] * dDYdgamma[k] + dDZdbeta[k] * dDZdgamma[k]) * pdWeight[k];
          dNeqnMatrx[1, 3] += dDXdbeta[k] * pdWeight[k];
          dNeqnMatrx[1, 4] += dDYdbeta[k] * pdWeight[k];
          dNeqnMatrx[1, 5] += dDZdbeta[k] * pdWeight[k];

          dNeqnMatrx[2, 2] += (dDXdgamma[k] * dDXdgamma[k] + dDYdgamma[k] * dDYdgamma[k] + dDZdgamma[k] * dDZdgamma[k]) * pdWeight[k];
          dNeqnMatrx[2, 3] += dDXdgamma[k] * pdWeight[k];
          dNeqnMatrx[2, 4] += dDYdgamma[k] * pdWeight[k];
          dNeqnMatrx[2, 5] += dDZdgamma[k] * pdWeight[k];
        }

        // Divides by the total weight and mirrors each upper-triangle entry into the lower
        // triangle, so the matrix handed to the solver is symmetric.
        for (k = 0; k < 6; k++)
        {
          aConst[k] /= sumWeight;
          for (l = 0; l <= k; l++)
          {
            dNeqnMatrx[l, k] /= sumWeight;
            dNeqnMatrx[k, l] = dNeqnMatrx[l, k];//copy to fill L0matrix element
          }
        }

        // Each translation's derivative with respect to its own coordinate is 1 and the cross
        // terms are 0. After normalising, that block is the identity, so the diagonal is set to 1
        // directly.
        dNeqnMatrx[3, 3] = (double)1; dNeqnMatrx[4, 4] = (double)1; dNeqnMatrx[5, 5] = (double)1;

        // Solves the 6x6 system for the step x: three angle corrections followed by three origin
        // corrections.
        SysLinEq(dNeqnMatrx, aConst, x);

        dx_rot_aggre = Math.Sqrt(Math.Abs(x[0] * x[0] + x[1] * x[1] + x[2] * x[2]));
        dx_aggre = Math.Sqrt(Math.Abs(x[3] * x[3] + x[4] * x[4] + x[5] * x[5]));

        double dCandAlpha = pParms.Matrix.Alpha;
        double dCandBeta = pParms.Matrix.Beta;
        double dCandGamma = pParms.Matrix.Gamma;

        double dCandX = pParms.Origin.X;
        double dCandY = pParms.Origin.Y;
        double dCandZ = pParms.Origin.Z;

        // Gauss-Newton update; the step is subtracted because the residual was defined as model
        // minus measured.
        dCandAlpha -= x[0];
        dCandBeta -= x[1];
        dCandGamma -= x[2];
        dCandX -= x[3];
        dCandY -= x[4];
        dCandZ -= x[5];

        pPrecTrans.SetTransform(dCandX, dCandY, dCandZ, dCandAlpha, dCandBeta, dCandGamma);

        for (k = 0; k < nCountMeas; k++)
        {
          pVecNomTr[k] = new CalDriveFileMeasurement(pVecNomLoc[k]);
          pVecNomTr[k].Point = pPrecTrans.Multiply(pVecNomLoc[k].Point); pVecNomTr[k].AER = AzElRange.FromPoint(pVecNomTr[k].Point);
        }
        rmsCur = RMS_Transform(pVecMeasLoc, pVecNomTr, pdWeight, nCountMeas);

        // If the step raises the RMS by more than 1e-6, the loop stops with code 1 and pParms
        // keeps the pre-step transform.
        if (rmsCur > rmsPre + 0.000001)
        {
          nReturn = 1;
          break; //getting near absolutely
        }

        // The candidate is committed only after it passed the RMS check; the convergence test then
        // uses this step's norms.
        pParms.SetTransform(pPrecTrans);
        if (nCnt_diffloop == nIterMax) { nReturn = 2; return nReturn; }//consideration local minimum
      }
      return nReturn;
    }

    //------------------------------------------------------
    private static double RMS_Transform(CalDriveFileMeasurement[] pVecMeas, CalDriveFileMeasurement[] pVecNomTr, double[] pDWeight, int nCount)
    {
      // Returns the weighted root-mean-square point distance, sqrt(sum of w * |meas - nomTr|^2 /
      // sum of w), over the first nCount entries.
      double rmsLocVal = 0;
      double dw = 0;
      double xx, yy, zz;

      for (int k = 0; k < nCount; k++)
      {
        dw += pDWeight[k];

        xx = pVecMeas[k].X - pVecNomTr[k].X;
        yy = pVecMeas[k].Y - pVecNomTr[k].Y;
        zz = pVecMeas[k].Z - pVecNomTr[k].Z;

        rmsLocVal += (xx * xx + yy * yy + zz * zz) * pDWeight[k];
      }
      // A zero weight total makes the division produce NaN or infinity, which the caller's
      // less-than comparisons then never accept.
      return Math.Sqrt(Math.Abs(rmsLocVal / dw));
    }
    //================

  }///CalCalc

}///nsCore
