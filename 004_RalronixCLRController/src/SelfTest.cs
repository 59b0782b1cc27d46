/*
 * Runs the instrument self-test as a state machine on a background thread. Each step either sends
 * a request to the controller or acts locally, and the worker then waits on an auto-reset event.
 * The controller's event handlers match the reply's transaction ID, record results, advance the
 * shared state and signal the event. The sequence reads the self-test constants, saves the current
 * position, turns on all compensations, measures the reference arm, then measures the mirror
 * repeatedly. If every check passes, it writes an updated mirror offset, and in all cases it
 * restores the compensations and position. Progress and results are reported through OnStatus.
 */
using System;
using System.Text;
using System.Threading;
using System.Resources;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
    public class SelfTest
    {
        /// <summary>
        /// The order matters: values 1 to 9 index the step array in SelfTestWorker, ++_state moves
        /// to the next step, and the cleanup test compares states with "&lt;".
        /// </summary>
        public enum State
        {
            Stopped = 0,
            GettingSelfTestConstants,
            GettingPosition,
            GettingCompensations,
            SettingCompensation,
            MeasuringRefArm,
            MeasuringMirror,
            ResettingConstants,
            ResettingCompensations,
            ResettingPosition,
            Finished
        };

        /// <summary>
        /// Mirror samples needed before the test leaves the mirror stage and before the pass/fail
        /// result can be computed.
        /// </summary>
        public const int NUM_MIRROR_MEASUREMENTS = 10;

        public event EventHandler<SelfTestStatusEventArgs> OnStatus;
        /// <summary>
        /// Signalled when a step completes. Controller handlers signal it on replies, and local
        /// steps signal it themselves so the worker's wait returns at once.
        /// </summary>
        AutoResetEvent _eventProceed = new AutoResetEvent(false);

        ClrController _controller = null;
        Thread _thread = null;
        /// <summary>
        /// Transaction ID of the outstanding request. Handlers ignore replies with any other ID. A
        /// negative value returned by the controller is an error code, not an ID.
        /// </summary>
        int _nIDWaiting = -1;

        State _state = State.Stopped;

        CfgCompensation _cfgComp = null;
        Compensation _compensations = Compensation.Active;
        SelfTestConstants _constants = null;
        bool _bRestoreCompensations = false;
        bool _bRestorePosition = false;
        double _rRefArmLength = double.NaN;
        double _rRefArmQuality = double.NaN;
        /// <summary>
        /// Starts true and is cleared when the worker starts. Stop sets it, and the loop only
        /// checks it after the current wait returns.
        /// </summary>
        bool _bUserCancel = true;
        bool _bContinue = true;
        bool _bTimedOut = false;
        ClrError _err = ClrError.NONE;
        AzElRange _aer = null;
        AsiMedianStat _statMirrorRange = new AsiMedianStat();
        AsiMedianStat _statMirrorQuality = new AsiMedianStat();

        ResourceManager _resources = new ResourceManager("Ralronix.CLR.Controller.Properties.Resources", typeof(SelfTest).Assembly);

        public SelfTest(ClrController controller)
        {
            _controller = controller;

            _controller.OnConfiguration += new EventHandler<ClrEventArgsTxn<TxnClrConfiguration>>(OnCompensationConfig);
            _controller.OnPosition += new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(OnPosition);
            _controller.OnMeasuredReferenceArm += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(OnMeasuredReferenceArm);
            _controller.OnMeasuredMirror += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(OnMeasuredMirror);
        }

        /// <summary>
        /// Starts a worker only if none is running and returns false otherwise. The thread is a
        /// background thread, so it does not keep the process alive.
        /// </summary>
        public bool Run()
        {
            if (_thread == null)
            {
                _thread = new Thread(SelfTestWorker);
                _thread.IsBackground = true;
                _thread.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only requests cancellation. The worker exits after its current wait returns or times
        /// out, and it still restores compensations and position.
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
            get { return _thread != null; }
        }

        delegate bool BoolFunc();

        void SelfTestWorker()
        {
            // Entries line up with State values. Slot 0 is null because Stopped is never run, and
            // Finished lies past the end because the loop exits before indexing it.
            BoolFunc[] funcs = { null, GetSelfTestConstants, GetPosition, GetCompensations, SetCompensations, MeasureReferenceArm, MeasureMirror, SetConstants, ResetCompensations, SetPosition };

            _state = State.GettingSelfTestConstants;
            _bContinue = true;
            _bTimedOut = false;
            _bUserCancel = false;

            // _aer stays null until the position has been read, which tells the cleanup whether
            // there is a position to restore.
            _aer = null;
            _rRefArmLength = double.NaN;
            _rRefArmQuality = double.NaN;

            _statMirrorRange = new AsiMedianStat();
            _statMirrorQuality = new AsiMedianStat();

            _bRestoreCompensations = false;

            do
            {
                // A step returns false when its request could not be sent. A handler that gets a
                // failed reply clears _bContinue before signalling, which ends the loop after the
                // wait.
                _bContinue = funcs[(int)_state].Invoke();
                if (_bContinue)
                    _bTimedOut = !_eventProceed.WaitOne(_controller.Session.Prefs.GeneralTimeout, true);
            } while (_bContinue && !_bTimedOut && !_bUserCancel && _state != State.Finished);

            // An early exit still puts back the user's compensations and the original position.
            if (_state < State.ResettingCompensations)
            {
                // ResetCompensations advances to ResettingPosition and signals the event. The
                // Reset below clears that signal so the later wait really waits for the position
                // reply. That wait is skipped when SetPosition sent nothing because no position
                // was recorded.
                _state = State.ResettingCompensations;
                ResetCompensations();
                _eventProceed.Reset();
                if (SetPosition() && _aer != null)
                    _eventProceed.WaitOne(_controller.Session.Prefs.GeneralTimeout, true);
            }

            // Sets Finished and reports the outcome. _thread is cleared only afterwards, so
            // Running stays true until the final status has been fired.
            EndSelfTest();

            _thread = null;
        }

        bool GetSelfTestConstants()
        {
            FireStatus(GetLocalStr("GettingSelfTestConstants"));
            _nIDWaiting = _controller.GetConfig(ConfigType.Compensation, true);
            if (_nIDWaiting < 0)
            {
                // Negative IDs from the controller are reinterpreted as ClrError values.
                _err = (ClrError)_nIDWaiting;
                return false;
            }

            return true;
        }

        void OnCompensationConfig(object sender, ClrEventArgsTxn<TxnClrConfiguration> e)
        {
            // This handler serves both the initial constants read and the later constants write.
            // The current state decides which one the reply completes.
            if (_nIDWaiting == e.TransID && e.Txn.Type == ConfigType.Compensation)
            {
                if (e.Success)
                {
                    if (_state == State.GettingSelfTestConstants && e.Txn.ConfigData is CfgCompensation)
                    {
                        _cfgComp = e.Txn.ConfigData as CfgCompensation;
                        _constants = _cfgComp.SelfTestConstants;
                        ++_state;
                        FireStatus(GetLocalStr("ReceivedSelfTestConstants"));
                    }
                    else if (_state == State.ResettingConstants)
                    {
                        ++_state;
                        FireStatus(GetLocalStr("SetUpdatedConstants"));
                    }
                }
                else
                {
                    _err = e.Error.ErrorCode;
                    _bContinue = false;
                }

                // The event is signalled on failure too, so the worker wakes at once and sees
                // _bContinue cleared instead of waiting for the timeout.
                _eventProceed.Set();
            }
        }

        bool GetPosition()
        {
            FireStatus(GetLocalStr("GettingCurrentPosition"));
            _nIDWaiting = _controller.GetPosition();
            if (_nIDWaiting < 0)
            {
                _err = (ClrError)_nIDWaiting;
                return false;
            }
            return true;
        }

        void OnPosition(object sender, ClrEventArgsTxn<TxnClrPosition> e)
        {
            if (_nIDWaiting == e.TransID)
            {
                if (e.Success)
                {
                    if (_state == State.GettingPosition)
                    {
                        // Kept so the original position can be restored at the end, whether the
                        // test passes, fails or is cancelled.
                        _aer = new AzElRange(e.Txn.Az, e.Txn.El, e.Txn.Range);
                        ++_state;
                        FireStatus(GetLocalStr("ReceivedCurrentPosition"));
                    }
                    else if (_state == State.ResettingPosition)
                    {
                        FireStatus(GetLocalStr("RestoredCLRPosition"));
                        ++_state;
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
        /// A local step with no device round trip. It saves the user's compensations so they can be
        /// put back later.
        /// </summary>
        bool GetCompensations()
        {
            _compensations = _controller.Session.Prefs.Compensations;
            ++_state;
            _eventProceed.Set();
            return true;
        }

        bool SetCompensations()
        {
            FireStatus(GetLocalStr("SettingSelfTestCompensations"));
            _controller.Session.Prefs.Compensations = Compensation.All;
            // Set only after the override, so a test stopped before this point leaves the
            // preferences untouched.
            _bRestoreCompensations = true;
            FireStatus(GetLocalStr("SetSelfTestCompensations"));
            ++_state;
            _eventProceed.Set();
            return true;
        }

        bool MeasureReferenceArm()
        {
            FireStatus(GetLocalStr("MeasuringReferenceArm"));
            _nIDWaiting = _controller.MeasureReferenceArm();
            if (_nIDWaiting < 0)
            {
                _err = (ClrError)_nIDWaiting;
                return false;
            }
            return true;
        }

        void OnMeasuredReferenceArm(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            if (_nIDWaiting == e.TransID)
            {
                if (e.Success)
                {
                    _rRefArmLength = e.Txn.Range1;
                    _rRefArmQuality = e.Txn.Quality;
                    FireStatus(GetLocalStr("ReceivedReferenceArmLength"));
                    // Do not continue if outside window
                    if (_rRefArmQuality < _constants.RefArmQualityThreshold)
                        _state = State.ResettingCompensations;
                    else
                        ++_state;
                }
                else
                {
                    _err = e.Error.ErrorCode;
                    _bContinue = false;
                }

                _eventProceed.Set();
            }
        }

        bool MeasureMirror()
        {
            // The arguments are the number of the upcoming measurement and the total, for example
            // 3 and 10 before the third sample.
            FireStatus(String.Format(GetLocalStr("MeasuringMirror"), _statMirrorRange.Count + 1, NUM_MIRROR_MEASUREMENTS));
            _nIDWaiting = _controller.MeasureMirror();
            if (_nIDWaiting < 0)
            {
                _err = (ClrError)_nIDWaiting;
                return false;
            }
            return true;
        }

        void OnMeasuredMirror(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            if (_nIDWaiting == e.TransID)
            {
                if (e.Success)
                {
                    _statMirrorRange.AddValue(e.Txn.Range1);
                    _statMirrorQuality.AddValue(e.Txn.Quality);

                    FireStatus(String.Format(GetLocalStr("ReceivedMirrorMeasurement"), _statMirrorRange.Count, NUM_MIRROR_MEASUREMENTS));
                    // The state stays at MeasuringMirror until ten samples exist, so the worker
                    // loop calls MeasureMirror again on each pass.
                    if (_statMirrorRange.Count >= NUM_MIRROR_MEASUREMENTS)
                        ++_state;
                }
                else
                {
                    _err = e.Error.ErrorCode;
                    _bContinue = false;
                }

                _eventProceed.Set();
            }
        }

        bool SetConstants()
        {
            // Only a definite pass writes the constants. A null or failed result skips the write
            // and moves straight to ResettingCompensations.
            if (PassedOverall == true)
            {
                FireStatus(GetLocalStr("SettingsConstants"));
                // The mean measured mirror range is added to the stored offset. For example, an
                // offset of 0.5 with a mean of 0.02 becomes 0.52.
                _constants.MirrorOffset += _statMirrorRange.Mean;
                _cfgComp.SelfTestConstants = _constants;
                // The reply comes back through OnCompensationConfig in the ResettingConstants
                // state, which moves the test on to ResettingCompensations.
                _nIDWaiting = _controller.SetConfig(_cfgComp, false);
                if (_nIDWaiting < 0)
                {
                    _err = (ClrError)_nIDWaiting;
                    return false;
                }
            }
            else
            {
                ++_state;
                _eventProceed.Set();
            }

            return true;
        }

        /// <summary>
        /// Always advances the state, whether or not there is anything to restore. It is called
        /// both from the step loop and directly by the early-exit cleanup.
        /// </summary>
        bool ResetCompensations()
        {
            FireStatus(GetLocalStr("RestoringCompensations"));
            if (_bRestoreCompensations)
                _controller.Session.Prefs.Compensations = _compensations;
            FireStatus(GetLocalStr("RestoredCompensations"));
            ++_state;
            _eventProceed.Set();
            return true;
        }

        bool SetPosition()
        {
            if (_aer != null)
            {
                FireStatus(GetLocalStr("RestoringPosition"));
                _nIDWaiting = _controller.SetPosition(_aer.Range, _aer.Az, _aer.El);
                if (_nIDWaiting < 0)
                {
                    // Keeps the first error, so a failure that caused an early exit is not
                    // overwritten by a failure while restoring the position.
                    if (_err == ClrError.NONE)
                        _err = (ClrError)_nIDWaiting;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null until the reference-arm quality, the constants and ten mirror quality samples all
        /// exist. After that, all four threshold checks must hold. For example, a quality of 40
        /// against a threshold of 30 passes the first check.
        /// </summary>
        bool? PassedOverall
        {
            get 
            {
                if (double.IsNaN(_rRefArmQuality) || (null == _constants) || _statMirrorQuality.Count < NUM_MIRROR_MEASUREMENTS)
                    return null;

                return _rRefArmQuality >= _constants.RefArmQualityThreshold &&
                    _statMirrorRange.Mean < _constants.OffsetDeltaThreshold &&
                    _statMirrorRange.StandardDeviation < _constants.OffsetStdDevThreshold &&
                    _statMirrorQuality.Mean >= _constants.MeanQualityThreshold;
            }
        }

        void EndSelfTest()
        {
            _state = State.Finished;

            if (PassedOverall == false)
                FireStatus(GetLocalStr("FinishedFailed"));
            else if (PassedOverall == true)
                FireStatus(GetLocalStr("FinishedSuccess"));
            else
                FireStatus(GetLocalStr("FinishedAborted"));
        }

        /// <summary>
        /// Pass flags are set only when their inputs exist, so a listener can tell a check that has
        /// not run from one that failed.
        /// </summary>
        void FireStatus(string str)
        {
            if (OnStatus != null)
            {
                SelfTestStatusEventArgs args = new SelfTestStatusEventArgs(str, _state, _bUserCancel, _bTimedOut, _err);
                args.Constants = _constants;
                args.RefArmLength = _rRefArmLength;
                args.RefArmQuality = _rRefArmQuality;
                args.MirrorRangeStat = _statMirrorRange;
                args.MirrorQualityStat = _statMirrorQuality;
                if (!double.IsNaN(_rRefArmQuality) && null != _constants)
                    args.PassedRefArmQuality = _rRefArmQuality >= _constants.RefArmQualityThreshold;
                // The constants are non-null here, because the mirror stage can only be reached
                // after they have been read.
                if (_statMirrorRange.Count >= NUM_MIRROR_MEASUREMENTS)
                {
                    args.PassedMirrorOffsetDelta = _statMirrorRange.Mean < _constants.OffsetDeltaThreshold;
                    args.PassedMirrorOffsetStdDev = _statMirrorRange.StandardDeviation < _constants.OffsetStdDevThreshold;
                    args.PassedMirrorMeanQuality = _statMirrorQuality.Mean >= _constants.MeanQualityThreshold;
                }
                OnStatus(this, args);
            }
        }

        /// <summary>
        /// Falls back to a fixed placeholder, so status messages never carry a null string.
        /// </summary>
        string GetLocalStr(string strID)
        {
            string result = _resources.GetString(strID);

            if (result != null)
                return result;

            return @"<Missing String Table Entry>";
        }
    }
}
