// Main window of the MiraTro example host: connects ProjectionInteractor, lists the projectors found,
// sets up one display context over them and offers the library's calls in a menu. Each call and
// event is written to the log on the right.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using MiraTro;
using Obratec.Connections.Multicast;
using Obratec.Coordinates;

namespace MiraTroHost
{
    /// <summary>
    /// Every library call passes _serials with its length. Before a context is set up, or after it
    /// is removed or shut down, those calls get an empty array and a count of 0.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>The context's ID; the library reports it as a number in its events.</summary>
        const string ContextID = "1";
        /// <summary>
        /// Passed unchanged to the library's TargetCheck as its iteration count.
        /// </summary>
        const int TargetCheckIterations = 5;
        /// <summary>
        /// Passed as the tolerance to SetProjectorAutoFocusParams, together with each projector's
        /// distance from the tool origin.
        /// </summary>
        const double FocusTolerance = 5;

        readonly ProjectionInteractor _interactor = new ProjectionInteractor();
        readonly string _network;
        readonly ListBox _projectorList = new ListBox();
        readonly ListBox _log = new ListBox();
        /// <summary>
        /// These are the projector names of the current context, as GetProjectorNamesFromProjSet
        /// returned them. The array is empty until a context exists and is emptied again by
        /// RemoveContext and ShutDown.
        /// </summary>
        string[] _serials = new string[0];
        /// <summary>
        /// This holds the index AddDisplayContext returned, and -1 means there is no context.
        /// OnProjectionStatusChange sets up a context only while this is -1.
        /// </summary>
        int _context = -1;
        /// <summary>
        /// These two flags together make ShutDown act only after a successful Connect, and at most
        /// once.
        /// </summary>
        bool _connected, _shutDown;

