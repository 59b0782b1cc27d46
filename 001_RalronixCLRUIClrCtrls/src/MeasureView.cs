/*
 * Runs a calibration view's target measurements on a background thread against a tracker
 * controller, one drive-file measurement at a time from the current index. For each item the
 * worker issues a move and then a measurement, blocking on an auto-reset event after each;
 * controller event handlers match the reply by transaction ID, record results or errors in the
 * drive file and shared flags, then set the event. Manual positioning skips the first move, and in
 * skip-trihedral mode the inner view waits on a user-interaction event instead. MeasureInnerView
 * supplies the measurement handlers and end step, and turns the tracker toward the next view.
 */
using System;
using System.Threading;
using Ralronix.CLR.Core;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Comm;
using System.Windows.Forms;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public abstract class MeasureView
    {
        /// <summary>
        /// State is copied into each status event: the worker sets MeasuringTarget on start, Moving
        /// after issuing a move, MeasuringTargetComplete after a good reading, and the inner view
        /// sets Finished at the end.
        /// </summary>
        public enum State
        {
            Stopped,
            Moving,
            MeasuringTarget,
            MeasuringTargetComplete,
            Finished
        }

        protected CalDriveFile _df;
        protected string _strViewName = "";
        protected int _nCurMeasurement;
        protected CalMeasurementData _measData;
        protected ClrController _controller;
        /// <summary>
        /// Each Set releases the worker's one pending wait and resets, so handlers must set it once
        /// per request, or directly when a step needs no reply.
        /// </summary>
        protected AutoResetEvent _eventProceed = new AutoResetEvent(false);
        protected Thread _thread;
        protected State _state = State.Stopped;
        /// <summary>
        /// Transaction ID of the outstanding controller request; handlers ignore events with
        /// another TransID. Negative values from the controller are error codes and are cast to
        /// ClrError.
        /// </summary>
        protected int _nIDWaiting = -1;
        /// <summary>
        /// Set by the UI after it handles a UserInteractionRequired status, with
        /// UserInteractionResult holding the user's choice; the worker waits on it without a
        /// timeout.
        /// </summary>
        public AutoResetEvent EventUserInteractionFinished = new AutoResetEvent(false);
        public DialogResult UserInteractionResult = DialogResult.OK;

        protected bool _bManuallyPositioned = false;
        /// <summary>
        /// Starts true, but the worker clears it on start; Stop and a declined user prompt set it
        /// again.
        /// </summary>
        protected bool _bUserCancel = true;
        protected bool _bTimedOut = false;
        /// <summary>
        /// Cleared by handlers on failure; the worker checks it after each wait and stops.
        /// </summary>
        protected bool _bContinue = true;
        protected ClrError _err = ClrError.NoError;
        protected string _strLastError = "";
        public event EventHandler<MeasureViewStatusEventArgs> OnStatus;

        public MeasureView(ClrController controller, CalDriveFile df, string strViewName, CalMeasurementData measData)
        {
            _df = df;
            _controller = controller;
            _strViewName = strViewName;
            _measData = measData;
        }

        /// <summary>
        /// Index into the drive file's measurements where the worker starts or continues; the
        /// setter throws unless the state is Stopped.
        /// </summary>
        public int CurMeasurement
        {
            get { return _nCurMeasurement; }
            set {
                if (_state != State.Stopped)
                    throw new Exception("Cannot change current measurement unless measurement is stopped");
                _nCurMeasurement = value;
            }
        }

        public CalType CalType
        {
            get { return _measData.ParentData.Settings.CalibrationType; }
        }

        /// <summary>
        /// Subscribes the handlers and starts a background worker; returns false and changes
        /// nothing if a worker already exists. The flag makes the first move step return at once,
        /// treating the tracker as already aimed.
        /// </summary>
        public bool Run(bool bManuallyPositioned)
        {
            if (_thread == null)
            {
                _controller.OnPosition += OnPosition;
                _controller.OnMeasuredTrihedral += OnMeasuredTrihedral;
                _controller.OnMeasuredToolingBall += OnMeasuredToolingBall;
                _bManuallyPositioned = bManuallyPositioned;
                _thread = new Thread(new ThreadStart(MeasureViewWorker));
                _thread.IsBackground = true;
                _thread.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only raises the cancel flag; the worker sees it after its current wait ends by event or
        /// timeout, and Running stays true until then.
        /// </summary>
        public bool Stop()
        {
            if (_thread != null)
            {
                _bUserCancel = true;
                return true;
            }
            return false;
        }

        public bool Running
        {
            get
            {
                return (_thread != null);
            }
        }

        /// <summary>
        /// Each pass moves, waits up to GeneralTimeout, measures, waits up to three times that,
        /// then advances the index. A timeout, cancel or cleared _bContinue breaks out with the
        /// index left on the failed item. EndMeasureView runs before the handlers are unsubscribed,
        /// so a move it issues still gets its OnPosition reply.
        /// </summary>
        private void MeasureViewWorker()
        {
            _state = State.MeasuringTarget;
            _bContinue = true;
            _bTimedOut = false;
            _bUserCancel = false;
            FireStatus(String.Format(GetLocalStr("MeasInnerViewStarting"), _strViewName), MeasureViewStatusEventArgs.PriorityCode.Success, false);
            while (_nCurMeasurement < _df.Measurements.Count)
            {
                _bContinue = MoveToMeasurement();
                if (_bContinue)
                    _bTimedOut = !_eventProceed.WaitOne(_controller.Session.Prefs.GeneralTimeout, true);
                if (_bTimedOut || _bUserCancel || !_bContinue)
                    break;
                _bContinue = DoCurMeasurement();
                if (_bContinue)
                    _bTimedOut = !_eventProceed.WaitOne(_controller.Session.Prefs.GeneralTimeout * 3, true);
                if (_bTimedOut || _bUserCancel || !_bContinue)
                    break;
                _nCurMeasurement++;
            }
            EndMeasureView();
            _controller.OnPosition -= OnPosition;
            _controller.OnMeasuredTrihedral -= OnMeasuredTrihedral;
            _controller.OnMeasuredToolingBall -= OnMeasuredToolingBall;
            // Clearing the thread lets Run start a new worker later.
            _thread = null;
        }

        /// <summary>
        /// Issues the measurement for the current item; returns false only when the controller
        /// refuses the request, and the reply then arrives in a handler.
        /// </summary>
        private bool DoCurMeasurement()
        {
            CalDriveFileMeasurement measurement = _df.Measurements[_nCurMeasurement];
            // Items already closed with zero confidence, as the inner view does for steep targets,
            // are not measured: the event is set so the worker's wait returns at once.
            if (measurement.MeasurementComplete && measurement.Confidence == 0)
            {
                _eventProceed.Set();
                return true;
            }
            FireStatus(String.Format(GetLocalStr("MeasuringTarget"), measurement.TargetName, measurement.FrontSite ?
                GetLocalStr("FrontSight") : GetLocalStr("BackSight")), false);
            switch (_df.Measurements[_nCurMeasurement].TargetType)
            {
                case TargetType.TrihedralCCR:
                    _nIDWaiting = _controller.MeasureTrihedral();
                    break;
                case TargetType.TBall:
                    _nIDWaiting = _controller.MeasureToolingBall(measurement.SearchRadius);
                    break;
                default:
                    _nIDWaiting = (int)ClrError.NotImplemented;
                    break;
            }
            // A negative ID is an error code; the NotImplemented value for other target types
            // takes the same path.
            if (_nIDWaiting < 0)
            {
                _err = (ClrError)_nIDWaiting;
                return false;
            }
            return true;
        }

        protected abstract void OnMeasuredToolingBall(object sender, ClrEventArgsTxn<TxnClrMeasure> e);

        protected abstract void EndMeasureView();

        protected virtual void OnMeasuredTrihedral(object sender, ClrEventArgsTxn<TxnClrMeasureTrihedral> e)
        {
            //do nothing by default
        }

        /// <summary>
        /// Releases the worker after a move. An index equal to the measurement count happens only
        /// during the inner view's move to the next view, hence AlignedForNextView. On failure the
        /// error is stored and _bContinue cleared before Set, so the worker sees both after its
        /// wait.
        /// </summary>
        protected virtual void OnPosition(object sender, ClrEventArgsTxn<TxnClrPosition> e)
        {
            if (_nIDWaiting == e.TransID)
            {
                if (e.Success)
                {
                    if (_nCurMeasurement < _df.Measurements.Count)
                    {
                        CalDriveFileMeasurement measurement = _df.Measurements[_nCurMeasurement];
                        FireStatus(String.Format(GetLocalStr("MovedToTarget"), measurement.TargetName, GetLocalStr(measurement.FrontSite ? "FrontSight" : "BackSight")), false);
                    }
                    else
                    {
                        FireStatus(GetLocalStr("AlignedForNextView"), false);
                    }

                }
                else
                {
                    _err = e.Error.ErrorCode;
                    _bContinue = false;
                }
                _eventProceed.Set();
            }
        }

        protected virtual bool MoveToMeasurement()
        {
            CalDriveFileMeasurement measurement = _df.Measurements[_nCurMeasurement];
            // Manual positioning applies to the first item only; the flag is cleared so later
            // items move normally.
            if (_bManuallyPositioned)
            {
                _bManuallyPositioned = false;
                _eventProceed.Set();
                return true;
            }
            AzElRange aer;
            // Trihedral targets reuse their stored az/el/range; other targets take the nominal
            // point through the drive file's transform into tracker coordinates.
            if (measurement.TargetType == TargetType.TrihedralCCR)
            {
                aer = measurement.AER;
            }
            else
            {
                AsiPoint3D p = new AsiPoint3D(measurement.Xnom, measurement.Ynom, measurement.Znom);
                p = _df.Transform.Multiply(p);
                aer = new AzElRange(p);
                // Back sight turns azimuth by half a turn toward the other side of zero and
                // mirrors elevation as -π - El. Example: Az 0.3, El 0.1 becomes Az about -2.84, El
                // about -3.24.
                if (!measurement.FrontSite)
                {
                    if (aer.Az < 0.0)
                        aer.Az += Math.PI;
                    else
                        aer.Az -= Math.PI;
                    aer.El = -Math.PI - aer.El;
                }
                // The range is shortened by the search radius, so the move stops that far short of
                // the nominal point.
                aer.Range -= measurement.SearchRadius;
        }

            _nIDWaiting = _controller.SetPosition(aer.Range, aer.Az, aer.El);
            if (_nIDWaiting < 0)
            {
                _err = (ClrError)_nIDWaiting;
                return false;
            }
            _state = State.Moving;
            FireStatus(String.Format(GetLocalStr("MovingToTarget"), measurement.TargetName, measurement.FrontSite), false);
            return true;
        }

        protected void FireStatus(string str, bool bNewData)
        {
            FireStatus(str, MeasureViewStatusEventArgs.PriorityCode.Normal, bNewData);
        }

        /// <summary>
        /// Subscribers run on the caller's thread, which is the worker or whichever thread raised
        /// the controller event, with a snapshot of state, index, flags and error.
        /// </summary>
        protected void FireStatus(string str, MeasureViewStatusEventArgs.PriorityCode priority, bool bNewData)
        {
            if (OnStatus != null)
            {
                MeasureViewStatusEventArgs eventArgs = new MeasureViewStatusEventArgs(
                    str, _state, _nCurMeasurement, _bUserCancel, _bTimedOut, _err, priority, bNewData);
                OnStatus(this, eventArgs);
            }
        }

        protected string GetLocalStr(string strID)
        {
            return ClrUI.GetLocalStr(strID);
        }

        /// <summary>
        /// A failed transform update ends the view, except in skip-trihedral mode before the fourth
        /// measurement. Code 3 (fewer than three points so far, as at the first ball after the
        /// trihedral) leaves the transform as it is. The caller still sets _eventProceed, and the
        /// worker then stops on _bContinue.
        /// </summary>
        protected void ApplyTransform()
        {
            int nRetVal = _measData.ParentData.Calculations.UpdateTransform(_df, _nCurMeasurement);
            if (nRetVal != 0 && nRetVal != 3)
            {
                if ((!_measData.ParentData.Settings.DataCollectionSkipTrihedral ||
                    _nCurMeasurement >= 3))
                {
                    _err = ClrError.TrackerHardware;
                    _bContinue = false;
                }
            }
        }

        protected delegate bool BoolFunc();
    }

    /// <summary>
    /// Inner-view variant: a trihedral reading sets the drive file's transform, front-sight tooling
    /// balls refine it, and a clean run ends by turning the tracker toward the next inner view.
    /// </summary>
    public class MeasureInnerView : MeasureView
    {
        public MeasureInnerView(ClrController controller, CalDriveFile df, string strViewName, CalMeasurementData measData)
            : base(controller, df, strViewName, measData)
        {
        }

        /// <summary>
        /// Position of this view among the inner views, matched by name; -1 if no name matches.
        /// </summary>
        public int ViewNum
        {
            get
            {
                int i = 0;
                foreach (CalMeasView view in _measData.InnerViews)
                {
                    if (view.Name == _strViewName)
                        return i;
                    i++;
                }
                return -1;
            }
        }

        /// <summary>
        /// Accepts a trihedral reading only at quality 50 or above. The measured position and the
        /// reported angles become the drive file's transform, and the reading is stored on the
        /// current item. On the first view of a Quick or DataCollection calibration,
        /// QuickCalEvaluateAxAy runs; a non-zero result stops the view once this event is released.
        /// </summary>
        protected override void OnMeasuredTrihedral(object sender, ClrEventArgsTxn<TxnClrMeasureTrihedral> e)
        {
            if (_nIDWaiting == e.TransID)
            {
                if (e.Success)
                {
                    if (e.Txn.Quality >= 50)
                    {
                        AzElRange aer = new AzElRange(e.Txn.Az, e.Txn.El, e.Txn.Range);
                        AsiPoint3D p = aer.ToAsiPoint3D();
                        _df.Transform.SetTransform(p.X, p.Y, p.Z, e.Txn.Alpha, e.Txn.Beta, e.Txn.Gamma);
                        _df.Measurements[_nCurMeasurement].Az = e.Txn.Az;
                        _df.Measurements[_nCurMeasurement].El = e.Txn.El;
                        _df.Measurements[_nCurMeasurement].Range = e.Txn.Range;
                        _df.Measurements[_nCurMeasurement].Point = _df.Measurements[_nCurMeasurement].AER.ToAsiPoint3D();
                        _df.Measurements[_nCurMeasurement].Confidence = e.Txn.Quality;
                        _df.Measurements[_nCurMeasurement].MeasurementComplete = true;
                        if (ViewNum == 0)
                        {
                            if ((CalType == CalType.Quick) || (CalType == CalType.DataCollection))
                            {
                                int nRetVal = _measData.ParentData.Calculations.QuickCalEvaluateAxAy(_df, true);
                                if (nRetVal != 0)
                                {
                                    _err = ClrError.TrackerHardware;
                                    FireStatus(String.Format(GetLocalStr("EvalAxAyFailed"), nRetVal), 
                                        MeasureViewStatusEventArgs.PriorityCode.Error, false);
                                    _bContinue = false;
                                }
                            }
                        }
                        _state = State.MeasuringTargetComplete;
                        FireStatus(String.Format(GetLocalStr("MeasuredTrihedral"), _df.Measurements[_nCurMeasurement].TargetName), true);
                    }
                    else
                    {
                        _err = ClrError.SmallConfidence;
                        _bContinue = false;
                    }
                }
                else
                {
                    _err = e.Error.ErrorCode;
                    _bContinue = false;
                }
                _eventProceed.Set();
            }
        }

        /// <summary>
        /// Stores a tooling-ball reading at quality 50 or above, with the head temperature
        /// converted to Fahrenheit, or 24 converted when no environment reading exists.
        /// </summary>
        protected override void OnMeasuredToolingBall(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            if (_nIDWaiting == e.TransID)
            {
                if (e.Success)
                {
                    if (e.Txn.Quality >= 50)
                    {
                        _df.Measurements[_nCurMeasurement].AER = new AzElRange(e.Txn.Az1, e.Txn.El1, e.Txn.Range1);
                        _df.Measurements[_nCurMeasurement].Confidence = e.Txn.Quality;
                        _df.Measurements[_nCurMeasurement].Point = _df.Measurements[_nCurMeasurement].AER.ToAsiPoint3D();
                        _df.Measurements[_nCurMeasurement].Temperature = DisplayFormat.CelsiusToFahrenheit(_controller.Session.MostRecentEnvironment != null ? _controller.Session.MostRecentEnvironment.TemperatureHead : 24);
                        _df.Measurements[_nCurMeasurement].MeasurementComplete = true;
                        _state = State.MeasuringTargetComplete;
                        FireStatus(String.Format(GetLocalStr("MeasuredToolingBall"), _df.Measurements[_nCurMeasurement].TargetName, GetLocalStr(_df.Measurements[_nCurMeasurement].FrontSite ? "FrontSight" : "BackSight")), true);
                        // In skip-trihedral mode the first three balls are aimed by hand, and at
                        // index 2 TB_Transform computes the transform from the measurements with
                        // weights of one each and a count of 3. Otherwise front-sight balls update
                        // the transform through ApplyTransform from index 3 in skip mode and at
                        // any index without it; back-sight readings never do.
                        if ((_nCurMeasurement == 2) && _measData.ParentData.Settings.DataCollectionSkipTrihedral)
                        {
                            int retVal = CalCalc.TB_Transform(_df.Measurements.ToArray(),
                                new double[] { 1, 1, 1 }, 3, _df.Transform, _measData.ParentData.Calculations.Mapper);
                            if (retVal != 0)
                            {
                                _err = ClrError.TrackerHardware;
                                FireStatus(String.Format(GetLocalStr("TransformCalculationFailed"), retVal), MeasureViewStatusEventArgs.PriorityCode.Error, false);
                                _bContinue = false;
                            }
                            else
                            {
                                FireStatus(GetLocalStr("TransformCalculationSucceeded"), false);
                            }
                        }
                        else if ((_nCurMeasurement >= 2 || !_measData.ParentData.Settings.DataCollectionSkipTrihedral) && _df.Measurements[_nCurMeasurement].FrontSite)
                        {
                            ApplyTransform();
                        }
                    }
                    else
                    {
                        // A low quality becomes the error code quality minus 100; for example
                        // quality 40 gives -60.
                        _err = (ClrError)(int)(e.Txn.Quality - 100);
                        _bContinue = false;
                    }
                }
                else
                {
                    _err = e.Error.ErrorCode;
                    _bContinue = false;
                }
                _eventProceed.Set();
            }
        }

        /// <summary>
        /// Aims toward the next view only after a clean run. The success check is repeated
        /// afterwards so that a timeout or error from PrepNextView is reported as failure.
        /// </summary>
        protected override void EndMeasureView()
        {
            if (!_bUserCancel && !_bTimedOut && _err == ClrError.NoError)
            {
                PrepNextView();
            }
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

        /// <summary>
        /// Does nothing for the last view. Otherwise it copies the first trihedral item's
        /// az/el/range, turns azimuth back by one view's share of a full turn and waits for the
        /// move, which the base OnPosition releases. With no trihedral item no move is made.
        /// </summary>
        protected void PrepNextView()
        {
            int nViews = _measData.InnerViews.Count;
            if (ViewNum == nViews - 1)
                return;

            AzElRange aer = null;
            foreach (CalDriveFileMeasurement meas in _df.Measurements)
            {
                if (meas.TargetType == TargetType.TrihedralCCR)
                {
                    aer = (AzElRange)meas.AER.Clone();
                    break;
                }
            }
            if (aer != null)
            {
                // Example with 4 views: Az 0.5 becomes 0.5 - π/2, about -1.07; Az -2.8 becomes
                // -4.37 and is wrapped by adding 2π to 1.91, keeping Az in (-π, π].
                aer.Az -= 2 * Math.PI / _measData.InnerViews.Count;
                if (aer.Az > Math.PI)
                    aer.Az -= 2 * Math.PI;
                if (aer.Az <= -Math.PI)
                    aer.Az += 2 * Math.PI;
                _nIDWaiting = _controller.SetPosition(aer.Range, aer.Az, aer.El);
                if (_nIDWaiting < 0)
                {
                    _err = (ClrError)_nIDWaiting;
                    _bContinue = false;
                }
                else
                {
                    _state = State.Moving;
                    FireStatus(String.Format(GetLocalStr("MovingToNextView"), ViewNum + 1), false);
                    _bContinue = true;
                    // A failed move sets _err in OnPosition, and a missing reply sets TimeOut;
                    // either is reported below.
                    _bTimedOut = !_eventProceed.WaitOne(_controller.Session.Prefs.GeneralTimeout, true);
                    if (_bTimedOut)
                    {
                        _err = ClrError.TimeOut;
                    }
                }
            }
            if (_err != ClrError.NoError)
            {
                FireStatus(String.Format(GetLocalStr("ErrorMovingToNextView"), ClrController.ErrorLookup(_err)), MeasureViewStatusEventArgs.PriorityCode.Error, false);
            }
        }

        /// <summary>
        /// Adds two cases to the base move: in skip-trihedral mode the first three items wait for
        /// the user to aim the tracker, and balls whose transformed nominal point lies more than 45
        /// degrees above or below level are not measured.
        /// </summary>
        protected override bool MoveToMeasurement()
        {
            CalDriveFileMeasurement measurement = _df.Measurements[_nCurMeasurement];
            if (_bManuallyPositioned)
            {
                _bManuallyPositioned = false;
                _eventProceed.Set();
                return true;
            }
            // Blocks with no timeout until the UI sets EventUserInteractionFinished; any result
            // other than OK cancels the view.
            if ((_nCurMeasurement < 3) && _measData.ParentData.Settings.DataCollectionSkipTrihedral)
            {
                FireStatus(String.Format(GetLocalStr("ManuallyPositionOnTb"), measurement.TargetName), 
                    MeasureViewStatusEventArgs.PriorityCode.UserInteractionRequired, false);
                EventUserInteractionFinished.WaitOne();
                if (UserInteractionResult != DialogResult.OK)
                {
                    _bContinue = false;
                    _bUserCancel = true;
                    return false;
                }
                _eventProceed.Set();
                return true;
            }

            AzElRange aer;
            if (measurement.TargetType == TargetType.TrihedralCCR)
            {
                aer = measurement.AER;
            }
            else
            {
                AsiPoint3D p = new AsiPoint3D(measurement.Xnom, measurement.Ynom, measurement.Znom);
                p = _df.Transform.Multiply(p);
                aer = new AzElRange(p);
                // The transformed nominal point is stored as the result with zero confidence and
                // marked complete, so DoCurMeasurement skips it without a move.
                if (Math.Abs(aer.El) > Math.PI / 4)
                {
                    measurement.X = p.X;
                    measurement.Y = p.Y;
                    measurement.Z = p.Z;
                    measurement.Confidence = 0;
                    measurement.MeasurementComplete = true;
                    _eventProceed.Set();
                    return true;
                }
                if (!measurement.FrontSite)
                {
                    if (aer.Az < 0.0)
                        aer.Az += Math.PI;
                    else
                        aer.Az -= Math.PI;
                    aer.El = -Math.PI - aer.El;
                }
                aer.Range -= measurement.SearchRadius;
            }

            _nIDWaiting = _controller.SetPosition(aer.Range, aer.Az, aer.El);
            if (_nIDWaiting < 0)
            {
                _err = (ClrError)_nIDWaiting;
                return false;
            }
            _state = State.Moving;
            FireStatus(String.Format(GetLocalStr("MovingToTarget"), measurement.TargetName, measurement.FrontSite), false);
            return true;
        }
    }

}
