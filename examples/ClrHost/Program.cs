// Example host of the CLR software: starts it the way the native host did through 002
// (new ClrController(), new ClrUI(controller), ui.ParentWindow = the host's window) and offers
// ClrUI's entry points and the plug-in targets of Controller.TargetCatalog in a menu.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;
using Ralronix.CLR.UI.ClrCtrls;

namespace ClrHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            // Application.Run blocks until the main form closes, so the controller and UI it
            // creates live for the whole program.
            Application.Run(new MainForm());
        }
    }

    /// <summary>
    /// Main window: creates the controller and its UI, builds a menu whose items call ClrUI entry
    /// points, polls three advise lights every two seconds and hosts the video panel.
    /// </summary>
    public class MainForm : Form
    {
        readonly ClrController _controller;
        readonly ClrUI _ui;
        readonly Panel _panelVideo = new Panel();
        readonly StatusStrip _status = new StatusStrip();
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so UpdateAdviseStatus can set label
        /// text and colours without Invoke.
        /// </summary>
        readonly Timer _timerAdvise = new Timer();
        /// <summary>
        /// Filled in the constructor with one status-strip label per advise test;
        /// UpdateAdviseStatus walks this map on every refresh.
        /// </summary>
        readonly Dictionary<AdviseStatusTest, ToolStripStatusLabel> _lights = new Dictionary<AdviseStatusTest, ToolStripStatusLabel>();
        /// <summary>
        /// Set by Show Video and cleared by Stop Video; the Video menu's DropDownOpening handler
        /// reads it to enable only the items that make sense.
        /// </summary>
        bool _bVideoShown = false;

        public MainForm()
        {
            Text = "CLR Host";
            ClientSize = new Size(640, 420);

            // The controller must exist before the ClrUI that wraps it, and ParentWindow is set
            // before any menu item can open a ClrUI form.
            _controller = new ClrController();
            _ui = new ClrUI(_controller);
            _ui.ParentWindow = this;

            MenuStrip menu = new MenuStrip();
            menu.Items.Add(Menu("System",
                Item("Connect...", delegate { _ui.ConnectDlg(); }),
                Item("Auto Connect", delegate { _ui.TryAutoConnect(); }),
                Item("Disconnect", delegate { _controller.Session.Connection.Disconnect(); }),
                Item("Exit", delegate { Close(); })));
            menu.Items.Add(Menu("Scanner",
                Item("Beam Position...", delegate { _ui.ShowBeamPositionFormModal(); }),
                Item("Focus Limits...", delegate { _ui.ShowFocusLimitsFormModal(); }),
                Item("Linearization...", delegate { _ui.ShowLinearizationFormModal(); }),
                Item("Advanced Configuration...", delegate { _ui.ShowAdvancedConfigModal(); }),
                Item("Self Test...", delegate { _ui.ShowSelfTestModal(); }),
                Item("Flip Test...", delegate { _ui.ShowFlipTestModal(); }),
                Item("LO Separation Test...", delegate { _ui.ShowLOSeparationTestModal(); }),
                Item("Stare...", delegate { _ui.ShowStareModal(); }),
                Item("Environment...", delegate { _ui.ShowEnvironmentModal(); })));
            ToolStripMenuItem charts = Menu("Charts");
            foreach (string strChart in new string[] { ChartForm.CHART_NAME_FFT, ChartForm.CHART_NAME_WAVEFORM,
                ChartForm.CHART_NAME_STEPRESPONSE, ChartForm.CHART_NAME_UPSWEEPIFM, ChartForm.CHART_NAME_DOWNSWEEPIFM })
            {
                // A copy per iteration, so each click handler captures its own chart name rather
                // than a loop variable shared by all of them.
                string strName = strChart;
                charts.DropDownItems.Add(Item(ChartForm.GetLocalTitle(strName), delegate
                {
                    // Toggles the chart: one menu item both shows and hides it.
                    if (_ui.IsChartShown(strName)) _ui.HideChart(strName); else _ui.ShowChart(strName);
                }));
            }
            menu.Items.Add(charts);
            menu.Items.Add(Menu("Calibration",
                Item("Calibration...", delegate { _ui.ShowCalModal(); }),
                Item("Quick Calibration...", delegate { _ui.ShowQuickCalModal(); })));
            // ClrUI.StopVideo and ConfigureVideo need the video ShowVideoWindow starts: they are
            // offered only while it is shown, and Show only while it is not.
            ToolStripMenuItem video = Menu("Video",
                Item("Show Video", delegate { _ui.ShowVideoWindow(_panelVideo.Handle, false, false); _bVideoShown = true; }),
                Item("Stop Video", delegate { _ui.StopVideo(); _bVideoShown = false; }),
                Item("Configure Video...", delegate { _ui.ConfigureVideo(); }));
            // The enabled states are recomputed each time the menu opens; indexes 0, 1 and 2 are
            // Show, Stop and Configure in the order they were added.
            video.DropDownOpening += delegate
            {
                video.DropDownItems[0].Enabled = !_bVideoShown;
                video.DropDownItems[1].Enabled = video.DropDownItems[2].Enabled = _bVideoShown;
            };
            menu.Items.Add(video);
            ToolStripMenuItem targets = Menu("Targets");
            // The Targets menu is built once, from the targets loaded when the form is
            // constructed.
            foreach (ITargetDescriptor desc in _controller.TargetCatalog.LoadedTargets)
            {
                // A per-iteration copy for the closure, as with strName above.
                ITargetDescriptor d = desc;
                // Each click opens a new modeless run form owned by this window, with its own
                // target instance.
                targets.DropDownItems.Add(Item(d.LocalizedName + " (" + d.Name + ")...", delegate { new TargetRunForm(_controller, d).Show(this); }));
            }
            menu.Items.Add(targets);
            menu.Items.Add(Menu("Tools",
                Item("Preferences...", delegate { _ui.ShowPreferencesModal(); }),
                Item("User Level...", delegate { _ui.ShowChangeUserLevelModal(); }),
                Item("About...", delegate { _ui.ShowAboutModal(); })));

            foreach (AdviseStatusTest tst in new AdviseStatusTest[] { AdviseStatusTest.SelfTest, AdviseStatusTest.FlipTest, AdviseStatusTest.LOSeparationAdjustment })
            {
                // The label starts with the bare test name; the first UpdateAdviseStatus replaces
                // it with name and state.
                ToolStripStatusLabel light = new ToolStripStatusLabel(tst.ToString());
                light.BorderSides = ToolStripStatusLabelBorderSides.All;
                _lights[tst] = light;
                _status.Items.Add(light);
            }
            _timerAdvise.Interval = 2000;
            _timerAdvise.Tick += delegate { UpdateAdviseStatus(); };
            _timerAdvise.Start();

            // The Fill panel is added before the status strip and menu because docking is laid out
            // from the last-added control back, so the menu and strip take their edges first and
            // the panel gets the rest.
            _panelVideo.Dock = DockStyle.Fill;
            _panelVideo.BackColor = Color.Black;
            Controls.Add(_panelVideo);
            Controls.Add(_status);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // Refreshes the lights at once instead of waiting two seconds for the first tick, and
            // auto-connects only after the window is visible.
            Shown += delegate
            {
                UpdateAdviseStatus();
                if (_controller.Session.Prefs.AutoConnect)
                    _ui.TryAutoConnect();
            };
        }

        /// <summary>
        /// The advise lights: gray unknown, green OK, yellow warning, red serious; the tip says
        /// when the test was made.
        /// </summary>
        void UpdateAdviseStatus()
        {
            foreach (KeyValuePair<AdviseStatusTest, ToolStripStatusLabel> kv in _lights)
            {
                string strTip;
                // The tooltip text comes back through the out parameter alongside the state.
                AdviseStatusState state = _ui.GetAdviseStatus(kv.Key, out strTip);
                kv.Value.Text = kv.Key + ": " + state;
                kv.Value.ToolTipText = strTip;
                // Any state other than OK, Warning or Serious, including unknown, falls back to
                // the default control colour.
                kv.Value.BackColor = state == AdviseStatusState.OK ? Color.LightGreen :
                    state == AdviseStatusState.Warning ? Color.Yellow :
                    state == AdviseStatusState.Serious ? Color.Salmon : SystemColors.Control;
            }
        }

        /// <summary>
        /// Builds a top-level menu; because items is params, it can be called with none, as for
        /// Charts and Targets, which are filled in afterwards.
        /// </summary>
        static ToolStripMenuItem Menu(string strText, params ToolStripItem[] items)
        {
            ToolStripMenuItem m = new ToolStripMenuItem(strText);
            m.DropDownItems.AddRange(items);
            return m;
        }

        static ToolStripMenuItem Item(string strText, EventHandler onClick)
        {
            return new ToolStripMenuItem(strText, null, onClick);
        }
    }

    /// <summary>
    /// Runs one plug-in target: input points (one "az el range" per line in the user's units; pairs
    /// of lines for point-to-point and vector input, a blank line between groups), its settings
    /// ("name = value", internal units), and shows status, progress and the result.
    /// </summary>
    public class TargetRunForm : Form
    {
        readonly ClrController _controller;
        readonly ITargetDescriptor _desc;
        readonly ITarget _target;
        readonly TextBox _txtInput = new TextBox();
        readonly TextBox _txtSettings = new TextBox();
        readonly ListBox _listLog = new ListBox();
        readonly Button _btnRun = new Button();
        readonly Button _btnCancel = new Button();

        /// <summary>
        /// Each form creates its own target instance, so separate run forms never share input,
        /// settings or execution state.
        /// </summary>
        public TargetRunForm(ClrController controller, ITargetDescriptor desc)
        {
            _controller = controller;
            _desc = desc;
            _target = desc.CreateNewTargetInstance();
            // Target events may be raised off the UI thread; Log marshals itself, and the finished
            // handler uses Invoke to re-enable Run on the UI thread.
            _target.OnTargetStatus += (s, e) => Log("Status: " + e.Status);
            _target.OnTargetProgress += (s, e) => Log("Progress: " + Describe(e));
            _target.OnTargetFinished += (s, e) => { Log("Result: " + Describe(e)); Invoke(new MethodInvoker(delegate { _btnRun.Enabled = true; })); };

            Text = desc.LocalizedName;
            ClientSize = new Size(520, 420);
            // Only the first accepted input geometry type is shown, the same one ReadInput builds.
            Label lblIn = new Label { Text = "Input (" + desc.InputGeometryType[0].Name + "): az el range per line", Location = new Point(8, 8), Size = new Size(500, 16) };
            _txtInput.Multiline = true;
            _txtInput.ScrollBars = ScrollBars.Vertical;
            _txtInput.Location = new Point(8, 26);
            _txtInput.Size = new Size(250, 130);
            Label lblSet = new Label { Text = "Settings", Location = new Point(266, 8), Size = new Size(240, 16) };
            _txtSettings.Multiline = true;
            _txtSettings.ScrollBars = ScrollBars.Vertical;
            _txtSettings.Location = new Point(266, 26);
            _txtSettings.Size = new Size(246, 130);
            // Prefills one "name = value" line per setting with its current value, formatted with
            // the invariant culture so Run can convert the text back the same way; a null Settings
            // leaves the box empty.
            if (desc.Settings != null)
                foreach (SettingDescriptor sd in desc.Settings)
                    _txtSettings.AppendText(string.Format(CultureInfo.InvariantCulture, "{0} = {1}\r\n", sd.Name, _target.GetSettingValue(sd.Name)));
            _btnRun.Text = "Run";
            _btnRun.Location = new Point(8, 162);
            _btnRun.Click += delegate { Run(); };
            _btnCancel.Text = "Cancel";
            _btnCancel.Location = new Point(90, 162);
            _btnCancel.Click += delegate { if (_target.IsExecuting) _target.CancelExecution(); };
            _listLog.Location = new Point(8, 192);
            _listLog.Size = new Size(504, 220);
            _listLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _listLog.HorizontalScrollbar = true;
            Controls.AddRange(new Control[] { lblIn, _txtInput, lblSet, _txtSettings, _btnRun, _btnCancel, _listLog });
            // Closing the form cancels a running target so it does not keep raising events at a
            // closed form.
            FormClosing += delegate { if (_target.IsExecuting) _target.CancelExecution(); };
        }

        void Log(string str)
        {
            // Called from another thread, it requeues itself with BeginInvoke and returns without
            // waiting.
            if (InvokeRequired) { BeginInvoke(new Action<string>(Log), str); return; }
            _listLog.Items.Add(str);
            // Scrolls so the newest entry is visible.
            _listLog.TopIndex = _listLog.Items.Count - 1;
        }

        /// <summary>
        /// Joins error code, error string and every point, vector or frame into one line; Trim
        /// removes the spaces left when the error string or the list is empty.
        /// </summary>
        static string Describe(TargetOutputGeometry g)
        {
            List<string> parts = new List<string>();
            if (g is PointOutputGeometry) foreach (AzElRangeQuality p in ((PointOutputGeometry)g).Points) parts.Add(p.ToString());
            if (g is VectorOutputGeometry) foreach (AzElRangeVectorQuality v in ((VectorOutputGeometry)g).Vectors) parts.Add(string.Format(CultureInfo.InvariantCulture, "point {0:G6} {1:G6} {2:G6} direction {3:G6} {4:G6} {5:G6} q{6}", v.XYZ.X, v.XYZ.Y, v.XYZ.Z, v.IJK.I, v.IJK.J, v.IJK.K, v.Quality));
            if (g is FrameOutputGeometry) foreach (FrameQuality f in ((FrameOutputGeometry)g).Frames) parts.Add(string.Format(CultureInfo.InvariantCulture, "origin {0:G6} {1:G6} {2:G6} alpha/beta/gamma {3:G6} {4:G6} {5:G6} q{6}", f.Origin.X, f.Origin.Y, f.Origin.Z, f.Matrix.Alpha, f.Matrix.Beta, f.Matrix.Gamma, f.Quality));
            return string.Format("{0} {1} {2}", g.Error, g.ErrorString, string.Join("; ", parts)).Trim();
        }

        /// <summary>
        /// Builds the input geometry the target takes from the text, in the user's display units.
        /// </summary>
        TargetInputGeometry ReadInput()
        {
            DisplayFormat fmt = _controller.Session.Prefs.DisplayFormat;
            // Starts with one open group; a blank line closes the current group and opens the
            // next.
            List<List<AzElRange>> groups = new List<List<AzElRange>> { new List<AzElRange>() };
            foreach (string strLine in _txtInput.Text.Split('\n'))
            {
                // Splitting the text on '\n' alone leaves a '\r' on each line, so it is a
                // separator here; for example "10, 20 5.5\r" gives three fields.
                string[] f = strLine.Split(new char[] { ' ', '\t', ',', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                // A new group is opened only if the current one has points, so runs of blank lines
                // do not create empty groups.
                if (f.Length == 0) { if (groups[groups.Count - 1].Count > 0) groups.Add(new List<AzElRange>()); continue; }
                // Any other field count throws; Run catches it and logs the message.
                if (f.Length != 3) throw new FormatException("az el range expected: " + strLine.Trim());
                // Numbers are parsed in the current culture, then converted from the user's
                // display units into internal angular and linear units.
                groups[groups.Count - 1].Add(new AzElRange(fmt.UserUnitsToAngularUnits(double.Parse(f[0])),
                    fmt.UserUnitsToAngularUnits(double.Parse(f[1])), fmt.UserUnitsToLinearUnits(double.Parse(f[2]))));
            }
            // Drops the empty group left open by a trailing blank line.
            groups.RemoveAll(g => g.Count == 0);
            List<AzElRange> all = groups.SelectMany(g => g).ToList();
            Type t = _desc.InputGeometryType[0];
            // Only this geometry keeps the blank-line grouping; the others use the flattened list.
            if (t == typeof(InputGeometryGroupPointGroup)) return new InputGeometryGroupPointGroup(groups);
            if (t == typeof(InputGeometryPointToPoint))
            {
                List<AzElRange[]> pairs = new List<AzElRange[]>();
                // Pairs consecutive points across group boundaries; with five points the pairs are
                // (0,1) and (2,3), and point 4 is ignored.
                for (int i = 0; i + 1 < all.Count; i += 2) pairs.Add(new AzElRange[] { all[i], all[i + 1] });
                return new InputGeometryPointToPoint(pairs);
            }
            if (t == typeof(InputGeometryVectorGroup))
            {
                List<AzElRangeVector> vecs = new List<AzElRangeVector>();
                // The same consecutive pairing as point-to-point, each pair becoming one vector.
                for (int i = 0; i + 1 < all.Count; i += 2) vecs.Add(new AzElRangeVector(all[i], all[i + 1]));
                return new InputGeometryVectorGroup(vecs);
            }
            // Any other input type gets every point as one flat group.
            return new InputGeometryPointGroup(all);
        }

        /// <summary>
        /// Order matters: reset, set input, apply settings, then start; an exception anywhere
        /// before or in BeginExecute is logged and leaves Run enabled.
        /// </summary>
        void Run()
        {
            try
            {
                _target.Reset();
                _target.InputGeometry = ReadInput();
                foreach (string strLine in _txtSettings.Lines)
                {
                    int n = strLine.IndexOf('=');
                    // Skips lines with no '=' and lines whose name part would be empty.
                    if (n <= 0) continue;
                    string strName = strLine.Substring(0, n).Trim();
                    string strValue = strLine.Substring(n + 1).Trim();
                    // Names not found among the descriptor's settings are ignored; a value that
                    // cannot convert to the setting's type throws and aborts the run.
                    foreach (SettingDescriptor sd in _desc.Settings ?? new SettingDescriptor[0])
                        if (sd.Name == strName)
                            _target.SetSettingValue(strName, Convert.ChangeType(strValue, sd.SettingType, CultureInfo.InvariantCulture));
                }
                // The log is cleared only once input and settings have been accepted, so a parse
                // error is appended to the previous run's log.
                _listLog.Items.Clear();
                // Run stays disabled until the OnTargetFinished handler re-enables it.
                _btnRun.Enabled = false;
                _target.BeginExecute(_controller);
            }
            catch (Exception ex)
            {
                _btnRun.Enabled = true;
                Log("Error: " + ex.Message);
            }
        }
    }
}