        public MainForm(string network)
        {
            _network = network;
            Text = "MiraTro Host";
            ClientSize = new Size(720, 420);

            // The handlers are attached here, before OnShown calls Connect, so events raised while
            // connecting already reach the form.
            _interactor.OnProjectionStatusChange += OnProjectionStatusChange;
            // These delegates only call Report, which moves itself onto the UI thread when needed.
            _interactor.ReadyEvent += delegate(bool ready) { Report("ReadyEvent: " + ready); };
            _interactor.OnProjectionDone += delegate(double id) { Report("OnProjectionDone: context " + id); };
            _interactor.OnCalPtsSent += delegate(double id, double projector) { Report("OnCalPtsSent: context " + id + ", projector " + projector); };

            // Each Item wraps its action, so an exception thrown by an action is written to the
            // log instead of leaving the click handler.
            MenuStrip menu = new MenuStrip();
            menu.Items.Add(Menu("Context",
                Item("Remove Context", delegate { RemoveContext(); }),
                Item("Shut Down", delegate { ShutDown(); Close(); })));
            // File-based actions go through WithFile, so cancelling the dialog skips the library
            // call entirely.
            menu.Items.Add(Menu("Calibrate",
                Item("From Point File...", delegate { WithFile("Point file", f => CalibrateFromPointFile(f)); }),
                Item("From Calibration File...", delegate { WithFile("Calibration file", f => CalibrateFromCalibrationFile(f)); }),
                Item("Manual Wizard...", delegate { WithFile("Point file", f => ManualCalibration(f)); }),
                Item("Target Check...", delegate { WithFile("Point file", f => TargetCheck(f)); })));
            menu.Items.Add(Menu("Transforms",
                Item("Show", delegate { ShowTransforms(); }),
                Item("Reset to Identity", delegate { ResetTransforms(); })));
            menu.Items.Add(Menu("Project",
                Item("Polygons and Text", delegate { AddPolygonsAndText(); }),
                Item("Target Locations...", delegate { WithFile("Point file", f => ShowTargetLocations(f)); }),
                Item("Projection Area", delegate { Report("Projection area shown: " + _interactor.ShowProjectionArea(_serials, _serials.Length, _serials, _serials.Length, true)); }),
                Item("Menu...", delegate { WithFile("Menu file", f => ProjectMenu(f)); }),
                Item("Pause", delegate { Report("Paused: " + _interactor.PauseProjection(_serials, _serials.Length, _serials, _serials.Length)); }),
                Item("Resume", delegate { Report("Resumed: " + _interactor.ResumeProjection(_serials, _serials.Length, _serials, _serials.Length)); })));
            menu.Items.Add(Menu("Projector",
                Item("Clipping Plane", delegate { SetClippingPlane(); }),
                Item("Autofocus", delegate { AutoFocus(); })));

            // The label is added to the panel after the list. Docking takes controls in reverse
            // order of adding, so the label takes the top and the list fills the rest.
            Label projectorsLabel = new Label();
            projectorsLabel.Text = "Projectors";
            projectorsLabel.Dock = DockStyle.Top;
            _projectorList.Dock = DockStyle.Fill;
            Panel left = new Panel();
            left.Dock = DockStyle.Left;
            left.Width = 140;
            left.Controls.Add(_projectorList);
            left.Controls.Add(projectorsLabel);
            _log.Dock = DockStyle.Fill;
            _log.HorizontalScrollbar = true;
            // Added in this order, the menu is docked first, across the top. Next the panel takes
            // the left side, and the log fills the remaining space.
            Controls.Add(_log);
            Controls.Add(left);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        public ProjectionInteractor Interactor { get { return _interactor; } }

        public string[] Projectors
        {
            // CopyTo into a string array works because the items are only ever the strings from
            // GetAvailableProjectors. The result is a copy, so changing it does not touch the list
            // box.
            get { string[] s = new string[_projectorList.Items.Count]; _projectorList.Items.CopyTo(s, 0); return s; }
        }

        public string[] Messages
        {
            // Report adds only strings, so the copy into a string array holds.
            get { string[] s = new string[_log.Items.Count]; _log.Items.CopyTo(s, 0); return s; }
        }

        /// <summary>
        /// Connecting only once the window is shown means the form's handle exists when library
        /// events start calling BeginInvoke.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Connect();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The Shut Down menu item calls ShutDown and then Close, which brings it here again.
            // The _shutDown flag turns this second call into a no-op.
            ShutDown();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Starts the projector search. The stand-in's multicast link takes the network setting
        /// as its address; the projectors arrive through OnProjectionStatusChange.
        /// </summary>
        public bool Connect()
        {
            // An empty network string skips the multicast address and passes false to
            // ConnectLaserManager. The log reports that case as parallel port only.
            if (_network.Length > 0)
                MulticastConnection.GroupAddressSetting = _network;
            _connected = _interactor.ConnectLaserManager(_network.Length > 0);
            Report(!_connected ? "ConnectLaserManager failed" : _network.Length > 0
                ? "Connected; network projectors sought at " + _network : "Connected; parallel port only");
            return _connected;
        }

        /// <summary>Lists the projectors; the first time there are any, a context is set up over them.</summary>
        void OnProjectionStatusChange(int count)
        {
            // The event may come from a thread other than the UI thread. The call is re-posted so
            // that the list and _context are only touched on the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new ProjectionStatusHandler(OnProjectionStatusChange), count);
                return;
            }
            // The list is rebuilt from GetAvailableProjectors; the count is used only in the log
            // line.
            string[] available = _interactor.GetAvailableProjectors();
            _projectorList.Items.Clear();
            _projectorList.Items.AddRange(available);
            Report("OnProjectionStatusChange: " + count + " projector(s): " + string.Join(", ", available));
            // Once a context exists, later status changes only refresh the list. With no
            // projectors available, no context is attempted.
            if (_context >= 0 || available.Length == 0)
                return;
            // The context covers every available projector under ContextID. The two other lists
            // are passed as empty arrays with counts of 0.
            int idx = _interactor.AddDisplayContext(available, ContextID, available.Length, false, new string[0], 0, new string[0], 0);
            // On failure _context stays -1, so the next status change tries to set up the context
            // again.
            if (idx < 0)
            {
                Report("AddDisplayContext failed");
                return;
            }
            _context = idx;
            // The names are read back from the context rather than taken from available. All later
            // calls therefore use the library's own list and order.
            _serials = _interactor.GetProjectorNamesFromProjSet(idx);
            // The result of SetupDisplayContext is only logged. _context is already set, so this
            // branch is not entered again.
            Report("Context " + ContextID + " (" + string.Join(", ", _serials) + ") set up: " + _interactor.SetupDisplayContext(idx));
        }

