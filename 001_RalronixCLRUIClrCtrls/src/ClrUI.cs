using System;
using System.Net;
using System.Windows.Forms;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;

using System.Resources;

using System.Reflection;

using System.Collections.Generic;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// High level UI stubs used to show dialog boxes
    /// throughout the lifetime of the program.
    /// </summary>
    public class ClrUI
    {
        #region Statics and Constants

        // Resources. We fetch them from our own assembly because the .net
        // designer forces you to keep the resources in the same DLL assembly
        // as the rest of the form (ie. under the same namespace). We keep
        // ours together in a seperate assembly, so we call this method always.
        static ResourceManager s_resources;

        #endregion

        public ClrUI(ClrController controller)
        {
            // Non Null - Master Controller
            _controller = controller;
        }

        #region Members
        // These should be considered read-only
        ClrController                       _controller;
        VideoAccess                         _video;


        public IWin32Window                 ParentWindow;               // Fill this in before you call any of the Show methods.
        internal WindowPositionList         WindowPositionList          = new WindowPositionList();

        /// <summary>
        /// Keyed by the invariant chart name passed to ShowChart. It holds only charts that are
        /// open, because closing removes the entry.
        /// </summary>
        internal Dictionary<string, ChartForm> _dictChartForms          = new Dictionary<string, ChartForm>();

        #endregion

        #region Methods
        public ClrController Controller
        {
            get { return _controller; }
        }


        /// <summary>
        /// Creates the resource manager on first use. Literal "\n" sequences in the table become
        /// line breaks, and a missing key returns a placeholder, never null.
        /// </summary>
        static public string GetLocalStr(string strID)
        {
            if (s_resources == null)
            {
                s_resources = new System.Resources.ResourceManager("Ralronix.CLR.UI.ClrCtrls.Properties.Resources", typeof(ClrUI).Assembly);
            }

            // Get string from assy in our lib. This prevents .net designer
            // from getting auto-inserted properties in our forms.
            string str = s_resources.GetString(strID);

            if (str != null)
            {
                // Resource text holds backslash-n as two characters, so "Line1\nLine2" becomes two
                // lines.
                str = str.Replace("\\n", "\n");
            }

            if (str == null)
            {
                return "<Missing String Table Entry>";
            }

            return str;
        }

        #region Connect Dialog
        /// <summary>
        /// Shows the connect dialog box
        /// </summary>
        /// <returns>True if a port was connected, False otherwise</returns>
        public bool ConnectDlg()
        {
            bool bReturn = false;
            // Prompts only when a connection object exists and is not yet connected. Otherwise it
            // returns false without showing anything.
            if (_controller != null && _controller.Session != null && _controller.Session.Connection != null
                && !_controller.Session.Connection.Connected)
            {
                SelectHostForm frmSelect = new SelectHostForm();
                // Cancelling the host picker returns false with no connection attempt.
                if (DialogResult.OK != frmSelect.ShowDialog())
                    return bReturn;

                try
                {
                    _controller.Session.Connection.Connect(new IPEndPoint(frmSelect.SelectedHost.IPAddr, frmSelect.SelectedHost.Port), frmSelect.SelectedHost.HostName);
                }
                catch (Exception exc)
                {
                    // A failed connect shows the localized message plus the exception text and
                    // skips the post-connect preferences.
                    MessageBox.Show(string.Format("{0}\n{1}", GetLocalStr("ConnectFailed"), exc.Message));
                    return bReturn;
                }

                // Reached only after Connect returned without throwing.
                DoPostConnectionPrefs();
                bReturn = true;
            }

            return bReturn;
        }

        public void TryAutoConnect()
        {
            AutoconnectForm frmAuto = new AutoconnectForm();
            frmAuto.Controller = _controller;
            frmAuto.ShowDialog(ParentWindow);
            // Only _controller is checked for null here. Session and Connection are dereferenced
            // as given.
            if (_controller != null && _controller.Session.Connection.Connected)
                DoPostConnectionPrefs();
        }

        /// <summary>
        /// Show any forms based on user prefs when connection completes
        /// </summary>
        void DoPostConnectionPrefs()
        {
            // If the chart is not already shown, show it.
            // Note that if it's already shown, it should already
            // be pulling data ...
            if (_controller.Session.Prefs.ShowIRPowerSpectrumOnConnect)
            {
                // Checked through the dictionary so reconnecting does not open a second spectrum
                // window.
                if (IsChartShown(ChartForm.CHART_NAME_FFT) == false)
                {
                    ShowChart(ChartForm.CHART_NAME_FFT);
                }
            }

            // Selt Test
            if (_controller.Session.Prefs.DoSelfTestOnConnect)
            {
                DateTime tmLastSelfTest = _controller.Session.LastSelfTestTime;
                TimeSpan tsAgo = new TimeSpan(DateTime.Now.Ticks - tmLastSelfTest.Ticks);
                // SelfTestInterval is in milliseconds, and the prompt shows it in minutes. For
                // example, 3,600,000 / 1000 / 60 gives 60.
                if (tsAgo.TotalMilliseconds > _controller.Session.Prefs.SelfTestInterval)
                {
                    if (DialogResult.Yes == MessageBox.Show(
                        String.Format(ClrUI.GetLocalStr("SelfTestRecommended"),
                        _controller.Session.Prefs.SelfTestInterval / 1000 / 60),
                        ClrUI.GetLocalStr("SelfTest"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question))
                    {
                        ShowSelfTestModal();
                    }
                }
            }
        }
        #endregion

        #region ShowXXX Dialogs
        public void ShowBeamPositionFormModal()
        {
            BeamPositionForm frmBeamPos = new BeamPositionForm();
            frmBeamPos.UI = this;
            frmBeamPos.Controller = _controller;
            frmBeamPos.ShowDialog(ParentWindow);
        }
        public void ShowFocusLimitsFormModal()
        {
            FocusLimitsForm frmFocusLimits = new FocusLimitsForm();
            frmFocusLimits.Controller = _controller;
            frmFocusLimits.ShowDialog(ParentWindow);
        }


        public void ShowChart(string strName)
        {
            ChartForm frmChart = new ChartForm();
            frmChart.UI = this;
            frmChart.Controller = _controller;
            frmChart.SetTitle(strName);

            // Closing a chart by any route removes it from _dictChartForms via this handler.
            frmChart.FormClosed += new FormClosedEventHandler(OnChartClosed);

           frmChart.Show(ParentWindow);

            // No matter what, we'll always create this
            // in our dictionary when its shown.
            // This tells us which charts are onscreen
            // and lets us lookup our windows in a non-blocking
            // fashion.
            if (_dictChartForms.ContainsKey(strName) == true)
            {
                _dictChartForms.Remove(strName);
            }
            _dictChartForms.Add(strName, frmChart);
        }

        private void OnChartClosed(Object sender, FormClosedEventArgs e)
        {
            Form theForm = sender as Form;
            // Unhooked so this object no longer holds a reference to the closed form through the
            // event.
            theForm.FormClosed -= new FormClosedEventHandler(OnChartClosed);

            // The break right after Remove is required. Continuing to enumerate Keys after
            // changing the dictionary throws.
            foreach (string key in _dictChartForms.Keys)
            {
                Form frm = _dictChartForms[key];
                if (frm == theForm)
                {
                    _dictChartForms.Remove(key);
                    break;
                }
            }
        }

        /// <summary>
        /// You can only call this after you've completed the connect.
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public ChartForm FindChartNamed(string strName)
        {
            // Exact key match on the name given to ShowChart. A null name throws.
            if (_dictChartForms.ContainsKey(strName) == true)
            {
                return _dictChartForms[strName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Test if a chart UI exists for a chart name.
        /// You can only call this after you've completed the connect.
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public bool IsChartShown(string strName)
        {
            return _dictChartForms.ContainsKey(strName);
        }

        public void HideChart(string strName)
        {
            Form frmChart = FindChartNamed(strName);
            if (frmChart != null)
            {
                // Close raises FormClosed, which drops the dictionary entry through OnChartClosed.
                frmChart.Close();
            }
        }

        public void ShowLinearizationFormModal()
        {
            LinearizationForm frmLinearization = new LinearizationForm();
            frmLinearization.Controller = _controller;
            frmLinearization.UI = this;
            // Open child window in modal state
            frmLinearization.ShowDialog(ParentWindow);     
        }

        /// <summary>
        /// Show the Advanced config dialog box.
        /// </summary>
        /// <returns>False if Abort was pressed, true otherwise.</returns>
        public bool ShowAdvancedConfigModal()
        {
            AdvancedConfigForm frmAdvConfig = new AdvancedConfigForm();
            frmAdvConfig.UI = this;
            frmAdvConfig.Controller = _controller;
            // Open child window in modal state
            return DialogResult.Abort != frmAdvConfig.ShowDialog(ParentWindow);     
        }

        /// <summary>
        /// Show the Self Test dialog box.
        /// </summary>
        public DialogResult ShowSelfTestModal()
        {
            SelfTestForm frmSelfTest = new SelfTestForm();
            frmSelfTest.UI = this;
            frmSelfTest.Controller = _controller;
            // Open child window in modal state
            return frmSelfTest.ShowDialog(ParentWindow);     
        }


        /// <summary>
        /// Show the FlipTest dialog box.
        /// </summary>
        public void ShowFlipTestModal()
        {
            FlipTestForm frmFlipTest = new FlipTestForm();
            frmFlipTest.UI = this;
            frmFlipTest.Controller = _controller;
            // Open child window in modal state
            frmFlipTest.ShowDialog(ParentWindow);     
        }

        /// <summary>
        /// Show the Stare dialog box.
        /// </summary>
        public void ShowStareModal()
        {
            StareForm frmStare = new StareForm();
            frmStare.UI = this;
            frmStare.Controller = _controller;
            // Open child window in modal state
            frmStare.ShowDialog(ParentWindow);     
        }

        /// <summary>
        /// Show the Environment dialog box.
        /// </summary>
        public void ShowEnvironmentModal()
        {
            EnvironmentForm frmEnv = new EnvironmentForm();
            frmEnv.UI = this;
            frmEnv.Controller = _controller;
            // Open child window in modal state
            frmEnv.ShowDialog(ParentWindow);     
        }

        /// <summary>
        /// Show the Prefs dialog box.
        /// </summary>
        public void ShowPreferencesModal()
        {
            PreferencesForm frmPrefs = new PreferencesForm();
            frmPrefs.UI = this;
            frmPrefs.Controller = _controller;
            // Open child window in modal state
            frmPrefs.ShowDialog(ParentWindow);     
        }

        /// <summary>
        /// Show the User Level dialog box.
        /// </summary>
        public void ShowChangeUserLevelModal()
        {
            UserLevelForm frmUsrLvl = new UserLevelForm();
            frmUsrLvl.UI = this;
            frmUsrLvl.Controller = _controller;
            // Open child window in modal state
            frmUsrLvl.ShowDialog(ParentWindow);     
        }

        /// <summary>
        /// Show the LO Separation Test dialog box.
        /// </summary>
        public void ShowLOSeparationTestModal()
        {
            LOSeparationTestForm frmLOSTst = new LOSeparationTestForm();
            frmLOSTst.UI = this;
            frmLOSTst.Controller = _controller;
            // Open child window in modal state
            frmLOSTst.ShowDialog(ParentWindow);     
        }

        /// <summary>
        /// Show the AboutForm dialog box.
        /// </summary>
        public void ShowAboutModal()
        {
            AboutForm frmAbout = new AboutForm();
            frmAbout.UI = this;
            frmAbout.Controller = _controller;
            // Open child window in modal state
            frmAbout.ShowDialog(ParentWindow);     
        }

        #region ShowCalModal
        public void ShowCalModal()
        {
                    Compensation comp = _controller.Session.Prefs.Compensations;
                    //force it on
                    try
                    {
                        Compensation newComp;
                        // Forces beam-shape correction on and range correction off. For example,
                        // {Range} becomes {BeamShape}. Flags that already have beam shape without
                        // range are left unwritten.
                        if(((comp & Compensation.CorrectForBeamShape) ==0 ) 
                            || ((comp & Compensation.CorrectForRange) != 0))
                        {
                            newComp = (comp & ~Compensation.CorrectForRange) | Compensation.CorrectForBeamShape;
                            _controller.Session.Prefs.Compensations = newComp;
                        }

          
                        CalibrationForm frmCal = new CalibrationForm();
                        frmCal.UI = this;
                        frmCal.Controller = _controller;
                        frmCal.ShowDialog(ParentWindow);
                    }
                    finally
                    {
                        // The caller's flags are put back even if creating or showing the form
                        // throws.
                        _controller.Session.Prefs.Compensations = comp;
                    }

        }

        public void ShowQuickCalModal()
        {
            Compensation comp = _controller.Session.Prefs.Compensations;
            //force it on
            try
            {
                Compensation newComp;
                if(((comp & Compensation.CorrectForBeamShape) ==0 ) 
                    || ((comp & Compensation.CorrectForRange) != 0))
                {
                    // Same override as ShowCalModal. ShowDialog blocks, so the override lasts until
                    // the dialog closes.
                    newComp = (comp & ~Compensation.CorrectForRange) | Compensation.CorrectForBeamShape;
                    _controller.Session.Prefs.Compensations = newComp;
                }


                CalibrationForm frmCal = new CalibrationForm();
                frmCal.UI = this;
                frmCal.Controller = _controller;
                // Set before ShowDialog so the form starts in quick mode.
                frmCal.Data.Settings.CalibrationType = CalType.Quick;
                // Open child window in modal state
                frmCal.ShowDialog(ParentWindow);
            }
            finally
            {
                _controller.Session.Prefs.Compensations = comp;
            }

        }

        #endregion




        #endregion


        #region Alert determination
        /// <summary>
        /// Reports how overdue a test is, by time since it ran or by temperature change since then.
        /// Either one can raise the level, and Serious is checked before Warning.
        /// </summary>
        public AdviseStatusState GetAdviseStatus(AdviseStatusTest tst, out string strStatusTip)
        {
            // ADVISE: When not connected, advise light should be unknown.
            if (Controller.Session.Connection.Connected == false)
            {
                strStatusTip = ClrUI.GetLocalStr("UnknownStr");
                return AdviseStatusState.Unknown;
            }

            DateTime tmTaken = DateTime.MinValue;                   // Time test taken
            double rTemp = -1.0;                                    // Temp test taken
            // MaxValue spans and -1 deltas are never exceeded, so a test value not handled below
            // always reports OK.
            TimeSpan[] tsSpans = new TimeSpan[]{TimeSpan.MaxValue, TimeSpan.MaxValue};       // Warn first, then Severe
            // A delta of 0 or less turns that temperature check off and leaves only the time
            // check.
            double[]  rTempDeltas = new double[]{-1.0, -1.0};       // Warn first, then Severe
            AdviseStatusState eState = AdviseStatusState.OK;        // What we'll return
            Preferences prefs = _controller.Session.Prefs;          // Local var for convenience
            string strTestName = "FlipTestPerformedAt";                // Default on fall through

            // Based on the kind of test we are displaying, get the proper params
            switch (tst)
            {
                case AdviseStatusTest.FlipTest:
                    tmTaken = Controller.Session.LastFlipTestTime;
                    rTemp = Controller.Session.LastFlipTestTemp;
                    tsSpans[0] = prefs.LastFlipTestWarnTimeSpan;
                    tsSpans[1] = prefs.LastFlipTestSevereTimeSpan;
                    rTempDeltas[0] = prefs.LastFlipTestWarnTempDelta;
                    rTempDeltas[1] = prefs.LastFlipTestSevereTempDelta;
                    strTestName = "FlipTestPerformedAt";
                    break;

                case AdviseStatusTest.SelfTest:
                    tmTaken = Controller.Session.LastSelfTestTime;
                    rTemp = Controller.Session.LastSelfTestTemp;
                    tsSpans[0] = prefs.LastSelfTestWarnTimeSpan;
                    tsSpans[1] = prefs.LastSelfTestSevereTimeSpan;
                    rTempDeltas[0] = prefs.LastSelfTestWarnTempDelta;
                    rTempDeltas[1] = prefs.LastSelfTestSevereTempDelta;
                    strTestName = "SelfTestPerformedAt";
                    break;
                
                case AdviseStatusTest.LOSeparationAdjustment:
                    tmTaken = Controller.Session.LastLOSepAdjustmentTime;
                    rTemp = Controller.Session.LastLOSepAdjustmentTemp;
                    tsSpans[0] = prefs.LastLOSepAdjWarnTimeSpan;
                    tsSpans[1] = prefs.LastLOSepAdjSevereTimeSpan;
                    rTempDeltas[0] = prefs.LastLOSepAdjWarnTempDelta;
                    rTempDeltas[1] = prefs.LastLOSepAdjSevereTempDelta;
                    strTestName = "LOSepAdjPerformedAt";
                    break;
            }

            // Determine Status:
            TimeSpan tsSinceLast = DateTime.Now - tmTaken;
            // With no environment reading, the current temperature counts as 0.
            double rCurrTemp = (Controller.Session.MostRecentEnvironment != null)?Controller.Session.MostRecentEnvironment.TemperatureAir : 0;
            // For example, a test at 20.0 and now 23.5 gives 3.5. With warn 2 and severe 5, the
            // result is Warning.
            double rTempDiff = Math.Abs(rCurrTemp - rTemp);
            // Test for Serious first
            if (tsSinceLast > tsSpans[1] ||
                (rTempDeltas[1] > 0.0 && rTempDiff > rTempDeltas[1]))
                eState = AdviseStatusState.Serious;
            else if (tsSinceLast > tsSpans[0] || 
                (rTempDeltas[0] > 0.0 && rTempDiff > rTempDeltas[0]))
                eState = AdviseStatusState.Warning;


            // Build string
            string strMemoFmt = ClrUI.GetLocalStr(strTestName);

            // The resource string may use placeholders {0} to {6}: date, time, days, hours,
            // minutes, temperature, suffix. A higher index makes string.Format throw.
            strStatusTip = string.Format(
                strMemoFmt,
                tmTaken.ToLongDateString(),
                tmTaken.ToLongTimeString(),
                tsSinceLast.Days,
                tsSinceLast.Hours,
                tsSinceLast.Minutes,
                prefs.DisplayFormat.FormatTemperatureToString(prefs.DisplayFormat.TemperatureUnitsToUserUnits(rTemp)),
                prefs.DisplayFormat.TemperatureUnitsSuffix);

            return eState;
        }

        #endregion


        #region Video Support

        public void ShowVideoWindow(IntPtr videoWindowHandle, bool flipHorizontal, bool invertedScanner)
        {
            // Each call creates a new VideoAccess and replaces the reference to any earlier one.
            _video = new VideoAccess();
            if (_video.InitializeVideo(_controller) == true)
            {
                flipHorizontal = _controller.Session.Prefs.FlipVideoImageHorizontal;

                _video.StartVideoSteam(videoWindowHandle, flipHorizontal, invertedScanner);
            }
            else
                MessageBox.Show("Video failed to initalize.");

            // Update our position info so the image is
            // centered on the current scanner position.
            _controller.GetPosition();
        }

        public void StopVideo()
        {
            // Valid only after ShowVideoWindow, because _video is null until then.
            _video.StopVideoStream();
        }

        public void ConfigureVideo()
        {
            _video.DisplayVideoConfigDialog();
        }

        #endregion
        #endregion
    }
}
