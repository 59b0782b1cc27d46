/*
 * Drives the host's main form through its connect, calibration, autofocus, clipping-plane and
 * shutdown jobs, and checks the results against the form's Messages log and the projector object
 * it leases. xUnit builds a new instance for each test, so each test gets a fresh, unconnected
 * MainForm and calls Connect itself. Dispose shuts that form down and disposes it. The
 * manual-calibration test runs a WinForms Timer on the test thread while the form's modal wizard
 * is open. The timer's ticks find the wizard in Application.OpenForms and operate its buttons, the
 * system mouse pointer and its mouse-down handler.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MiraTro;
using MiraTroHost;
using Obratec.Coordinates;
using Obratec.CoreLaser.Lasers.ParallelProjectors;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.CoreLaser.Targets;
using Xunit;

// The host's dialogs and the other tests' simulated users share Application.OpenForms: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiraTro.Tests
{
    /// <summary>
    /// The example host's jobs, through its main form as the menu starts them (the file the menu
    /// asks for is passed in). The form connects with the network option pointed at 127.0.0.1.
    /// </summary>
    public class HostTests : IDisposable
    {
        /// <summary>
        /// The one serial leased, used to ask for a context and compared with the form's
        /// Projectors; the form's messages for this projector start with "10001:".
        /// </summary>
        static readonly string[] Serials = { "10001" };
        /// <summary>The example's point, calibration and menu files, copied beside the host.</summary>
        static readonly string Examples = Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath);
        /// <summary>
        /// Created again for every test because xUnit makes a new class instance per test.
        /// </summary>
        readonly MainForm form = new MainForm("127.0.0.1");

        public void Dispose()
        {
            // ShutDown comes before Dispose; the last test shows it may be called twice, and also
            // on a form that never connected.
            form.ShutDown();
            form.Dispose();
        }

        /// <summary>The stand-in projector, through a lease of its own.</summary>
        ParallelProjector Projector()
        {
            // LeaseLasers fills this list by reference; its first entry is a Laser3D whose Laser2D
            // is the projector. The lease counts as one more instance of the projector, which the
            // shutdown test relies on.
            ArrayList leased = new ArrayList();
            Assert.True(form.Interactor.LeaseLasers(Serials, ref leased));
            return (ParallelProjector)((Laser3D)leased[0]).Laser2D;
        }

        [Fact]
        public void StartListsTheProjectorsAndSetsUpAContext()
        {
            Assert.True(form.Connect());
            Assert.Equal(Serials, form.Projectors);
            Assert.Contains("ReadyEvent: True", form.Messages);
            string id = "";
            // The context ID asked for these serials with the value 1 is expected to be "1".
            Assert.True(form.Interactor.GetContextID(Serials, 1, ref id));
            Assert.Equal("1", id);
        }

        [Fact]
        public void CalibrationFromAPointFileFailsWithTooFewPoints()
        {
            form.Connect();
            Assert.True(form.CalibrateFromPointFile(Path.Combine(Examples, "points.txt")));

            // A GUID in the name keeps the temporary file apart from any other run's file.
            string few = Path.Combine(Path.GetTempPath(), "miratro-host-" + Guid.NewGuid() + ".txt");
            // A comment line, three points and a blank line. The expected message says all three
            // targets were located, so the calibration fails on the count alone.
            File.WriteAllLines(few, new[] { "# three points", "A -800 -600 0", "B 900 -500 50", "", "C 700 650 -40" });
            try
            {
                Assert.False(form.CalibrateFromPointFile(few));
            }
            finally
            {
                // Deleted in finally so the file goes away even when the assertion fails.
                File.Delete(few);
            }
            Assert.Contains(form.Messages, m => m.StartsWith("10001: not calibrated: ") && m.Contains("3 of 3 targets located"));
        }

        [Fact]
        public void CalibrationFileOfTheExampleCalibrates()
        {
            form.Connect();
            Assert.True(form.CalibrateFromCalibrationFile(Path.Combine(Examples, "calibration.txt")));
            Assert.Contains(form.Messages, m => m.StartsWith("10001: model valid"));
        }

        [Fact]
        public void ManualWizardLocatesFourTargetsWithTheMouseCursor()
        {
            form.Connect();
            ParallelProjector projector = Projector();
            // OnMouseDown is protected, so it is reached by reflection to deliver a click without
            // pressing a real mouse button.
            MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
            int located = 0, ticks = 0;
            double farthestStart = 0;
            // Application.DoEvents inside the tick pumps messages and can run another Tick; busy
            // keeps a second tick from starting while one is moving the pointer.
            bool busy = false;
            using (Timer user = new Timer())
            {
                // Plays the user: >>, moves the pointer until the projected cursor is on the
                // target, clicks; four times.
                user.Interval = 100;
                user.Tick += delegate
                {
                    // The last matching form in OpenForms is taken as the wizard.
                    GuideUserManualCal wizard = null;
                    foreach (Form f in Application.OpenForms)
                        wizard = f as GuideUserManualCal ?? wizard;
                    // After 300 ticks of 100 ms (about 30 s) the wizard is closed, so
                    // ManualCalibration returns and the assertions report the failure instead of
                    // the test hanging.
                    if (++ticks > 300 && wizard != null)
                        wizard.Close();
                    if (busy || wizard == null || !wizard.Visible || located >= 4)
                        return;
                    busy = true;
                    int speed = 0;
                    foreach (Control c in wizard.Controls)
                    {
                        // Pressing >> moves the wizard to its next target, and the TrackBar's
                        // value is read as the number of galvo units moved for each pixel of
                        // pointer motion.
                        if (c is Button && c.Text == ">>")
                            ((Button)c).PerformClick();
                        if (c is TrackBar)
                            speed = ((TrackBar)c).Value;
                    }
                    Point home = Control.MousePosition;
                    ILaserTarget target = projector.Targets[located];
                    // A galvo location with magnitude under 100 is taken as unset, and the
                    // wizard's cursor is then expected to start at 16384, 16384.
                    ICoord2D start = target.GalvoLocation.Magnitude < 100 ? new Coord2D(16384, 16384) : target.GalvoLocation;
                    ICoord2D truth = projector.SimulatedGalvo(target.ToolLocation);
                    // This keeps the largest per-axis galvo distance the cursor had to travel. It
                    // is later checked against SearchBoxRadius, so that at least one target lay
                    // outside the search box.
                    farthestStart = Math.Max(farthestStart, Math.Max(Math.Abs(truth.X - start.X), Math.Abs(truth.Y - start.Y)));
                    // The galvo offset is converted to pointer pixels. For example, an offset of
                    // 3000 at speed 10 becomes 300 pixels, moved as three steps of 100.
                    int dx = (int)Math.Round((truth.X - start.X) / speed), dy = (int)Math.Round((truth.Y - start.Y) / speed);
                    while (dx != 0 || dy != 0)
                    {
                        // Each step is clamped to ±100 pixels from home.
                        int sx = Math.Max(-100, Math.Min(100, dx)), sy = Math.Max(-100, Math.Min(100, dy));
                        Cursor.Position = new Point(home.X + sx, home.Y + sy);
                        // The wizard moves its cursor and puts the pointer back.
                        for (int i = 0; i < 500 && Control.MousePosition != home; i++)
                        {
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(1);
                        }
                        // Only the distance actually sent is taken off, so the loop ends when both
                        // remainders reach zero.
                        dx -= sx;
                        dy -= sy;
                    }
                    located++;
                    // A left click at the home position, sent straight to the wizard's handler,
                    // accepts the cursor as the target's location.
                    onMouseDown.Invoke(wizard, new object[] { new MouseEventArgs(MouseButtons.Left, 1, home.X, home.Y, 0) });
                    busy = false;
                };
                // The timer must start before ManualCalibration, which blocks in the wizard's
                // modal loop; that loop keeps delivering Tick messages.
                user.Start();
                Assert.True(form.ManualCalibration(Path.Combine(Examples, "points.txt")));
            }
            Assert.Equal(4, located);
            Assert.True(farthestStart > projector.SearchBoxRadius);
            Assert.Contains("10001: manual calibration succeeded", form.Messages);
            Assert.True(projector.Model.Valid);
            // The calibrated model's worst error must lie between 0 and 5.
            Assert.InRange(projector.Model.WorstError, 0.0, 5.0);
        }

        [Fact]
        public void ClippingPlaneAndAutofocusReturnTheirCodes()
        {
            form.Connect();
            Assert.True(form.SetClippingPlane());

            // Before a calibration the tool's distance is unknown (0): below the focus range.
            Assert.Equal((int)ProjectionInteractor.autoFocus.outOfRange, form.AutoFocus());
            Assert.True(form.CalibrateFromPointFile(Path.Combine(Examples, "points.txt")));
            Assert.Equal((int)ProjectionInteractor.autoFocus.success, form.AutoFocus());
            double focus = 0, tolerance = 0;
            // The autofocus parameters for context 1 and projector 10001 come back through ref
            // arguments, with a focus distance expected within 20 of 3000.
            Assert.Equal((int)ProjectionInteractor.autoFocus.success,
                form.Interactor.GetProjectorAutoFocusParams(Serials, 1, "10001", ref focus, ref tolerance));
            Assert.InRange(focus, 2980.0, 3020.0);
        }

        [Fact]
        public void ShutDownGivesTheProjectorBackAndClosesThePort()
        {
            // Before a connection there is nothing to shut down.
            using (MainForm unconnected = new MainForm(""))
                unconnected.ShutDown();

            form.Connect();
            ParallelProjector projector = Projector();
            // Two instances: the form's own, and the one added by the lease in Projector().
            Assert.Equal(2, projector.Instances);
            form.ShutDown();
            // The second ShutDown must change nothing; the instance count is still 1 afterwards.
            form.ShutDown();
            Assert.Equal(1, projector.Instances);
            Assert.False(projector.Connection.IsOpen);
            Assert.Empty(form.Projectors);
            Assert.Contains("Shut down", form.Messages);
        }
    }
}