        public bool CalibrateFromPointFile(string file)
        {
            ArrayList sets, sizes;
            PointSets(ReadPoints(file), out sets, out sizes);
            // The library fills cals through ref. The ?? on the loop keeps a null result from
            // throwing; in that case no per-projector lines are logged.
            ProjectorCal[] cals = null;
            bool ok = _interactor.CalibrateProjectorsUsingPts(_serials, _serials.Length, _serials, _serials.Length, null, sets, sizes, null, ref cals);
            foreach (ProjectorCal cal in cals ?? new ProjectorCal[0])
                Report(cal.calibrated
                    ? string.Format(CultureInfo.InvariantCulture, "{0}: calibrated, {1} of {2} targets, worst error {3:0.00}", cal.serial, cal.targetsLocated, cal.targetsGiven, cal.worstError)
                    : cal.serial + ": not calibrated: " + cal.message);
            Report("Calibration from " + Path.GetFileName(file) + (ok ? " succeeded" : " failed"));
            return ok;
        }

        public bool CalibrateFromCalibrationFile(string file)
        {
            // Every projector of the context is given the same calibration file.
            string[] files = new string[_serials.Length];
            for (int i = 0; i < files.Length; i++)
                files[i] = file;
            bool ok = _interactor.CalibrateProjectorsUsingObratecCalFiles(_serials, _serials.Length, _serials, _serials.Length, files, false);
            ReportModels();
            Report("Calibration from " + Path.GetFileName(file) + (ok ? " succeeded" : " failed"));
            return ok;
        }

        /// <summary>Loads the point file's targets, then runs the guided wizard for each projector.</summary>
        public bool ManualCalibration(string pointFile)
        {
            ArrayList sets, sizes;
            PointSets(ReadPoints(pointFile), out sets, out sizes);
            // If setting the targets fails, the loop runs over an empty array, no wizard opens,
            // and the method returns false.
            bool all = _interactor.SetCalAndDriftTargets(_serials, _serials.Length, _serials, _serials.Length, sets, sizes);
            foreach (string serial in all ? _serials : new string[0])
            {
                bool save = false;
                bool ok = _interactor.PopManualCalibrationForm(_serials, _serials.Length, serial, ref save);
                Report(serial + ": manual calibration " + (ok ? "succeeded" : "not completed") + (save ? "; keep the points" : ""));
                // A failed wizard makes the result false, but the loop goes on, so each remaining
                // projector still gets its own wizard.
                all &= ok;
            }
            ReportModels();
            return all;
        }

        public bool TargetCheck(string pointFile)
        {
            ArrayList sets, sizes;
            PointSets(ReadPoints(pointFile), out sets, out sizes);
            // The output path has a fixed name in the temp folder, so every check is given the
            // same path.
            string outPath = Path.Combine(Path.GetTempPath(), "MiraTroHost-targetcheck.txt");
            double stdDev = 0, max = 0, cpk = 0;
            string targId = "";
            bool ok = _interactor.TargetCheck(_serials, _serials.Length, _serials, _serials.Length, sets, sizes,
                TargetCheckIterations, outPath, ref stdDev, ref max, ref cpk, ref targId);
            Report(ok ? string.Format(CultureInfo.InvariantCulture, "Target check: std dev {0:0.00}, max {1:0.00} at {2}, Cpk {3:0.00}; written to {4}",
                stdDev, max, targId, cpk, outPath) : "Target check failed");
            return ok;
        }

        public void ShowTransforms()
        {
            vtTransform[] xForms = null;
            if (!_interactor.GetTransforms(_serials, _serials.Length, ref xForms, true))
            {
                Report("GetTransforms failed");
                return;
            }
            // Each transform is logged against the serial at the same index in _serials.
            for (int i = 0; i < xForms.Length; i++)
                Report(string.Format(CultureInfo.InvariantCulture, "{0}: x ({1}) y ({2}) z ({3}) translation ({4})", _serials[i],
                    Text3(xForms[i].xDirection), Text3(xForms[i].yDirection), Text3(xForms[i].zDirection), Text3(xForms[i].translation)));
        }

        public bool ResetTransforms()
        {
            // Each projector gets a default-constructed vtTransform, which is what the menu and
            // the log call identity.
            vtTransform[] xForms = new vtTransform[_serials.Length];
            for (int i = 0; i < xForms.Length; i++)
                xForms[i] = new vtTransform();
            bool ok = _interactor.SetTransforms(_serials, _serials.Length, xForms, true);
            Report("Transforms reset to identity: " + ok);
            return ok;
        }

