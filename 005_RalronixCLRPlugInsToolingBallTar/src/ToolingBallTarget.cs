using System;
using System.Threading;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn
{
    /// <summary>
    /// Simple Tooling Ball Target: performs many tool ball measurements.
    /// </summary>
    public class ToolingBallTarget : ITarget
    {
        /// <summary>
        /// A single descriptor is shared by every instance of this target and is created the first
        /// time TargetDescriptor is read.
        /// </summary>
        private static ToolingBallTargetDescriptor s_desc;  // descriptor object
        /// <summary>
        /// Starts at the same constant the Radius setting uses as its default, so a new instance
        /// and a Reset instance hold the same radius.
        /// </summary>
        private double _rRadius = ToolingBallTargetDescriptor.DEFAULT_TB_RADIUS;

        /// <summary>
        /// Input must be set before BeginExecute. While it is null, BeginExecute throws
        /// InvalidInput.
        /// </summary>
        private InputGeometryPointGroup _inputPoints;       // source geometry
        /// <summary>
        /// Fired when target has status information to pass
        /// to the caller.
        /// </summary>
        public event EventHandler<TargetStatusEventArgs> OnTargetStatus;

        /// <summary>
        /// Fired when target has progress to report.  Typically this
        /// is output geometry.
        /// </summary>
        public event EventHandler<TargetOutputGeometry> OnTargetProgress;

        /// <summary>
        /// Fired when target completes execution, meaning it has no
        /// more [partial/progressive] results to pass back.  The sender
        /// can count on seeing this event regardless of whether or
        /// not there was an error during execution.
        /// </summary>
        public event EventHandler<TargetOutputGeometry> OnTargetFinished;

        /// <summary>
        /// Returns the Descriptor instance for this ITarget.
        /// </summary>
        public ITargetDescriptor TargetDescriptor
        {
            get
            {
                // Created on first use, not when the type loads, so the localized setting text is
                // looked up only when a descriptor is needed.
                if (s_desc == null)
                {
                    s_desc = new ToolingBallTargetDescriptor();
                }

                return s_desc;
            }
        }

        // controller reference
        private ClrController _controller;

        /// <summary>
        /// <returns>true if this target instance is executing.</returns>
        /// </summary>
        public bool IsExecuting
        {
            get { return _bExecuting; }
        }

        // are we executing?
        private bool _bKeepExecuting = true;

        // our event we use to determine if tool ball has stopped
        private AutoResetEvent _eventStopped = new AutoResetEvent(false);

        // are we executing?
        private bool _bExecuting = false;

        // our execution thread
        private Thread _threadWorker;

        // command to wait for continuation on
        private AutoResetEvent _eventContinue = new AutoResetEvent(false);

        /// <summary>
        /// Starts this target executing asynchronously to the caller.
        /// </summary>
        /// <param name="controller">An initialized ClrController object, this
        /// function will call through this object to command and retrieve data from
        /// the MicroTracker.
        /// You can get a controller using the ControllerAccess static class.</param>
        /// <exception cref="System.Exception">
        /// This target throws an Exception with localized string exception text placed in it
        /// for any exception catch.
        /// </exception>
        public void BeginExecute(ClrController controller)
        {
            // One run per instance. A second BeginExecute while the worker is running is rejected,
            // not queued.
            if (_bExecuting)
            {
                throw new Exception(Localizer.GetLocalStr("AlreadyExecuting"));
            }

            if (_inputPoints == null)
            {
                throw new Exception(Localizer.GetLocalStr("InvalidInput"));
            }

            // The worker thread and CancelExecution both use this controller, so it must be set
            // before the thread starts.
            _controller = controller;

            // Both flags are set before the thread starts. IsExecuting is then already true when
            // BeginExecute returns, and the setters refuse changes from that point on.
            _bExecuting = true;
            _bKeepExecuting = true;
            // Measurement runs on its own thread, so BeginExecute returns at once. Results arrive
            // only through the three events.
            _threadWorker = new Thread(this.MeasureTbs);
            _threadWorker.Start();
        }

        /// <summary>
        /// Stops execution of the IVector target.
        /// </summary>
        public void CancelExecution()
        {
            // Cancel does nothing when idle, so calling it twice or after completion is harmless.
            if (!_bExecuting)
            {
                return;
            }

            try
            {
                // The flag is cleared before Stop is sent, so the worker quits at its next check
                // instead of issuing another move or measure.
                _bKeepExecuting = false;
                // The handler is subscribed before Stop is sent, so the stop notification cannot
                // arrive before anyone is listening.
                _controller.OnStop += OnClrStop;
                // Passes the transaction id of whichever move or measure command is currently
                // outstanding.
                _controller.Stop(_nCurCmd);

                // wait for execution to cease before quitting
                _eventStopped.WaitOne(TimeSpan.FromSeconds(10), true);

                // send notification
                EndMeasTbs((int)ClrError.FunctionExecutionCanceled2, Localizer.GetLocalStr("UserCancelled"));
            }
            finally
            {
                // The handler is removed in finally, so a failed Stop or wait does not leave this
                // instance subscribed to the controller.
                _controller.OnStop -= OnClrStop;
                _bExecuting = false;
            }
        }

        // control received
        private void OnClrStop(object sender, ClrEventArgs e)
        {
            // alert cancel method
            _eventStopped.Set();
        }

        /// <summary>
        /// Resets all properties and Input to the default value,
        /// or null in the case of Input.
        /// </summary>
        /// <returns>A localized string for the name of this target.</returns>
        /// <exception cref="System.Exception">
        /// This target throws an Exception with localized string exception text placed in it
        /// for any exception catch.
        /// </exception>
        public void Reset()
        {
            // Settings are reset through SetSettingValue, which has its own executing check. This
            // check fails earlier, before any setting has changed.
            if (_bExecuting)
            {
                throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
            }

            // loop through and reset all the properties to their default value
            foreach (SettingDescriptor settingDesc in this.TargetDescriptor.Settings)
            {
                // Each default comes from the descriptor, so a setting added there must also be
                // accepted by SetSettingValue, or Reset throws UnknownProperty.
                SetSettingValue(settingDesc.Name, settingDesc.DefaultValue);
            }
        }

        /// <summary>
        /// Gets or sets the InputGeometry for this target.  This value should
        /// be consistent with the TargetDescriptor.InputGeometryType Type in the type
        /// of geometry it accepts.
        /// </summary>
        /// <value>The geometry this target will use when planning to direct
        /// its measuring motion.</value>
        /// <exception cref="System.Exception">
        /// This target throws an Exception with localized string exception text placed in it
        /// for any exception catch.
        /// </exception>
        public TargetInputGeometry InputGeometry
        {
            get
            {
                return _inputPoints;
            }
            set
            {
                if (_bExecuting)
                {
                    throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
                }

                // Assigning null clears the input. Any other value must be an
                // InputGeometryPointGroup or a subclass of it.
                if (value != null)
                {
                    // make sure type is correct
                    if (!typeof(InputGeometryPointGroup).IsAssignableFrom(value.GetType()))
                    {
                        throw new Exception(Localizer.GetLocalStr("InvalidInputGeometryType"));
                    }
                    _inputPoints = value as InputGeometryPointGroup;
                }
                else
                {
                    _inputPoints = null;
                }
            }
        }

        /// <summary>
        /// Sets a target property value indexed by the Name property
        /// defined in the TargetDescriptor property.
        ///
        /// When specified value objects, make sure to use Double when
        /// setting values with Unit types of Length, Angle, Temperature or Pressure.
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="value"></param>
        /// <exception cref="System.Exception">
        /// This target throws an Exception with localized string exception text placed in it
        /// for any exception catch.  Such exceptions may be thrown if the
        /// property can not be found.
        /// </exception>
        public void SetSettingValue(string strName, object value)
        {
            if (_bExecuting)
            {
                throw new Exception(Localizer.GetLocalStr("CannotChangePropertiesWhileExecuting"));
            }

            switch (strName)
            {
                case "Radius":
                    {
                        // make sure type is correct
                        if (!(value is double))
                        {
                            throw new Exception(Localizer.GetLocalStr("RadiusPropMustBeDouble"));
                        }

                        double rVal = (double)value;
                        // Zero is allowed; only negative radii are refused.
                        if (rVal < 0)
                        {
                            throw new Exception(Localizer.GetLocalStr("RadiusPropMustBeDouble"));
                        }


                        _rRadius = rVal;
                        break;
                    }

                default:
                    {
                        // Radius is the only name this target accepts, matching the single entry
                        // in its descriptor.
                        throw new Exception(Localizer.GetLocalStr("UnknownProperty"));
                    }
            }
        }

        /// <summary>
        /// Gets a target property value indexed by the Name property
        /// defined in the TargetDescriptor property.
        /// </summary>
        /// <param name="strName"></param>
        /// <returns>The value of the setting.  Settings that have a specified
        /// Unit type in their SettingDescriptor will be reported in the current
        /// output units.  You can specify this output type via Target.OutputUnits.</returns>
        /// <exception cref="System.Exception">
        /// This target throws an Exception with localized string exception text placed in it
        /// for any exception catch.  Such exceptions may be thrown if the
        /// property can not be found.
        /// </exception>
        public object GetSettingValue(string strName)
        {
            switch (strName)
            {
                case "Radius":
                    {
                        return _rRadius;
                    }

                default:
                    {
                        throw new Exception(Localizer.GetLocalStr("UnknownProperty"));
                    }
            }
        }

        // event handlers
        private void SendStatus(string str)
        {
            // With no subscriber, status text is dropped.
            if (OnTargetStatus != null)
            {
                OnTargetStatus(this, new TargetStatusEventArgs(str));
            }
        }

        // send our measurement to the client
        private void SendMeasurement(AzElRangeQuality ap)
        {
            if (OnTargetProgress != null)
            {
                // Each accepted tooling ball goes out in its own PointOutputGeometry holding one
                // point.
                PointOutputGeometry pod = new PointOutputGeometry();
                pod.Points.Add(ap);

                OnTargetProgress(this, pod);

            }
        }

        // our command result
        private int _nCurCmd = -1;

        // our measurement thread
        private void MeasureTbs()
        {
            try
            {
                // register events
                _controller.OnPosition += OnPosition;
                // Handlers are registered on the worker thread before any command is sent, so no
                // completion event is missed.
                _controller.OnMeasuredToolingBall += OnMeasuredToolingBall;

                // iterate through our input points
                int n = 1;
                // For each point the sequence is: move, wait, measure, wait. The flag is checked
                // between every step so a cancel stops the sequence quickly.
                foreach (AzElRange ap in _inputPoints.Points)
                {
                    // see if still executing
                    if (!_bKeepExecuting)
                    {
                        return;
                    }

                    // move to point
                    SendStatus(String.Format(Localizer.GetLocalStr("MovingToTb"), n, _inputPoints.Points.Count));
                    // The returned id is what OnPosition matches against. A negative return means
                    // the command was not accepted.
                    _nCurCmd = _controller.SetPosition(ap.Range, ap.Az, ap.El);

                    // if command failed, fail
                    if (_nCurCmd < 0)
                    {
                        EndMeasTbs(_nCurCmd, null);
                    }

                    // see if still executing
                    if (!_bKeepExecuting)
                    {
                        return;
                    }

                    // wait for command to finish
                    if (!_eventContinue.WaitOne(TimeSpan.FromSeconds(10), true))
                    {
                        // After a cancel the end has been reported already.
                        if (_bKeepExecuting)
                            EndMeasTbs((int)ClrError.Timeout, null);
                        return;
                    }

                    // see if it succeeded
                    if (_nCurCmd < 0)
                    {
                        EndMeasTbs(_nCurCmd, null);
                    }

                    // see if still executing
                    if (!_bKeepExecuting)
                    {
                        return;
                    }

                    // yes, send status
                    SendStatus(String.Format(Localizer.GetLocalStr("MovedToTb"), n, _inputPoints.Points.Count));
                    SendStatus(String.Format(Localizer.GetLocalStr("MeasuringTb"), n, _inputPoints.Points.Count));

                    // measure point
                    _nCurCmd = _controller.MeasureToolingBall(_rRadius);

                    // if command failed, fail
                    if (_nCurCmd < 0)
                    {
                        EndMeasTbs(_nCurCmd, null);
                    }

                    // see if still executing
                    if (!_bKeepExecuting)
                    {
                        return;
                    }

                    // wait for command to finish
                    if (!_eventContinue.WaitOne(TimeSpan.FromSeconds(10), true))
                    {
                        // After a cancel the end has been reported already.
                        if (_bKeepExecuting)
                            EndMeasTbs((int)ClrError.Timeout, null);
                        return;
                    }

                    if (_nCurCmd < 0)
                    {
                        EndMeasTbs(_nCurCmd, null);
                    }

                    // see if still executing
                    if (!_bKeepExecuting)
                    {
                        return;
                    }

                    // send status
                    SendStatus(String.Format(Localizer.GetLocalStr("MeasuredTb"), n, _inputPoints.Points.Count));

                    n++;
                }

                // send status
                SendStatus(String.Format(Localizer.GetLocalStr("CompletedMeasurement"), _inputPoints.Points.Count));

                // success
                EndMeasTbs((int)ClrError.NoError, null);
            }
            catch (Exception ex)
            {
                // Any exception ends the run with the canceled code and carries the exception
                // message as its text.
                EndMeasTbs((int)ClrError.FunctionExecutionCanceled2, ex.Message);
            }
            finally
            {
                // unregister events
                _controller.OnPosition -= OnPosition;
                _controller.OnMeasuredToolingBall -= OnMeasuredToolingBall;
            }
        }

        // end measurement
        private void EndMeasTbs(int n, string str)
        {
            if (OnTargetFinished != null)
            {
                TargetOutputGeometry tod = new TargetOutputGeometry();

                // When no text is supplied, the text is looked up from the code. A code of zero
                // is success and gets the NoError text.
                tod.Error = (ClrError)n;
                if (str == null)
                {
                    if (n == 0)
                    {
                        tod.ErrorString = ClrController.ErrorLookup(ClrError.NoError);
                    }
                    else
                    {
                        tod.ErrorString = ClrController.ErrorLookup((ClrError)n);
                    }
                }
                else
                {
                    tod.ErrorString = str;
                }

                OnTargetFinished(this, tod);
            }

            // Both flags are cleared whether or not anyone listens to OnTargetFinished, which lets
            // the target run again.
            _bExecuting = false;
            _bKeepExecuting = false;
        }

        // on position handler
        private void OnPosition(object sender, ClrEventArgsTxn<TxnClrPosition> e)
        {
            // Events for other transactions are ignored, so only the command this worker is
            // waiting on releases it.
            if (_nCurCmd == e.TransID)
            {
                if (!e.Success)
                {
                    _nCurCmd = (int)e.Error.ErrorCode;
                }

                // continue with execution
                _eventContinue.Set();
            }
        }

        // on measure handler
        private void OnMeasuredToolingBall(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            if (_nCurCmd == e.TransID)
            {
                if (!e.Success)
                {
                    _nCurCmd = (int)e.Error.ErrorCode;
                }
                else if (e.Txn.Quality < 50)
                {
                    // low quality measure
                    _nCurCmd = (int)ClrError.BadDataQuality + (int)e.Txn.Quality;
                }
                else
                {
                    // no, send results
                    SendMeasurement(new AzElRangeQuality(e.Txn.Range1, e.Txn.Az1, e.Txn.El1, e.Txn.Quality));
                }

                // continue with execution
                _eventContinue.Set();
            }
        }
    }
}
