using System;

using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Worker for the outer view. The lock-down targets come first and are measured like an inner
    /// view's targets (the trihedral sets the view's transform, the balls refine it). Before the
    /// first verification target, the verification slots are filled from the target pair chosen
    /// on the first inner view (CompOut's x0/y0 pair, evaluated here if not chosen yet); each
    /// group of four then measures that pair twice.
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
            if (_nCurMeasurement == _cmv.LockDownCount &&
                _df.Measurements[_nCurMeasurement].TargetType == TargetType.TargetPointRadii)
            {
                int[] pair = SelectPair();
                if (pair == null)
                {
                    _err = ClrError.ERR_CALC_FAILED;
                    return false;
                }
                _cmv.InitializeTargetsFromPairs(pair, pair);
            }
            return base.MoveToMeasurement();
        }

        /// <summary>
        /// The x0/y0 pair as indices into the drive file, or null when the first inner view is
        /// not measured or no pair qualifies.
        /// </summary>
        int[] SelectPair()
        {
            CompOut co = _measData.ParentData.Calculations.CompOut;
            if (co.m_n1_x0y0 == 0 && co.m_n2_x0y0 == 0)
            {
                if (_measData.InnerViews.Count == 0 || !_measData.InnerViews[0].MeasurementComplete)
                    return null;
                CalDriveFileMeasurement[] data = _measData.InnerViews[0].Targets.Measurements.ToArray();
                new CalCalc().Evaluate_x0y0(data, ((data.Length - 1) / 2) + 1, null, co);
                if (co.m_n1_x0y0 == 0 && co.m_n2_x0y0 == 0)
                    return null;
            }
            int nCount = _cmv.InnerViewTargets.Length;
            if (co.m_n1_x0y0 >= nCount || co.m_n2_x0y0 >= nCount)
                return null;
            return new int[] { co.m_n1_x0y0, co.m_n2_x0y0 };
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