        /// <summary>A 800 x 600 rectangle round the tool origin with "MiraTro" written inside it.</summary>
        public bool AddPolygonsAndText()
        {
            ArrayList polygons = new ArrayList();
            // The fifth point repeats the first, which closes the outline. The corners at ±400 and
            // ±300 give an 800 by 600 rectangle at z = 0.
            polygons.Add(new Polygon3D(new ICoord3D[] { new Coord3D(-400, -300, 0), new Coord3D(400, -300, 0),
                new Coord3D(400, 300, 0), new Coord3D(-400, 300, 0), new Coord3D(-400, -300, 0) }));
            bool ok = _interactor.AddPolygonsToDisplayList(_serials, _serials.Length, polygons, true)
                && _interactor.AddTextToDisplayList(_serials, _serials.Length, "MiraTro", -300, -75, 80, 150, false);
            Report("Polygons and text added: " + ok + "; projected polygons: "
                + _interactor.GetProjectedPolygonsFromDisplayList(_serials, _serials.Length).Length);
            return ok;
        }

        public bool ShowTargetLocations(string pointFile)
        {
            ArrayList sets, sizes;
            PointSets(ReadPoints(pointFile), out sets, out sizes);
            bool ok = _interactor.ShowTargetLocations(_serials, _serials.Length, _serials, _serials.Length, sets, sizes, true, null);
            Report("Target locations shown: " + ok);
            return ok;
        }

        public bool ProjectMenu(string menuFile)
        {
            string selection = "";
            // With no context _serials is empty, so _serials[0] throws. The menu item's wrapper
            // then logs the exception message.
            bool ok = _interactor.ProjectMenu(_serials, _serials.Length, _serials[0], menuFile, new vtTransform(), ref selection, false);
            Report(ok ? "Menu: picked " + selection : "Menu: nothing picked");
            return ok;
        }

        /// <summary>Clips each projector at the tool's z = 0 plane, given by three points on it.</summary>
        public bool SetClippingPlane()
        {
            ArrayList planes = new ArrayList();
            // The three points (0,0,0), (1000,0,0) and (0,1000,0) lie in and span the z = 0 plane.
            // The sizes list holds their count, 3.
            planes.Add(new Coord3D[] { new Coord3D(0, 0, 0), new Coord3D(1000, 0, 0), new Coord3D(0, 1000, 0) });
            ArrayList sizes = new ArrayList();
            sizes.Add(3);
            bool all = true;
            // The same single plane is sent once for each projector. The result is false if any of
            // those calls fails, but every projector is still tried.
            foreach (string serial in _serials)
            {
                bool ok = _interactor.SetProjectorClippingPlanesWithPtSets(_serials, _serials.Length, serial, planes, sizes);
                Report(serial + ": clipping plane z = 0 set: " + ok);
                all &= ok;
            }
            return all;
        }

        /// <summary>
        /// Focuses each projector on the tool origin, at its distance in the calibrated model (0
        /// before a calibration). Returns the first code that is not success.
        /// </summary>
        public int AutoFocus()
        {
            // The result starts as success and takes the first code that is not success; later
            // codes never replace it. For example, codes success, A, B return A.
            int result = (int)ProjectionInteractor.autoFocus.success;
            foreach (string serial in _serials)
            {
                vtCalPt[] pts = null;
                vtTransform model = null;
                // The return value is not checked. If the model is not filled in, it stays null
                // and the distance becomes 0.
                _interactor.GetProjectorCalPtsAndModel(_serials, _serials.Length, serial, ref pts, ref model);
                // The distance is the length of the model's translation. For example, a
                // translation of (3000, 4000, 0) gives 5000.
                double distance = model == null ? 0 : new Coord3D(model.translation).Magnitude;
                int code = _interactor.SetProjectorAutoFocusParams(_serials, _serials.Length, serial, distance, FocusTolerance);
                double focus = 0, tolerance = 0;
                // The parameters are read back so the log shows what the projector now holds, not
                // only what was asked for.
                _interactor.GetProjectorAutoFocusParams(_serials, _serials.Length, serial, ref focus, ref tolerance);
                Report(string.Format(CultureInfo.InvariantCulture, "{0}: autofocus to {1:0.0}: {2}; focus now {3:0.0}",
                    serial, distance, (ProjectionInteractor.autoFocus)code, focus));
                if (result == (int)ProjectionInteractor.autoFocus.success)
                    result = code;
            }
            return result;
        }

        public bool RemoveContext()
        {
            // The state is cleared only when the removal succeeds. After a failure _context stays
            // set, and no new context will be created.
            bool ok = _interactor.RemoveDisplayContext(_serials, _serials.Length);
            if (ok)
            {
                // With _context back at -1, the next projector status change sets up a fresh
                // context.
                _context = -1;
                _serials = new string[0];
            }
            Report("Context removed: " + ok);
            return ok;
        }

