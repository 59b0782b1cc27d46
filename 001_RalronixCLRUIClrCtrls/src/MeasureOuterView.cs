using System;
using System.Collections.Generic;

using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Worker for the outer view. The lock-down targets come first and are measured like an inner
    /// view's targets (the trihedral sets the view's transform, the balls refine it). Once they
    /// are measured, TB_Transform places the part from them, and the verification slots take the
    /// target pairs kept in CompOut: the d2 pair (slots a, b of each group) and the cm pair (the
    /// other two slots), chosen here from the first inner view when CompOut has none yet.
    /// </summary>
    public class MeasureOuterView : MeasureInnerView
    {
        CalMeasViewOuter _cmv;

        public MeasureOuterView(ClrController controller, CalMeasViewOuter cmv, string strViewName, CalMeasurementData measData)
            : base(controller, cmv.Targets, strViewName, measData)
        {
            _cmv = cmv;
        }

        protected override bool MoveToMeasurement()
        {
            if (_nCurMeasurement == _cmv.LockDownCount && !LockDown())
            {
                return false;
            }
            return base.MoveToMeasurement();
        }

        /// <summary>
        /// The rigid transform of the lock-down targets (those measured count with weight 1), then
        /// the verification slots from CompOut's pairs. False (with _err set) when either fails.
        /// </summary>
        bool LockDown()
        {
            int nLockDown = _cmv.LockDownCount;
            double[] adWeight = new double[nLockDown];
            for (int i = 0; i < nLockDown; i++)
            {
                CalDriveFileMeasurement m = _df.Measurements[i];
                adWeight[i] = (m.MeasurementComplete && m.Confidence > 0) ? 1.0 : 0.0;
            }
            int nRet = CalCalc.TB_Transform(_df.Measurements.ToArray(), adWeight, nLockDown, _df.Transform, _measData.ParentData.Calculations.Mapper);
            if (nRet != 0)
            {
                _err = ClrError.ERR_CALC_FAILED;
                FireStatus(String.Format(GetLocalStr("TransformCalculationFailed"), nRet), MeasureViewStatusEventArgs.PriorityCode.Error, false);
                return false;
            }
            FireStatus(GetLocalStr("TransformCalculationSucceeded"), false);

            CompOut co = _measData.ParentData.Calculations.CompOut;
            if (co.m_n1_d2 == 0 && co.m_n2_d2 == 0 && !SelectPairs(co))
            {
                _err = ClrError.ERR_CALC_FAILED;
                FireStatus(GetLocalStr("OuterPairsNotFound"), MeasureViewStatusEventArgs.PriorityCode.Error, false);
                return false;
            }
            _cmv.InitializeTargetsFromPairs(new int[] { co.m_n1_d2, co.m_n2_d2 }, new int[] { co.m_n1_cm, co.m_n2_cm });
            return true;
        }

        /// <summary>
        /// Chooses the pairs among the front balls of the first inner view the way the calculation
        /// recognises them (SelectPair_d2cm): two balls 150 to 210 degrees apart in azimuth. The d2
        /// pair is the first whose sensitivity EvaluateInside accepts, the cm pair the next one
        /// sharing no ball with it. False when the first inner view is not measured or no two
        /// pairs qualify.
        /// </summary>
        bool SelectPairs(CompOut co)
        {
            if (_measData.InnerViews.Count == 0 || !_measData.InnerViews[0].MeasurementComplete)
                return false;
            CalDriveFileMeasurement[] data = _measData.InnerViews[0].Targets.Measurements.ToArray();
            int nCount = Math.Min(data.Length / 2 + 1, _cmv.InnerViewTargets.Length);
            List<int[]> listPairs = new List<int[]>();
            for (int i = 1; i < nCount; i++)
            {
                for (int j = i + 1; j < nCount; j++)
                {
                    double dAzDif = Math.Abs(data[i].Az - data[j].Az);
                    if (dAzDif > 150 * Math.PI / 180 && dAzDif < 210 * Math.PI / 180)
                        listPairs.Add(new int[] { i, j });
                }
            }
            CalCalc calc = new CalCalc();
            foreach (int[] d2 in listPairs)
            {
                co.m_n1_d2 = d2[0];
                co.m_n2_d2 = d2[1];
                if (calc.EvaluateInside(data, null, co) != 0)
                    continue;
                foreach (int[] cm in listPairs)
                {
                    if (cm[0] != d2[0] && cm[0] != d2[1] && cm[1] != d2[0] && cm[1] != d2[1])
                    {
                        co.m_n1_cm = cm[0];
                        co.m_n2_cm = cm[1];
                        return true;
                    }
                }
            }
            co.m_n1_d2 = co.m_n2_d2 = 0;
            return false;
        }

        protected override void EndMeasureView()
        {
            _state = State.Finished;
            if (!_bUserCancel && !_bTimedOut && _err == ClrError.NoError)
            {
                FireStatus(String.Format(GetLocalStr("MeasInnerViewFinishedSuccess"), _strViewName), MeasureViewStatusEventArgs.PriorityCode.Success, true);
            }
            else
            {
                FireStatus(String.Format(GetLocalStr("MeasInnerViewFinishedFailed"), _strViewName), MeasureViewStatusEventArgs.PriorityCode.Error, false);
            }
        }
    }
}
