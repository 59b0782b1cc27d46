/*
 * Drives ProjectionInteractor end to end against one simulated parallel-port projector with serial
 * 10001. Most tests connect the laser manager, add display context "1" over that projector and set
 * it up, and then drive calibration, drift checks, display lists, target checks or projected menus
 * through the interactor's public calls. Calibration tests give the simulated projector a known
 * pose, feed it targets from CalPoints, and compare the fitted model with the galvo angles the
 * pose really produces. Dialog tests start a Windows Forms timer that clicks through the forms the
 * interactor opens modally, so that the blocking call can return.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using MiraTro;
using Obratec.Coordinates;
using Obratec.CoreLaser.Lasers.ParallelProjectors;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser.Projection.Projection3D;
using Xunit;

namespace MiraTro.Tests
{
    /// <summary>
    /// Runs ProjectionInteractor against the framework's projector stand-in: one parallel-port projector,
    /// serial 10001, that finds targets where its simulated pose puts them.
    /// </summary>
    public class ProjectionInteractorTests : IDisposable
    {
        /// <summary>
        /// The one projector serial; every context call here passes this array as its projector
        /// set, with 1 as the count.
        /// </summary>
        static readonly string[] Serials = { "10001" };
        /// <summary>
        /// xUnit builds a new instance for each fact, so each test starts from a fresh interactor
        /// that is not yet connected.
        /// </summary>
        readonly ProjectionInteractor pi = new ProjectionInteractor();

        /// <summary>
        /// Runs after each fact, including ones that failed part way through.
        /// </summary>
        public void Dispose()
        {
            // Hands back the leases this interactor holds, as
            // ShutDownGivesBackTheLeasesOfAllAvailableProjectors checks.
            pi.ShutDown();
        }

        /// <summary>Connects, adds context "1" over the projector and sets it up.</summary>
        Laser3D ConnectAndSetUp()
        {
            Assert.True(pi.ConnectLaserManager(false));
            // The first context added to a fresh interactor is expected at index 0, which
            // SetupDisplayContext then takes.
            int idx = pi.AddDisplayContext(Serials, "1", 1, false, new string[0], 0, new string[0], 0);
            Assert.Equal(0, idx);
            Assert.True(pi.SetupDisplayContext(idx));
            // A second lease of the same projector (the context raised its user limit) reaches the stand-in.
            ArrayList leased = new ArrayList();
            Assert.True(pi.LeaseLasers(Serials, ref leased));
            // LeaseLasers fills the list through its ref argument; its first entry is the Laser3D
            // whose Laser2D the tests cast to ParallelProjector.
            return (Laser3D)leased[0];
        }

        /// <summary>A projector 3200 units from the tool origin, tilted and turned.</summary>
        static Transform TruePose()
        {
            // The Z of 3200 in the translation is what the calibration test later checks the
            // fitted translation against, within 20.
            return new Transform(new Coord3D(150, -250, 3200), new Coord3D(Math.PI + 0.2, 0.15, 0.3));
        }

        /// <summary>
        /// Returns the first count of six fixed targets, so a count above 6 throws
        /// IndexOutOfRangeException on p[i].
        /// </summary>
        static vtCalPt[] CalPoints(int count)
        {
            ICoord3D[] p = {
                new Coord3D(-800, -600, 0), new Coord3D(900, -500, 50), new Coord3D(700, 650, -40),
                new Coord3D(-750, 700, 120), new Coord3D(0, 0, 300), new Coord3D(300, -100, -200) };
            vtCalPt[] pts = new vtCalPt[count];
            // Names run T1, T2 and so on, the prefix that TargetCheck's reported target id must
            // start with.
            for (int i = 0; i < count; i++)
                pts[i] = new vtCalPt("T" + (i + 1), p[i], false, true, false);
            return pts;
        }

        [Fact]
        public void ShutDownGivesBackTheLeasesOfAllAvailableProjectors()
        {
            // Before a connection there is nothing to shut down.
            new ProjectionInteractor().ShutDown();

            // ConnectAndSetUp has already taken its leases by now, so nLeases is the count after
            // connection, setup and LeaseLasers.
            ParallelProjector projector = (ParallelProjector)ConnectAndSetUp().Laser2D;
            int nLeases = projector.Instances;
            Assert.True(pi.LeaseAllAvailableProjectors());
            // Leasing all available projectors adds exactly one lease to the single projector.
            Assert.Equal(nLeases + 1, projector.Instances);

            pi.ShutDown();

            // ShutDown gives back one more lease than LeaseAllAvailableProjectors added, so it
            // also releases one taken earlier. For example, 2 leases before, 3 after leasing all,
            // 1 after shutdown.
            Assert.Equal(nLeases - 1, projector.Instances);
        }

        [Fact]
        public void ContextIsMadeAndSetUp()
        {
            // The handlers keep the last value raised; -1 and false show whether the events fired
            // at all.
            int statusCount = -1;
            bool ready = false;
            pi.OnProjectionStatusChange += delegate(int n) { statusCount = n; };
            pi.ReadyEvent += delegate(bool r) { ready = r; };

            Assert.True(pi.ConnectLaserManager(false));
            // The status event must already have been raised with 1 before ConnectAndSetUp-style
            // setup starts.
            Assert.Equal(1, statusCount);
            Assert.Equal(Serials, pi.GetAvailableProjectors());

            int idx = pi.AddDisplayContext(Serials, "1", 1, true, Serials, 1, new string[0], 0);
            Assert.True(pi.SetupDisplayContext(idx));
            // ReadyEvent must have fired with true by the time setup returns.
            Assert.True(ready);

            string id = "", frame = "";
            // The context is found by projector set and count, and the id returned is the name
            // passed to AddDisplayContext.
            Assert.True(pi.GetContextID(Serials, 1, ref id));
            Assert.Equal("1", id);
            Assert.Equal(Serials, pi.GetProjectorNamesFromProjSet(idx));
            Assert.True(pi.GetProjectorParentFrameName("1", "10001", ref frame));
            Assert.Equal("WORLD", frame);
            // An index past the only context and an unknown serial are both refused with false
            // rather than an exception.
            Assert.False(pi.SetupDisplayContext(idx + 1));
            Assert.False(pi.GetContextID(new[] { "99999" }, 1, ref id));
        }

        [Fact]
        public void CalibrationFromPointsRecoversToolToGalvoMap()
        {
            Laser3D laser = ConnectAndSetUp();
            ParallelProjector projector = (ParallelProjector)laser.Laser2D;
            // The pose is set before calibration, so the simulated projector finds each target
            // where this pose places it.
            projector.SimulatedPose = TruePose();

            // Four targets, the fewest a calibration takes.
            Assert.True(pi.CalibrateProjectorsUsingPts(Serials, 1, CalPoints(4), 4));

            bool valid = false;
            // The seeds lie outside the ranges asserted below; for example, worst = -1 fails
            // InRange(0, 5) if the call never writes it.
            double temperature = 0, worst = -1, onTime = -1;
            Assert.True(pi.GetProjectorStatus(Serials, 1, "10001", ref valid, ref temperature, ref worst, ref onTime));
            Assert.True(valid);
            // The worst calibration residual must be between 0 and 5.
            Assert.InRange(worst, 0.0, 5.0);

            // Points the calibration never saw land where the projector really sends the beam.
            ICoord3D[] check = { new Coord3D(-400, 300, 80), new Coord3D(600, 200, -150), new Coord3D(100, -700, 20) };
            foreach (ICoord3D p in check)
            {
                // The galvo angles the simulated pose really gives for a point the calibration
                // never used.
                ICoord2D truth = projector.SimulatedGalvo(p);
                ICoord2D model = laser.Model.ToolToGalvo(p);
                // The fitted model must agree with the true pose to within 3 in each galvo axis.
                Assert.InRange(model.X - truth.X, -3.0, 3.0);
                Assert.InRange(model.Y - truth.Y, -3.0, 3.0);
            }

            vtCalPt[] pts = null;
            vtTransform xform = null;
            Assert.True(pi.GetProjectorCalPtsAndModel(Serials, 1, "10001", ref pts, ref xform));
            // All four points given are kept, and the fitted translation Z lies within 20 of the
            // true 3200.
            Assert.Equal(4, pts.Length);
            Assert.InRange(xform.translation.Z - 3200, -20.0, 20.0);
        }

        [Fact]
        public void DriftIntervalsSetAfterSetupRecalibrateAMovedProjector()
        {
            ParallelProjector projector = (ParallelProjector)ConnectAndSetUp().Laser2D;
            projector.SimulatedPose = TruePose();
            vtCalPt[] pts = CalPoints(6);
            // Only the sixth target carries the drift flag.
            pts[5].driftPt = true;
            Assert.True(pi.CalibrateProjectorsUsingPts(Serials, 1, pts, 6));
            System.Threading.ManualResetEvent sent = new System.Threading.ManualResetEvent(false);
            // The handler may run on another thread; the ManualResetEvent lets the test thread
            // block on it with a timeout.
            pi.OnCalPtsSent += delegate(double c, double p) { sent.Set(); };

            // Moved 5 units; the checks start only with the intervals given now.
            projector.SimulatedPose = new Transform(new Coord3D(155, -250, 3200), new Coord3D(Math.PI + 0.2, 0.15, 0.3));
            // With intervals of 1 and 1, the 5-unit move must raise OnCalPtsSent within 5000 ms.
            Assert.True(pi.SetContextDriftIntervals(Serials, 1, 1, 1));
            Assert.True(sent.WaitOne(5000));

            // Intervals of 0 and 0 stop the checks. After the event is reset and the projector is
            // moved back, no OnCalPtsSent may arrive for 2500 ms.
            Assert.True(pi.SetContextDriftIntervals(Serials, 1, 0, 0));
            sent.Reset();
            projector.SimulatedPose = TruePose();
            Assert.False(sent.WaitOne(2500));
        }

        [Fact]
        public void CalibrationFailsWithTooFewTargetsFound()
        {
            Laser3D laser = ConnectAndSetUp();
            // Five targets, of which the last two are replaced next.
            vtCalPt[] pts = CalPoints(5);
            // Two targets lie behind the projector, so only three can be found.
            pts[3] = new vtCalPt("Behind1", new Coord3D(0, 0, 4000), false, true, false);
            pts[4] = new vtCalPt("Behind2", new Coord3D(100, 0, 4500), false, true, false);

            // With three targets found and four needed, calibration returns false.
            Assert.False(pi.CalibrateProjectorsUsingPts(Serials, 1, pts, 5));
            // valid is seeded true, so the false read afterwards must come from
            // GetProjectorModelState.
            bool valid = true;
            Assert.True(pi.GetProjectorModelState(Serials, 1, "10001", ref valid));
            Assert.False(valid);
        }

        [Fact]
        public void PolygonsAddedComeBackOnceTheProjectorIsCalibrated()
        {
            Laser3D laser = ConnectAndSetUp();
            double doneContext = -1;
            // Records the context id that the display-list update reports as done; -1 means it has
            // not fired yet.
            pi.OnProjectionDone += delegate(double id) { doneContext = id; };
            ArrayList polys = new ArrayList();
            polys.Add(new Polygon3D(new ICoord3D[] { new Coord3D(0, 0, 0), new Coord3D(100, 0, 0), new Coord3D(100, 100, 0) }));
            polys.Add(new Polygon3D(new ICoord3D[] { new Coord3D(-200, 50, 10), new Coord3D(-100, 50, 10) }));

            // Without a calibrated model no projector takes them.
            Assert.True(pi.AddPolygonsToDisplayList(Serials, 1, polys, true));
            // Adding succeeds, yet nothing is projected, and OnProjectionDone still reports
            // context 1.
            Assert.Empty(pi.GetProjectedPolygonsFromDisplayList(Serials, 1));
            Assert.Equal(1.0, doneContext);

            // Calibrating with six targets lets the projector take the list it already holds, so
            // both polygons added earlier come back.
            Assert.True(pi.CalibrateProjectorsUsingPts(Serials, 1, CalPoints(6), 6));
            IPolygon3D[] back = pi.GetProjectedPolygonsFromDisplayList(Serials, 1);
            Assert.Equal(2, back.Length);
            Assert.Contains(polys[0], back);
            Assert.Contains(polys[1], back);

            // Text becomes outline polygons in the same display list.
            Assert.True(pi.AddTextToDisplayList(Serials, 1, "OK", -300, -300, 60, 100, false));
            // More than the two polygons are now listed, so the text added at least one outline.
            Assert.True(pi.GetProjectedPolygonsFromDisplayList(Serials, 1).Length > 2);

            // After ClearAllProjection the display list of context 1 is empty.
            Assert.True(pi.ClearAllProjection());
            Assert.Empty(pi.GetProjectedPolygonsFromDisplayList(Serials, 1));
        }

        [Fact]
        public void TargetCheckWritesRepeatabilityStatistics()
        {
            ConnectAndSetUp();
            // The projector is calibrated with five targets; the check then uses a set of the
            // first four.
            Assert.True(pi.CalibrateProjectorsUsingPts(Serials, 1, CalPoints(5), 5));
            // A unique temporary file per run; the finally block deletes it even when an assertion
            // fails.
            string file = Path.Combine(Path.GetTempPath(), "miratro-targetcheck-" + Guid.NewGuid() + ".txt");
            ArrayList sets = new ArrayList();
            sets.Add(CalPoints(4));
            ArrayList sizes = new ArrayList();
            sizes.Add(4);
            double stdDev = -1, max = -1, cpk = 0;
            string targId = "";
            try
            {
                Assert.True(pi.TargetCheck(Serials, 1, Serials, 1, sets, sizes, 5, file, ref stdDev, ref max, ref cpk, ref targId));
                string[] lines = File.ReadAllLines(file);
                // Each row for the projector starts with its serial and a tab. The 5 passed to
                // TargetCheck times the 4 targets gives the 20 rows required.
                Assert.Equal(20, Array.FindAll(lines, l => l.StartsWith("10001\t")).Length);
                Assert.Contains(lines, l => l.StartsWith("Cpk\t"));
            }
            finally
            {
                File.Delete(file);
            }
            // The spread must be positive, the maximum must lie between the standard deviation and
            // 10, and Cpk must be above 1.
            Assert.True(stdDev > 0);
            Assert.InRange(max, stdDev, 10.0);
            Assert.StartsWith("T", targId);
            Assert.True(cpk > 1.0);
        }
    
        /// <summary>
        /// Plays the user: every 100 ms the topmost visible form gets the list item to pick (by index) and
        /// the radio buttons, check boxes and buttons to press (by text) that choose() names for it. Clicks
        /// are posted, so the tick returns before the dialogs they open run their own loops. After 30 s
        /// every form is closed.
        /// </summary>
        static Timer PlayUser(Func<Form, object[]> choose)
        {
            int ticks = 0;
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // Application.OpenForms holds the forms in the order they were opened. After the
                // reverse, open[0] is the newest, which is taken as the top dialog.
                Form[] open = new Form[Application.OpenForms.Count];
                ((ICollection)Application.OpenForms).CopyTo(open, 0);
                Array.Reverse(open);
                // 300 ticks of 100 ms make the 30 s limit. Closing every form ends any modal loop,
                // so a stuck call returns and the test fails instead of hanging.
                if (++ticks > 300)
                {
                    foreach (Form f in open) f.Close();
                    return;
                }
                // Waits while nothing is open or the newest form is not yet shown.
                if (open.Length == 0 || !open[0].Visible)
                    return;
                Form top = open[0];
                object[] actions = choose(top);
                // Only the form's direct children are matched; controls inside panels or group
                // boxes are not reached.
                foreach (Control c in top.Controls)
                {
                    foreach (object action in actions)
                    {
                        // An int picks a ListView item by index, and it throws if the index is
                        // past the items.
                        if (action is int && c is ListView)
                            ((ListView)c).Items[(int)action].Selected = true;
                        if (c is RadioButton && Equals(action, c.Text))
                            ((RadioButton)c).Checked = true;
                        if (c is CheckBox && Equals(action, c.Text))
                            ((CheckBox)c).Checked = true;
                        if (c is Button && Equals(action, c.Text))
                            top.BeginInvoke(new MethodInvoker(((Button)c).PerformClick));
                    }
                }
            };
            // The caller disposes the returned timer, which stops the ticks once the blocking call
            // has returned.
            timer.Start();
            return timer;
        }

        [Fact]
        public void MenuFileChoiceMadeInTheDialogComesBack()
        {
            ConnectAndSetUp();
            string file = Path.Combine(Path.GetTempPath(), "miratro-menu-" + Guid.NewGuid() + ".txt");
            // The dialog must drop the comment line and the blank line, leaving Accept at index 0
            // and Reject at index 1, so picking item 1 returns Reject.
            File.WriteAllLines(file, new[] { "# choices", "Accept", "", "Reject" });
            string selection = null;
            using (PlayUser(f => new object[] { 1, "Select And Close" }))
            {
                // ProjectMenu blocks in the dialog until PlayUser selects item 1 and presses
                // Select And Close.
                Assert.True(pi.ProjectMenu(Serials, 1, "10001", file, new vtTransform(), ref selection, true));
            }
            File.Delete(file);
            Assert.Equal("Reject", selection);
        }

        [Fact]
        public void MenuDialogClosedByItsCloseBoxLetsGoOfTheMenu()
        {
            Menu2D menu = new Menu2D();
            Projected2DMenuForm shown = null;
            string choice = null;
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                // Closes the first visible menu form, as its close box would, and keeps it so the
                // test can inspect it afterwards.
                timer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms)
                        if (f is Projected2DMenuForm && f.Visible)
                        {
                            shown = (Projected2DMenuForm)f;
                            f.Close();
                            break;
                        }
                };
                timer.Start();
                // Closing the dialog without a choice makes Project2DMenu return false.
                Assert.False(new ProjectorSet(pi).Project2DMenu(menu, "Choices", ref choice));
            }
            // A choice made at the projector afterwards no longer reaches the closed dialog.
            menu.Select("Accept");
            Assert.Equal("", shown.selection);
        }

        /// <summary>Loads six calibration targets; the search box covers the field, so each is found from the wizard's start.</summary>
        Laser3D SetUpForManualCalibration()
        {
            Laser3D laser = ConnectAndSetUp();
            ArrayList sets = new ArrayList();
            sets.Add(CalPoints(6));
            ArrayList sizes = new ArrayList();
            sizes.Add(6);
            // sets holds one array of six targets and sizes holds its count, one entry for each
            // set.
            Assert.True(pi.SetCalAndDriftTargets(Serials, 1, Serials, 1, sets, sizes));
            Assert.True(pi.SetContextTargetSearchParameters(Serials, 1, 65536, 3000));
            return laser;
        }

        [Fact]
        public void GuidedManualCalibrationInTrackingModeCalibrates()
        {
            Laser3D laser = SetUpForManualCalibration();
            bool save = true;
            // Tracking, >> for each target, Yes on each projected Yes/No/Retry menu.
            using (PlayUser(f => f is Projected2DMenuForm ? new object[] { 0, "Select And Close" } : new object[] { "Tracking", ">>" }))
            {
                // Blocks in the calibration form until PlayUser's clicks finish it.
                Assert.True(pi.PopManualCalibrationForm(Serials, 1, "10001", ref save));
            }
            // save was seeded true, and this path sets it to false.
            Assert.False(save);
            Assert.True(laser.Model.Valid);
            Assert.InRange(laser.Model.WorstError, 0.0, 5.0);
        }

        [Fact]
        public void AdvancedManualTargetLocationCalibratesAndClosesTheGuide()
        {
            Laser3D laser = SetUpForManualCalibration();
            bool save = false;
            // In ManualTargetLocation it ticks the save box and presses Calibrate; on any other
            // form it presses Advanced to get there.
            using (PlayUser(f => f is ManualTargetLocation ? new object[] { "Save calibration points", "Calibrate" } : new object[] { "Advanced" }))
            {
                Assert.True(pi.PopManualCalibrationForm(Serials, 1, "10001", ref save));
            }
            // Ticking Save calibration points comes back as save = true, though it was seeded
            // false.
            Assert.True(save);
            Assert.True(laser.Model.Valid);
        }
    }
}
