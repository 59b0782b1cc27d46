/*
 * Runs a calibration measurement sequence over a list of targets by overriding steps of the base
 * MeasureView. MoveToMeasurement has the user position the first three targets by hand, then
 * drives the instrument to each later target. OnMeasuredToolingBall records each matching result
 * and, after the third target, fits _df.Transform from the three measurements. Later targets are
 * located by mapping their nominal points through that transform. The overrides share state with
 * the base class (_nCurMeasurement, _err, _bContinue, _state) and set _eventProceed to let the
 * sequence advance. EndMeasureView reports the final outcome.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public class MeasureFBBView : MeasureView
    {
        #region Members ##################################################################

        CalMeasViewFBB _cmv;

        #endregion Members

        #region Constructors #############################################################

        public MeasureFBBView(
            ClrController controller,
            CalMeasViewFBB cmv,
            string strViewName,
            CalMeasurementData measData)
            :
            base(controller, cmv.Targets, strViewName, measData) 
        {
            _cmv = cmv;
        }      

        #endregion Constructors

        #region Methods ##################################################################

        /// <summary>
        /// Returns false to stop the sequence. It returns true either after the user confirms a
        /// manual position or once a drive command has been issued.
        /// </summary>
        protected override bool MoveToMeasurement()
        {
            // figure out which target we need to move to
            CalDriveFileMeasurement df = _df.Measurements[_nCurMeasurement];

            // A position already set by hand skips both the prompt and the drive. The flag is
            // cleared so it applies to one target only.
            if (_bManuallyPositioned)
            {
                _bManuallyPositioned = false;
                _eventProceed.Set();
                return true;
            }
            // Indices 0, 1 and 2 block until the user finishes positioning. Cancelling stops the
            // run and marks it as a user cancel for EndMeasureView.
            if (_nCurMeasurement < 3)   // done manually
            {
                FireStatus(string.Format(GetLocalStr("ManuallyPositionOnTb"), df.TargetName), MeasureViewStatusEventArgs.PriorityCode.UserInteractionRequired, false);
                EventUserInteractionFinished.WaitOne();
                if (UserInteractionResult != DialogResult.OK)
                {
                    _bContinue = false;
                    _bUserCancel = true;
                    _eventProceed.Set();
                    return false;
                }
                _eventProceed.Set();
                return true;
            }
            // now, we know we're past the manually positioned targets
            AzElRange AER;
            // compute it in our local frame
            AsiPoint3D pt = new AsiPoint3D(df.Xnom, df.Ynom, df.Znom);
            // These coordinates are only meaningful after the transform has been computed from the
            // first three targets.
            pt = _df.Transform.Multiply(pt);
            AER = new AzElRange(pt);
            // now correct it to our frame for driving
            if (!df.FrontSite)
            {
                // Back-sight targets are reached with the other face: azimuth moves by π toward
                // zero and elevation is mirrored. For example, Az 0.5 becomes 0.5−π, Az −0.5
                // becomes π−0.5, and El 0.2 becomes −π−0.2.
                if (AER.Az < 0)
                    AER.Az += Math.PI;
                else
                    AER.Az -= Math.PI;
                AER.El = -Math.PI - AER.El;
            }
            // The range is cut by SearchRadius, so the drive aims that far short of the nominal
            // point.
            AER.Range -= df.SearchRadius;
            _nIDWaiting = _controller.SetPosition(AER.Range, AER.Az, AER.El);
            // A negative return is an error code. Any other value is the transaction ID that
            // OnMeasuredToolingBall matches.
            if (_nIDWaiting < 0)
            {
                _err = (ClrError)_nIDWaiting;
                return false;
            }
            _state = State.Moving;
            FireStatus(string.Format(GetLocalStr("MovingToTarget"), df.TargetName, df.FrontSite), false);
            return true;
        }

        protected override void OnMeasuredToolingBall(object sender, ClrEventArgsTxn<Comm.TxnClrMeasure> e)
        {
            // Results from other transactions are ignored and do not set _eventProceed.
            if (_nIDWaiting == e.TransID) // it's for me
            {
                // ignore the result if its quality is too low
                if (e.Success)
                {
                    if (e.Txn.Quality >= 50.0)
                    {
                        CalDriveFileMeasurement df = _df.Measurements[_nCurMeasurement];
                        df.AER = new AzElRange(e.Txn.Az1, e.Txn.El1, e.Txn.Range1);
                        df.Confidence = e.Txn.Quality;
                        df.Point = df.AER.ToAsiPoint3D();
                        // Uses 24.0 °C when no environment reading exists and stores the value in
                        // Fahrenheit.
                        df.Temperature = DisplayFormat.CelsiusToFahrenheit(_controller.Session.MostRecentEnvironment != null ? _controller.Session.MostRecentEnvironment.TemperatureHead : 24.0);
                        df.MeasurementComplete = true;
                        _state = State.MeasuringTargetComplete;
                        FireStatus(string.Format(GetLocalStr("MeasuredToolingBall"), df.TargetName, GetLocalStr(df.FrontSite ? "FrontSight" : "BackSight")), true);
                        // if this is the third one, we're ready to compute a transform
                        if (_nCurMeasurement == 2)
                        {
                            // Passes three equal weights and a count of 3, so only the first three
                            // measurements shape the transform. A nonzero return stops the run.
                            int nRet = CalCalc.TB_Transform(_df.Measurements.ToArray(), new double[] { 1.0, 1.0, 1.0 }, 3, _df.Transform, _measData.ParentData.Calculations.Mapper);
                            if (nRet != 0)
                            {
                                _err = ClrError.ERR_CALC_FAILED;
                                FireStatus(string.Format(GetLocalStr("TransformCalculationFailed"), nRet), MeasureViewStatusEventArgs.PriorityCode.Error, false);
                                _bContinue = false;
                            }
                            else
                            {
                                FireStatus(GetLocalStr("TransformCalculationSucceeded"), false);
                            }
                        }
                    }
                    else // bad measurement, stop
                    {
                        // A low quality is turned into an error code by subtracting 100; for
                        // example, quality 30 gives code −70.
                        _err = (ClrError)(int)(e.Txn.Quality + -100.0);
                        _bContinue = false;
                    }
                }
                else
                {
                    _err = e.Error.ErrorCode;
                    _bContinue = false;
                }
                // Set for every matching result, success or failure, so the sequence never waits
                // forever on this transaction.
                _eventProceed.Set();
            }
        }

        protected override void EndMeasureView()
        {
            _state = State.Finished;
            // Reports success only when the run was not cancelled, did not time out and recorded
            // no error.
            if (!_bUserCancel && !_bTimedOut && _err == ClrError.SUCCESS)
            {
                FireStatus(GetLocalStr("MeasFBBViewFinishedSuccess"), MeasureViewStatusEventArgs.PriorityCode.Success, true);
            }
            else
            {
                FireStatus(GetLocalStr("MeasFBBViewFinishedFailed"), MeasureViewStatusEventArgs.PriorityCode.Error, false);
            }
        }
        #endregion Methods
    }
};
