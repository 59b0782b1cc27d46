/*
 * Drives each ClrUI dialog end to end against the instrument process that the shared Fixture
 * starts on its port, so all tests share one controller, one ClrUI and one connection. Each test
 * opens a dialog through ClrUI on the single UI thread and passes Ui.Drive a list of steps. Each
 * step is retried every 50 ms until it returns true, then the next one runs, and the dialog is
 * closed after the last step. Values are copied into locals inside the steps and asserted after
 * Drive returns, when the form is already closed. Tests that need the instrument call
 * Fixture.Connect first; connect tests disconnect first, because connection state carries over
 * between tests.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Ralronix.CLR.Core;
using Ralronix.CLR.UI.ClrCtrls;
using Xunit;

namespace UI.Tests
{
    /// <summary>
    /// Each dialog job through ClrUI and its form, against the laser radar stand-in.
    /// </summary>
    public class DialogTests : IClassFixture<Fixture>
    {
        /// <summary>
        /// xUnit's IClassFixture shares this one instance across every test of the class, so
        /// preferences and the connection left by one test are seen by the next.
        /// </summary>
        readonly Fixture _fx;

        public DialogTests(Fixture fx)
        {
            _fx = fx;
        }

        /// <summary>
        /// Finds the control by its field name through reflection (Ui.Get); it is called from Drive
        /// steps, which run on the UI thread.
        /// </summary>
        static string Text(Form frm, string strControl)
        {
            return Ui.Get<Control>(frm, strControl).Text;
        }

        [Fact]
        public void ConnectDialogConnectsToTheAnnouncedHost()
        {
            // Starts disconnected so the endpoint asserted below comes from this dialog's connect
            // and not from an earlier test.
            _fx.Controller.Session.Connection.Disconnect();
            bool bConnected = Ui.Drive<SelectHostForm, bool>(() => _fx.UI.ConnectDlg(),
                frm =>
                {
                    // The step runs again on every tick, so the host list is refreshed each time;
                    // it returns false until an entry named HostName appears whose second column
                    // ends with ':' plus the fixture port, and Drive keeps retrying for up to 30
                    // s.
                    frm.RefreshHosts();
                    ListViewItem li = Ui.Get<ListView>(frm, "listViewHosts").Items.Cast<ListViewItem>()
                        .FirstOrDefault(x => x.Text == Fixture.HostName && x.SubItems[1].Text.EndsWith(":" + _fx.Port));
                    if (li == null)
                        return false;
                    li.Selected = true;
                    return true;
                },
                frm => Ui.Click(frm, "btnConnect"));

            // Both ConnectDlg's return value and the endpoint and host name reported by the
            // connection are checked.
            Assert.True(bConnected);
            Assert.Equal(_fx.Port, _fx.Controller.Session.Connection.ConnectedEndPoint.Port);
            Assert.Equal(Fixture.HostName, _fx.Controller.Session.Connection.ConnectedHostName);
        }

        [Fact]
        public void CancelledConnectDialogLeavesTheConnectionAlone()
        {
            _fx.Controller.Session.Connection.Disconnect();
            // Clearing txtHost must disable btnConnect; the second step clicks Cancel only after
            // that, because && short-circuits, so a button that is still enabled just keeps the
            // step polling.
            bool bConnected = Ui.Drive<SelectHostForm, bool>(() => _fx.UI.ConnectDlg(),
                frm => Ui.Type(frm, "txtHost", ""),
                frm => !Ui.Get<Button>(frm, "btnConnect").Enabled && Ui.Click(frm, "btnCancel"));

            Assert.False(bConnected);
            Assert.False(_fx.Controller.Session.Connection.Connected);
        }

        [Fact]
        public void AutoConnectConnectsToTheDefaultSystem()
        {
            _fx.Controller.Session.Connection.Disconnect();
            _fx.Controller.Session.Prefs.DefaultCLRSystem = "127.0.0.1:" + _fx.Port + "," + Fixture.HostName;
            _fx.Controller.Session.Prefs.AutoConnectTimeout = 10000;
            // Run blocks until TryAutoConnect has returned on the UI thread, so the connection is
            // checked only once the attempt is over.
            Ui.Run(() => _fx.UI.TryAutoConnect());

            Assert.True(_fx.Controller.Session.Connection.Connected);
            Assert.Equal(_fx.Port, _fx.Controller.Session.Connection.ConnectedEndPoint.Port);
        }

        [Fact]
        public void AutoConnectGivesUpAfterItsTimeoutAndSaysWhy()
        {
            _fx.Controller.Session.Connection.Disconnect();
            // Port 1 has no listener on this machine.
            _fx.Controller.Session.Prefs.DefaultCLRSystem = "127.0.0.1:1,Nobody";
            _fx.Controller.Session.Prefs.AutoConnectTimeout = 1000;
            // Taken before the call so the elapsed time covers the whole attempt, including the
            // message box.
            DateTime tmStart = DateTime.Now;
            string strBox = null;
            // The failure shows a message box; the single step matches it by type name and reads
            // its msgbox_text field, and Drive then closes it so TryAutoConnect can return.
            Ui.Drive<Form>(() => _fx.UI.TryAutoConnect(),
                frm => frm.GetType().Name == "MessageBoxForm" && (strBox = Ui.Get<string>(frm, "msgbox_text")) != null);

            Assert.False(_fx.Controller.Session.Connection.Connected);
            // With a 1000 ms timeout the attempt must last at least 0.9 s and at most 10 s.
            Assert.InRange((DateTime.Now - tmStart).TotalSeconds, 0.9, 10);
            // The box text must be the localized ConnectFailed string, a newline, and then at
            // least one more character giving the reason.
            Assert.StartsWith(ClrUI.GetLocalStr("ConnectFailed") + "\n", strBox);
            Assert.True(strBox.Length > ClrUI.GetLocalStr("ConnectFailed").Length + 1);
        }

        [Fact]
        public void AboutListsTheAssembliesAndTheInstrumentVersion()
        {
            // Connect waits until the connect-time queries have finished, so the version is known
            // before the dialog opens.
            _fx.Connect();
            string strVersion = null;
            string[] asm = null;
            // A single step copies both values and returns true, so the dialog is closed on the
            // first tick in which it is visible.
            Ui.Drive<AboutForm>(() => _fx.UI.ShowAboutModal(), frm =>
            {
                strVersion = Text(frm, "lblEmbeddedSoftwareVersion");
                asm = Ui.Get<ListView>(frm, "listViewAsms").Items.Cast<ListViewItem>().Select(x => x.Text).ToArray();
                return true;
            });

            Assert.Equal("2.7.31 Release", strVersion);
            Assert.Contains("Ralronix.CLR.UI.ClrCtrls", asm);
            Assert.Contains("Ralronix.CLR.Controller", asm);
        }

        [Fact]
        public void PreferencesAreSavedAndReadBack()
        {
            Ui.Drive<PreferencesForm>(() => _fx.UI.ShowPreferencesModal(),
                // A blank auto-connect timeout keeps its old value; the rest is saved.
                frm => Ui.Type(frm, "txtGeneralTimeout", "17") && Ui.Type(frm, "txtSelfTestInterval", "42") && Ui.Type(frm, "txtAutoConnectTimeout", ""),
                frm => Ui.Click(frm, "btnOK"));

            // A new Preferences reads back what was stored rather than the session's copy; seconds
            // and minutes are stored in milliseconds: 17 gives 17000, and 42 gives 42*60*1000 =
            // 2520000.
            Preferences prefs = new Preferences();
            Assert.Equal(17000, prefs.GeneralTimeout);
            Assert.Equal(42 * 60 * 1000, prefs.SelfTestInterval);

            // A cancelled dialog stores nothing.
            Ui.Drive<PreferencesForm>(() => _fx.UI.ShowPreferencesModal(),
                frm => Ui.Type(frm, "txtGeneralTimeout", "99"),
                frm => Ui.Click(frm, "btnCancel"));
            // After Cancel, both the stored value and the session's copy must still be 17000.
            Assert.Equal(17000, new Preferences().GeneralTimeout);
            Assert.Equal(17000, _fx.Controller.Session.Prefs.GeneralTimeout);
        }

        [Fact]
        public void IRPowerChartDrawsTheSpectrumTheInstrumentSends()
        {
            _fx.Connect();
            ChartForm frm = null;
            // The chart is shown and looked up in one Run, so the form reference is taken on the
            // UI thread right after the form is created.
            Ui.Run(() =>
            {
                _fx.UI.ShowChart(ChartForm.CHART_NAME_FFT);
                frm = _fx.UI.FindChartNamed(ChartForm.CHART_NAME_FFT);
            });
            ChartCtrl chart = Ui.Get<ChartCtrl>(frm, "chartCtrl");
            // Polls from the test thread every 10 ms, for up to 15 s, until the chart holds all
            // 256 spectrum points.
            Wait.Until(() => chart.PointCount == 256);
            string strXLabel = null, strTitle = null;
            // Labels are read and the chart is hidden on the UI thread; the asserts then run on
            // the test thread.
            Ui.Run(() =>
            {
                strXLabel = chart.XAxisLabel;
                strTitle = chart.Title;
                _fx.UI.HideChart(ChartForm.CHART_NAME_FFT);
            });

            Assert.Equal("IR Power (P-U)", strTitle);
            Assert.StartsWith("Frequency kHz (", strXLabel);
            Assert.False(_fx.UI.IsChartShown(ChartForm.CHART_NAME_FFT));
        }

        [Fact]
        public void BeamPositionMovesTheBeam()
        {
            _fx.Connect();
            // The target 0.3 / -0.05 is converted and formatted with the session's own
            // DisplayFormat, so the text typed below matches what the form shows in lblAz.
            DisplayFormat fmt = _fx.Controller.Session.Prefs.DisplayFormat;
            string az = fmt.FormatAngleToString(fmt.AngularUnitsToUserUnits(0.3));
            string el = fmt.FormatAngleToString(fmt.AngularUnitsToUserUnits(-0.05));
            string strShown = null;
            // The steps run in order: wait for an idle session, type az, el and a blank range, and
            // click Move To; wait until lblAz starts with the typed azimuth and keep that text;
            // send Ctrl+Right through the hook; wait until lblAz changes.
            Ui.Drive<BeamPositionForm>(() => _fx.UI.ShowBeamPositionFormModal(),
                frm => !_fx.Controller.Session.IsBusy && Ui.Type(frm, "txtAz", az) && Ui.Type(frm, "txtEl", el) && Ui.Type(frm, "txtRange", "") && Ui.Click(frm, "btnMoveTo"),
                frm => (strShown = Text(frm, "lblAz")).StartsWith(az),
                // Ctrl+Right while the dialog is open steps the azimuth.
                frm => KeyboardHookClr.Instance.HandleKey(Keys.Control | Keys.Right),
                frm => Text(frm, "lblAz") != strShown);

            double r, a, e;
            // The instrument's azimuth must equal the typed 0.3 plus one StepSize, and the
            // elevation must be unchanged at -0.05, both to 6 decimals. The hook must be off again
            // once the dialog has closed.
            Assert.Equal(ClrError.NoError, _fx.Controller.GetPositionBlock(out r, out a, out e));
            Assert.Equal(0.3 + KeyboardHookClr.Instance.StepSize, a, 6);
            Assert.Equal(-0.05, e, 6);
            Assert.False(KeyboardHookClr.Instance.Enabled);
        }

        [Fact]
        public void AFinalizedVideoFormLeavesTheKeyboardHookOn()
        {
            // Turns the hook on first, so the test can see whether finalizing the forms turns it
            // off.
            Ui.Run(() => KeyboardHookClr.Instance.Enabled = true);
            try
            {
                // Four forms are created and dropped without being shown or disposed, so only the
                // garbage collector's finalizer ever cleans them up.
                Ui.Run(() => { for (int i = 0; i < 4; i++) new VideoAccessForm(); });
                // Collect followed by WaitForPendingFinalizers makes those finalizers finish
                // before the hook state is checked.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.True(KeyboardHookClr.Instance.Enabled);
            }
            finally
            {
                // Turns the hook off for later tests even when the assert fails.
                Ui.Run(() => KeyboardHookClr.Instance.Enabled = false);
            }
        }

        [Fact]
        public void FocusLimitsAreReadAndSet()
        {
            _fx.Connect();
            DisplayFormat fmt = _fx.Controller.Session.Prefs.DisplayFormat;
            string strMin = null;
            // Waits until txtMin has been filled, types 2.5 and 40 instrument units formatted for
            // display, clicks Set, then waits until btnSet is enabled.
            Ui.Drive<FocusLimitsForm>(() => _fx.UI.ShowFocusLimitsFormModal(),
                frm => (strMin = Text(frm, "txtMin")).Length > 0,
                frm => Ui.Type(frm, "txtMin", fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(2.5)))
                    && Ui.Type(frm, "txtMax", fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(40))) && Ui.Click(frm, "btnSet"),
                frm => Ui.Get<Button>(frm, "btnSet").Enabled);

            // The minimum shown when the dialog opened, before this test's Set, must equal 1.0
            // instrument units.
            Assert.Equal(fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(1.0)), strMin);
            string strReadBack = null;
            // A new dialog reads the limits again, so the maximum must now show 40.
            Ui.Drive<FocusLimitsForm>(() => _fx.UI.ShowFocusLimitsFormModal(),
                frm => (strReadBack = Text(frm, "txtMax")).Length > 0);
            Assert.Equal(fmt.FormatLinearToString(fmt.LinearUnitsToUserUnits(40)), strReadBack);
        }

        /// <summary>
        /// Gives the instrument self-test constants (its mirror reads 0.1524 m, quality 100).
        /// </summary>
        void SetSelfTestConstants(double rMirrorOffsetThreshold)
        {
            // Sends the fiber lengths and thresholds as one compensation config; only
            // OffsetDeltaThreshold changes between the passing test (0.2) and the failing test
            // (0.1).
            CfgCompensation cfg = new CfgCompensation();
            cfg.FiberLengths = new double[] { 0.4572, 1.0, 2.0 };
            SelfTestConstants stc = new SelfTestConstants();
            stc.OffsetStdDevThreshold = 0.001;
            stc.MeanQualityThreshold = 50;
            stc.RefArmQualityThreshold = 50;
            stc.OffsetDeltaThreshold = rMirrorOffsetThreshold;
            stc.RefArmNominal = 0.4572;
            cfg.SelfTestConstants = stc;
            // A positive return is a config ID; anything else is cast to ClrError so the assert
            // message names the error.
            int nID = _fx.Controller.SetConfig(cfg, false);
            Assert.True(nID > 0, ((ClrError)nID).ToString());
            // Waits for the session to become idle before the self-test dialog is driven.
            Wait.Until(() => !_fx.Controller.Session.IsBusy);
        }

        DialogResult RunSelfTest(out string strResult)
        {
            string str = null;
            // Clicks Run, waits for a non-empty lblResult, and returns ShowSelfTestModal's
            // DialogResult once Drive has closed the form.
            DialogResult res = Ui.Drive<SelfTestForm, DialogResult>(() => _fx.UI.ShowSelfTestModal(),
                frm => Ui.Click(frm, "btnRun"),
                frm => (str = Text(frm, "lblResult")).Length > 0);
            // A lambda cannot capture an out parameter in C#, so the lambda fills the local str
            // and its value is copied out here.
            strResult = str;
            return res;
        }

        [Fact]
        public void SelfTestRunsToItsVerdict()
        {
            _fx.Connect();
            SetSelfTestConstants(0.2);
            string strResult;
            DialogResult res = RunSelfTest(out strResult);

            Assert.Equal("Self test passed.", strResult);
            Assert.Equal(DialogResult.OK, res);
            // A passing run records its time, so LastSelfTestTime must fall within the last
            // minute.
            Assert.InRange((DateTime.Now - _fx.Controller.Session.LastSelfTestTime).TotalSeconds, 0, 60);
        }

        [Fact]
        public void FailedSelfTestIsNotStored()
        {
            _fx.Connect();
            SetSelfTestConstants(0.1);
            // Taken before the run so the test can show that a failed run leaves the time
            // unchanged.
            DateTime tmBefore = _fx.Controller.Session.LastSelfTestTime;
            string strResult;
            DialogResult res = RunSelfTest(out strResult);

            Assert.Equal("Self test failed.", strResult);
            Assert.Equal(DialogResult.Cancel, res);
            Assert.Equal(tmBefore, _fx.Controller.Session.LastSelfTestTime);
        }

        [Fact]
        public void EnvironmentShowsTheInstrumentReadings()
        {
            _fx.Connect();
            DisplayFormat fmt = _fx.Controller.Session.Prefs.DisplayFormat;
            // Expected cell text: 21.5 temperature units converted and formatted for display, a
            // space, then the unit suffix.
            string strAir = fmt.FormatTemperatureToString(fmt.TemperatureUnitsToUserUnits(21.5)) + " " + fmt.TemperatureUnitsSuffix;
            Ui.Drive<EnvironmentForm>(() => _fx.UI.ShowEnvironmentModal(), frm =>
            {
                ListView lv = Ui.Get<ListView>(frm, "listViewEnv");
                // The only step returns true once the air temperature row shows that text and the
                // probe list has 13 rows; until then Drive keeps polling and fails after 30 s.
                return lv.Items.ContainsKey("TemperatureAir") && lv.Items["TemperatureAir"].SubItems[1].Text == strAir
                    && Ui.Get<ListView>(frm, "listViewProbes").Items.Count == 13;
            });
        }

        [Fact]
        public void StareShowsTheMeasurement()
        {
            _fx.Connect();
            string strResult = null;
            // Clicks Measure, then waits for both a result label and at least one point in
            // listPoints.
            Ui.Drive<StareForm>(() => _fx.UI.ShowStareModal(),
                frm => Ui.Click(frm, "btnMeasure"),
                frm => (strResult = Text(frm, "lblResult")).Length > 0 && Ui.Get<ListBox>(frm, "listPoints").Items.Count > 0);

            Assert.StartsWith("Az ", strResult);
        }

        [Fact]
        public void UserLevelRefusesAWrongPassword()
        {
            _fx.Connect();
            string strStatus = null;
            // The level is set directly on the combo. Because the second step also requires
            // frm.Visible, it checks that a wrong password leaves the dialog open with a status;
            // Drive closes the dialog afterwards.
            Ui.Drive<UserLevelForm>(() => _fx.UI.ShowChangeUserLevelModal(),
                frm => { Ui.Get<ComboBox>(frm, "comboLevel").SelectedItem = UserLevel.Service; return Ui.Type(frm, "txtPassword", "guess") && Ui.Click(frm, "btnOK"); },
                frm => (strStatus = Text(frm, "lblStatus")).Length > 0 && frm.Visible);

            Assert.Equal("Incorrect password.", strStatus);
            Assert.Equal(UserLevel.Basic, _fx.Controller.Session.CurrentUserLevel);
        }

        [Fact]
        public void FlipTestIsStoredAndTheAdviseStatusReflectsIt()
        {
            _fx.Connect();
            string strTip;
            // Before any flip test has been stored, the advisory status is Serious.
            Assert.Equal(AdviseStatusState.Serious, _fx.UI.GetAdviseStatus(AdviseStatusTest.FlipTest, out strTip));
            // Aim at the tooling ball TB1.
            ArcSecond.Gemini.MathLibCS.AzElRange aer = new ArcSecond.Gemini.MathLibCS.AzElRange(new ArcSecond.Gemini.MathLibCS.AsiPoint3D(-1.2308, 0.4992, 4.8204));
            Assert.Equal(ClrError.NoError, _fx.Controller.SetPositionBlock(aer.Range - 0.01, aer.Az, aer.El));

            // NaN stands for "not measured yet"; the step polls PointDifference until it holds a
            // number.
            double rDiff = double.NaN;
            Ui.Drive<FlipTestForm>(() => _fx.UI.ShowFlipTestModal(),
                frm => Ui.Click(frm, "btnRun"),
                frm => !double.IsNaN(rDiff = frm.PointDifference));

            Assert.InRange(rDiff, 0, 0.001);
            Assert.Equal(AdviseStatusState.OK, _fx.UI.GetAdviseStatus(AdviseStatusTest.FlipTest, out strTip));
            // The stored test changes the advisory status to OK, and the tooltip contains today's
            // long date.
            Assert.Contains(DateTime.Now.ToLongDateString(), strTip);
        }

        [Fact]
        public void LOSeparationTestIsStored()
        {
            _fx.Connect();
            // Waits for a result that starts with "LO separation" and does not contain " 0.0000
            // MHz".
            Ui.Drive<LOSeparationTestForm>(() => _fx.UI.ShowLOSeparationTestModal(),
                frm => Ui.Click(frm, "btnRun"),
                frm => Text(frm, "lblResult").StartsWith("LO separation") && !Text(frm, "lblResult").Contains(" 0.0000 MHz"));

            string strTip;
            Assert.Equal(AdviseStatusState.OK, _fx.UI.GetAdviseStatus(AdviseStatusTest.LOSeparationAdjustment, out strTip));
        }

        [Fact]
        public void LinearizationRunsAndShowsTheLinearity()
        {
            _fx.Connect();
            // Clicks only when the session is idle, then waits until the button is enabled again
            // and the log has more than one line.
            Ui.Drive<LinearizationForm>(() => _fx.UI.ShowLinearizationFormModal(),
                frm => !_fx.Controller.Session.IsBusy && Ui.Click(frm, "btnLinearize"),
                frm => Ui.Get<Button>(frm, "btnLinearize").Enabled && Ui.Get<ListBox>(frm, "listLog").Items.Count > 1);

            Assert.False(double.IsNaN(_fx.Controller.Session.MostRecentLinearity));
        }

        [Fact]
        public void RegionsListsAFiniteRangeForEveryRegion()
        {
            _fx.Connect();
            string[] arrRanges = null;
            // Regions opens a second form. The step finds it among the open forms, reads the
            // fourth column of every row and closes that form itself; Drive then closes the
            // linearization dialog.
            Ui.Drive<LinearizationForm>(() => _fx.UI.ShowLinearizationFormModal(),
                frm => !_fx.Controller.Session.IsBusy && Ui.Click(frm, "btnRegions"),
                frm =>
                {
                    RangeCalibrationRegionsForm regions = Application.OpenForms.OfType<RangeCalibrationRegionsForm>().FirstOrDefault();
                    if (regions == null)
                        return false;
                    arrRanges = Ui.Get<ListView>(regions, "listViewRegions").Items.Cast<ListViewItem>().Select(li => li.SubItems[3].Text).ToArray();
                    regions.Close();
                    return true;
                });

            Assert.NotEmpty(arrRanges);
            // Every region's range text must be finite: none may contain Infinity or NaN.
            Assert.DoesNotContain(arrRanges, str => str.Contains("Infinity") || str.Contains("NaN"));
        }

        [Fact]
        public void AdvancedConfigurationWritesAnEditedGroup()
        {
            _fx.Connect();
            // The steps wait until Linearization is in the combo and select it, wait for Apply to
            // be enabled, set CurrentError to 0.125 in the parsed text and apply it, then wait for
            // Apply to be enabled with an empty status.
            bool bResult = Ui.Drive<AdvancedConfigForm, bool>(() => _fx.UI.ShowAdvancedConfigModal(),
                frm =>
                {
                    ComboBox combo = Ui.Get<ComboBox>(frm, "comboIds");
                    if (!combo.Items.Contains(ConfigType.Linearization))
                        return false;
                    combo.SelectedItem = ConfigType.Linearization;
                    return true;
                },
                frm => Ui.Get<Button>(frm, "btnApply").Enabled,
                frm =>
                {
                    CfgLinearization lin = new CfgLinearization();
                    lin.FromString(Text(frm, "txtConfig"));
                    lin.CurrentError = 0.125;
                    return Ui.Type(frm, "txtConfig", lin.ToString()) && Ui.Click(frm, "btnApply");
                },
                frm => Ui.Get<Button>(frm, "btnApply").Enabled && Text(frm, "lblStatus").Length == 0);

            Assert.True(bResult);
            string strText = null;
            // A new dialog reads the group back from the instrument; the step returns false while
            // the combo is still empty.
            Ui.Drive<AdvancedConfigForm>(() => _fx.UI.ShowAdvancedConfigModal(),
                frm => { ComboBox c = Ui.Get<ComboBox>(frm, "comboIds"); if (c.Items.Count == 0) return false; c.SelectedItem = ConfigType.Linearization; return true; },
                frm => (strText = Text(frm, "txtConfig")).Length > 0);
            CfgLinearization back = new CfgLinearization();
            back.FromString(strText);
            Assert.Equal(0.125, back.CurrentError);
        }
    }
}