        /// <summary>Shuts the library down once, if it was connected.</summary>
        public void ShutDown()
        {
            // If Connect failed or never ran, nothing is shut down and nothing is logged.
            if (!_connected || _shutDown)
                return;
            _shutDown = true;
            _interactor.ShutDown();
            // The state is cleared the same way RemoveContext clears it, so menu calls made
            // afterwards pass no projectors.
            _context = -1;
            _serials = new string[0];
            _projectorList.Items.Clear();
            Report("Shut down");
        }

        /// <summary>Point file: one point a line, "name X Y Z" separated by blanks; '#' lines and blank lines are skipped.</summary>
        public static vtCalPt[] ReadPoints(string file)
        {
            List<vtCalPt> points = new List<vtCalPt>();
            foreach (string line in File.ReadAllLines(file))
            {
                // Runs of blanks and tabs count as one separator, so leading and repeated blanks
                // do not create empty fields.
                string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Leading blanks are dropped before the '#' test, so a line such as "   # note" is
                // skipped too.
                if (f.Length == 0 || f[0].StartsWith("#"))
                    continue;
                // Any non-blank, non-comment line with fewer than four fields stops the whole
                // read. Fields after the fourth are ignored.
                if (f.Length < 4)
                    throw new FormatException("Point file line needs a name and X Y Z: " + line);
                // Invariant culture makes "12.5" parse with a dot whatever the machine's locale.
                points.Add(new vtCalPt(f[0], new Coord3D(double.Parse(f[1], CultureInfo.InvariantCulture),
                    double.Parse(f[2], CultureInfo.InvariantCulture), double.Parse(f[3], CultureInfo.InvariantCulture)), false, true, false));
            }
            return points.ToArray();
        }

        /// <summary>The same point set for every projector of the context.</summary>
        void PointSets(vtCalPt[] points, out ArrayList sets, out ArrayList sizes)
        {
            // There is one entry per projector, and each entry is the same array instance with its
            // length. With no context, both lists stay empty.
            sets = new ArrayList();
            sizes = new ArrayList();
            foreach (string serial in _serials)
            {
                sets.Add(points);
                sizes.Add(points.Length);
            }
        }

        void ReportModels()
        {
            foreach (string serial in _serials)
            {
                bool valid = false;
                double temperature = 0, worst = 0, onTime = 0;
                // Only the valid flag and the worst error are logged; the temperature and the
                // on-time are read and then dropped.
                _interactor.GetProjectorStatus(_serials, _serials.Length, serial, ref valid, ref temperature, ref worst, ref onTime);
                Report(string.Format(CultureInfo.InvariantCulture, "{0}: model {1}, worst error {2:0.00}", serial, valid ? "valid" : "not valid", worst));
            }
        }

        static string Text3(ICoord3D c)
        {
            // Each value gets at most three decimals, with trailing zeros dropped: 1.5 prints as
            // "1.5" and 2.0 as "2".
            return string.Format(CultureInfo.InvariantCulture, "{0:0.###}, {1:0.###}, {2:0.###}", c.X, c.Y, c.Z);
        }

        void Report(string text)
        {
            // Calls from other threads are queued to the UI thread and return at once, without
            // waiting for the line to appear.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(Report), text);
                return;
            }
            _log.Items.Add(text);
            // Setting TopIndex to the last item scrolls the log so the newest line is visible.
            _log.TopIndex = _log.Items.Count - 1;
        }

        void WithFile(string title, Action<string> job)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = title;
                // The dialog opens in the program's own folder.
                dialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
                // The job runs only when OK is chosen. Its exceptions pass up to the menu item's
                // catch, because WithFile is itself called from inside the click action.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    job(dialog.FileName);
            }
        }

        static ToolStripMenuItem Menu(string text, params ToolStripItem[] items)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(text);
            menu.DropDownItems.AddRange(items);
            return menu;
        }

        /// <summary>A menu item whose failures are written to the log.</summary>
        ToolStripMenuItem Item(string text, EventHandler onClick)
        {
            // The delegate catches any exception thrown by the action. For example, a short line
            // in a point file logs "From Point File...: Point file line needs a name and X Y Z:
            // …".
            return new ToolStripMenuItem(text, null, delegate(object sender, EventArgs e)
            {
                try
                {
                    onClick(sender, e);
                }
                catch (Exception ex)
                {
                    Report(text + ": " + ex.Message);
                }
            });
        }
    }
}
