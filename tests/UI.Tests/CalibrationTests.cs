/*
 * Works the calibration wizard page by page with scripted steps against a simulated instrument
 * whose scene CalFixture builds: a trihedral and eight balls as each turned inner view and the
 * outer station see them, plus fixed pointing errors. The tests check that quick and full
 * calibrations measure every target and fit parameters equal to those errors, that parameter files
 * parse, that a raw data log re-imports to the same views, and that retry, skip and restart act on
 * the right target. W builds the steps, each returning false until its page or dialog is ready.
 * They are handed in order to Ui.Drive with the call that opens the form. The fixture is shared by
 * the class's tests, so RunQuick's results are made once and reused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;
using Ralronix.CLR.UI.ClrCtrls;
using Xunit;
using Step = System.Func<Ralronix.CLR.UI.ClrCtrls.CalibrationForm, bool>;

namespace UI.Tests
{
    /// <summary>
    /// A rig of a trihedral and eight balls. The stand-in's scene holds it as each inner view sees
    /// it (turned 40 degrees a view for quick, 30 for angle calibration) and as the outer station
    /// sees it, and gives the instrument pointing errors. The drive file: the trihedral (nominal
    /// 0 0 0), the balls front sight, then back sight, in the trihedral's frame, which is tilted
    /// about x so that no view reaches the singular beta of +-90 degrees.
    /// </summary>
    public class CalFixture : Fixture
    {
        /// <summary>
        /// Row 0 is the trihedral and rows 1 to 8 are the balls, matching index i in Scene,
        /// DriveFile and Outer.
        /// </summary>
        static readonly double[,] s_Targets = // az, el (deg), range (m) in the first view
        {
            { -157.5, 0, 3.0 }, { 10, 25, 2.5 }, { -170, 5, 2.8 }, { 100, -10, 2.0 }, { -80, 15, 2.2 },
            { 20, 40, 1.5 }, { 60, 20, 4.0 }, { -125, 35, 3.0 }, { -40, -15, 5.0 },
        };
        /// <summary>
        /// The keys match the lowercased first word of a fitted parameter line, so
        /// AssertFindsTheErrors can look them up. Scene writes each key as an Error line.
        /// </summary>
        public static readonly Dictionary<string, double> Errors = new Dictionary<string, double>
            { { "a1", 1.5e-4 }, { "a2", -1.0e-4 }, { "a3", 0.8e-4 }, { "ax", 1.2e-4 }, { "ay", -0.9e-4 } };
        /// <summary>
        /// Tilt about x in radians, about 17 degrees. Scene uses it for the trihedral's
        /// orientation, and DriveFile uses it to rotate the ball coordinates into the trihedral's
        /// frame.
        /// </summary>
        const double c_rTilt = 0.3;
        public const int Balls = 8;
        /// <summary>
        /// Filled by RunQuick; a null Quick means the quick run has not happened yet.
        /// </summary>
        public CalibrationData Quick;
        public string QuickLog, QuickParams, QuickReport;

        public CalFixture() : base(Scene())
        {
            Connect();
        }

        /// <summary>
        /// Turning a view by rTurn degrees subtracts it from the azimuth; degrees become radians,
        /// and the range stays in metres. For example, target 1 with rTurn 40 has az 10 - 40 = -30
        /// degrees, about -0.5236 rad.
        /// </summary>
        public static AzElRange Aer(int i, double rTurn)
        {
            return new AzElRange((s_Targets[i, 0] - rTurn) * Math.PI / 180, s_Targets[i, 1] * Math.PI / 180, s_Targets[i, 2]);
        }

        /// <summary>Target i seen from the outer station at (6, -1, 0).</summary>
        public static AzElRange Outer(int i)
        {
            // Shifts the first-view point by (-6, +1, 0) to express it from the station at (6, -1,
            // 0), then converts it back to az, el and range.
            AsiPoint3D p = Aer(i, 0).ToAsiPoint3D();
            return new AzElRange(new AsiPoint3D(p.X - 6, p.Y + 1, p.Z));
        }

        static string N(double d)
        {
            // The round-trip format with the invariant culture writes doubles that parse back
            // exactly, whatever the machine's culture.
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        static string Scene()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, double> err in Errors)
                sb.AppendFormat("Error {0} {1}\n", err.Key, N(err.Value));
            AsiRotationMatrix tilt = new AsiRotationMatrix(), m = new AsiRotationMatrix();
            tilt.Set(c_rTilt, 0, 0);
            // The turns are the multiples of 40 and of 30 degrees below 360. 0, 120 and 240 are
            // shared, so Distinct leaves 9 + 12 - 3 = 18 views, and the -1 appended marks the
            // outer station.
            foreach (int nDeg in new[] { 9, 12 }.SelectMany(n => Enumerable.Range(0, n).Select(k => k * 360 / n)).Distinct().Concat(new[] { -1 }))
            {
                // Max clamps the outer marker -1 to 0, so the outer trihedral's rotation is the
                // tilt alone.
                m.Set(0, -Math.Max(nDeg, 0) * Math.PI / 180, 0);
                AsiRotationMatrix r = m.Multiply(tilt);
                // Runs to Balls inclusive: index 0 is the trihedral line, with alpha, beta and
                // gamma of r appended, and indices 1 to 8 are the balls.
                for (int i = 0; i <= Balls; i++)
                {
                    // A negative turn selects the outer station's view of the target; any other
                    // value selects the inner view turned by that many degrees.
                    AsiPoint3D p = (nDeg < 0 ? Outer(i) : Aer(i, nDeg)).ToAsiPoint3D();
                    sb.AppendFormat("{0} {1} {2} {3}{4}\n", i == 0 ? "T Trihedral" : "B ToolingBall", N(p.X), N(p.Y), N(p.Z),
                        i == 0 ? " " + N(r.Alpha) + " " + N(r.Beta) + " " + N(r.Gamma) : "");
                }
            }
            return sb.ToString();
        }

        /// <summary>Writes the drive file; ball nShift gets its nominal X moved by rShift.</summary>
        public string DriveFile(string strName, int nShift = 0, double rShift = 0)
        {
            // Ball positions are written relative to the trihedral, which is target 0 of the first
            // view.
            AsiPoint3D t = Aer(0, 0).ToAsiPoint3D();
            double ca = Math.Cos(c_rTilt), sa = Math.Sin(c_rTilt);
            // A header line, then the trihedral at its nominal origin in the front sight.
            StringBuilder sb = new StringBuilder("# name type x y z radius sight\nT Trihedral 0 0 0 0 F\n");
            // Every ball is written twice, all front sights first and then all back sights, which
            // gives 16 ball lines.
            foreach (string strSight in new[] { "F", "B" })
                for (int i = 1; i <= Balls; i++)
                {
                    AsiPoint3D p = Aer(i, 0).ToAsiPoint3D();
                    double y = p.Y - t.Y, z = p.Z - t.Z;
                    // (y, z) is rotated by the tilt: y' = cos·y - sin·z, z' = sin·y + cos·z. x is
                    // only shifted, with rShift added to ball nShift. The default nShift of 0
                    // matches no ball, because balls start at 1.
                    sb.AppendFormat("B{0} ToolingBall {1} {2} {3} 0.02 {4}\n", i, N(p.X - t.X + (i == nShift ? rShift : 0)), N(ca * y - sa * z), N(sa * y + ca * z), strSight);
                }
            string strFile = Path.Combine(Dir, strName);
            File.WriteAllText(strFile, sb.ToString());
            return strFile;
        }

        public void Aim(AzElRange aer, bool bBack = false)
        {
            // A back-sight aim flips the az, el and range before positioning, and any controller
            // error fails the test.
            AzElRange a = bBack ? aer.Flip() : aer;
            Assert.Equal(ClrError.NoError, Controller.SetPositionBlock(a.Range, a.Az, a.El));
        }

        /// <summary>One quick calibration as the host opens it, for the tests that use its files.</summary>
        public void RunQuick()
        {
            // Runs at most once per fixture; later callers reuse Quick and its files.
            if (Quick != null)
                return;
            QuickParams = Path.Combine(Dir, "quick-params.txt");
            QuickLog = Path.Combine(Dir, "quick-raw.txt");
            string strDrive = DriveFile("quick-drive.txt");
            // The run starts aimed at the trihedral in the first view.
            Aim(Aer(0, 0));
            // A null type leaves the wizard's own choice for the quick form.
            List<Step> steps = new List<Step> { f => W.Settings(f, null, strDrive, QuickParams, QuickLog) };
            steps.AddRange(W.Checks(this));
            // Nine inner views, one for each 40-degree turn in the scene.
            for (int v = 1; v <= 9; v++)
                steps.AddRange(W.Measure("Inner View " + v));
            // The measurements page is left with Next once the last view is done.
            steps.Add(W.Next);
            steps.AddRange(W.Calculate(this));
            // Data and report are captured while the form is still open, before the steps end.
            steps.Add(f => { Quick = f.Data; QuickReport = string.Join("\n", W.Ctrl<TextBox>(f, "txtReport").Lines); return true; });
            Ui.Drive<CalibrationForm>(() => UI.ShowQuickCalModal(), steps.ToArray());
        }
    }

    /// <summary>Steps that work the wizard as a user does; clicks wait for the current event to end.</summary>
    static class W
    {
        /// <summary>
        /// The verdict text of the last Calculate run. It is static, so it holds whatever the most
        /// recent test wrote.
        /// </summary>
        public static string Result;

        public static T Ctrl<T>(CalibrationForm f, string strField)
        {
            return Ui.Get<T>(Ui.Get<CalTreeNode>(f, "_ctnActive").CalCtrl, strField);
        }

        public static bool On(CalibrationForm f, string strPage)
        {
            // The ?. makes this false while no page is active, instead of throwing.
            return Ui.Get<CalTreeNode>(f, "_ctnActive")?.Text == strPage;
        }

        public static bool Click(Control c, Action click)
        {
            // BeginInvoke queues the click on the control's thread and returns at once, so a step
            // never waits for modal work the click starts.
            c.BeginInvoke((MethodInvoker)delegate { click(); });
            return true;
        }

        public static bool Next(CalibrationForm f)
        {
            return Click(f, Ui.Get<Button>(f, "btnNext").PerformClick);
        }

        /// <summary>Answers the open message box (Yes to the warning about the checks, else OK); its text or null.</summary>
        public static string Box()
        {
            // Only a visible MessageBoxForm counts; when none is showing the result is null.
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(b => b.GetType().Name == "MessageBoxForm" && b.Visible);
            if (box == null)
                return null;
            string strText = Ui.Get<string>(box, "msgbox_text");
            // & mnemonics are stripped from the button texts before they are compared. First
            // throws if the expected Yes or OK button is missing.
            Ui.Get<Button[]>(box, "buttons").First(b => b != null && b.Text.Replace("&", "") == (Warning(strText) ? "Yes" : "OK")).PerformClick();
            return strText;
        }

        static bool Warning(string strBox)
        {
            // A box about the self test is the warning that gets Yes, and Measured does not treat
            // it as an error.
            return strBox != null && strBox.Contains("self test");
        }

        public static bool Failed(CalibrationForm f)
        {
            // True only when the open box starts with "Measurement error: "; the box is answered
            // either way.
            return Box()?.StartsWith("Measurement error: ") == true;
        }

        /// <summary>Once the error buttons show, prepares and clicks one.</summary>
        public static bool Resolve(CalibrationForm f, string strButton, Action prepare = null)
        {
            Button btn = Ctrl<Button>(f, strButton);
            // Waits while the button is hidden or disabled. prepare then runs just before the
            // queued click, for example to re-aim for a retry.
            if (!btn.Visible || !btn.Enabled)
                return false;
            prepare?.Invoke();
            return Click(f, btn.PerformClick);
        }

        public static bool Settings(CalibrationForm f, CalType? type, string strDrive, string strParams, string strLog)
        {
            // False until the wizard shows the Settings page.
            if (!On(f, "Settings"))
                return false;
            // A null type leaves the type combo as the form set it.
            if (type.HasValue)
                Ctrl<ComboBox>(f, "comboType").SelectedItem = type.Value;
            Ctrl<TextBox>(f, "txtDriveFile").Text = strDrive;
            Ctrl<TextBox>(f, "txtParametersFile").Text = strParams;
            Ctrl<TextBox>(f, "txtDataLogFile").Text = strLog;
            return Next(f);
        }

        /// <summary>Opens the check's dialog, closes it when ready, goes on once the check is done.</summary>
        static IEnumerable<Step> Check<D>(string strPage, Func<D, bool> ready) where D : Form
        {
            yield return f => On(f, strPage) && Click(f, Ctrl<Button>(f, "btnOpen").PerformClick);
            yield return f =>
            {
                // Waits for a visible dialog of type D and for ready to hold, then closes that
                // dialog.
                D d = Application.OpenForms.OfType<D>().FirstOrDefault(x => x.Visible);
                if (d == null || !ready(d))
                    return false;
                d.Close();
                return true;
            };
            // Moves on only after the page's state label reads Done.
            yield return f => Ctrl<Label>(f, "lblState").Text == "Done" && Next(f);
        }

        /// <summary>Linearization (run in its dialog once its opening query is answered) and environment done; the self test skipped.</summary>
        public static IEnumerable<Step> Checks(Fixture fx)
        {
            bool bStarted = false;
            // bStarted is captured by the lambda and shared across its calls, one flag per Checks
            // call. While it is false, the call waits for an idle session, then clicks Linearize
            // and stores the result. The negation keeps this call false when that result is true.
            // After that the dialog is ready once the button is enabled again and the log holds
            // more than one line.
            return Check<LinearizationForm>("Linearization", d => bStarted ? Ui.Get<Button>(d, "btnLinearize").Enabled && Ui.Get<ListBox>(d, "listLog").Items.Count > 1
                    : !fx.Controller.Session.IsBusy && !(bStarted = Ui.Click(d, "btnLinearize")))
                .Concat(new Step[] { f => On(f, "Self Test") && Next(f) })
                .Concat(Check<EnvironmentForm>("Environment", d => fx.Controller.Session.MostRecentEnvironment != null));
        }

        /// <summary>The ending environment check, then Calculate and its verdict.</summary>
        public static IEnumerable<Step> Calculate(Fixture fx)
        {
            // The Result step polls the label and ends once it starts with "The calculations ",
            // whether they succeeded or failed.
            return Check<EnvironmentForm>("Ending Environment", d => fx.Controller.Session.MostRecentEnvironment != null).Concat(new Step[] {
                f => On(f, "Calculations") && Click(f, Ctrl<Button>(f, "btnCalculate").PerformClick),
                f => (Result = Ctrl<Label>(f, "lblResult").Text).StartsWith("The calculations ") });
        }

        public static bool Select(CalibrationForm f, string strView)
        {
            // Selecting the view's node in the page tree selects the view; First throws if no
            // child node has that text.
            Ui.Get<TreeView>(f, "treeViewPages").SelectedNode = Ui.Get<CalTreeNode>(f, "_ctnActive").Nodes.Cast<TreeNode>().First(n => n.Text == strView);
            return true;
        }

        public static IEnumerable<Step> Measure(string strView)
        {
            // Starts only when no measurement is running, then selects the view and presses Next.
            yield return f => On(f, "Measurements") && Ctrl<MeasureView>(f, "_measuring") == null && Select(f, strView) && Next(f);
            yield return Measured;
        }

        /// <summary>True once the selected view is measured; an error box fails the test.</summary>
        public static bool Measured(CalibrationForm f)
        {
            string strBox = Box();
            // Any box other than the self-test warning throws with its text. The view is done when
            // nothing is measuring and the selected view reports that it is complete.
            if (strBox != null && !Warning(strBox))
                throw new Exception(strBox);
            return Ctrl<MeasureView>(f, "_measuring") == null && Ctrl<CalMeasView>(f, "_cmvSelected").MeasurementComplete;
        }

        /// <summary>File > Import Raw Data, accepting the log the settings page names.</summary>
        public static IEnumerable<Step> Import()
        {
            yield return f => On(f, "Measurements") && Click(f, Ui.Get<ToolStripMenuItem>(f, "menuImportRawData").PerformClick);
            // Accepts a visible DialogForm through its AcceptButton; FirstOrDefault gives false
            // while none is showing.
            yield return f => Application.OpenForms.Cast<Form>().Where(d => d.GetType().Name == "DialogForm" && d.Visible)
                .Select(d => Click(d, ((Button)d.AcceptButton).PerformClick)).FirstOrDefault();
            // Done once at least one inner view exists and every inner view is read-only.
            yield return f => f.Data.Measurements.InnerViews.Count > 0 && f.Data.Measurements.InnerViews.All(v => v.IsReadOnly);
        }
    }

    public class CalibrationTests : IClassFixture<CalFixture>
    {
        readonly CalFixture _fx;

        public CalibrationTests(CalFixture fx)
        {
            _fx = fx;
        }

        /// <summary>Each fitted parameter but the temperature is the scene's pointing error (or 0).</summary>
        static string[] AssertFindsTheErrors(string strFile)
        {
            // The first line of the file is left out of the check.
            string[] lines = File.ReadAllLines(strFile).Skip(1).ToArray();
            foreach (string l in lines.Where(l => !l.StartsWith("dTc ")))
            {
                // Names are lowercased. A name not in Errors is tried again without its first
                // character, and if neither is found rError stays 0, so the parameter must fit 0
                // within 1e-6. For example, El_ElS becomes el_els, then l_els, and must be 0.
                string strName = l.Split(' ')[0].ToLower();
                double rError;
                if (!CalFixture.Errors.TryGetValue(strName, out rError))
                    CalFixture.Errors.TryGetValue(strName.Substring(1), out rError);
                Assert.InRange(double.Parse(l.Split(' ')[1], CultureInfo.InvariantCulture) - rError, -1e-6, 1e-6);
            }
            return lines;
        }

        static void AssertMeasured(IEnumerable<CalDriveFileMeasurement> targets)
        {
            // Each measurement must be complete with confidence above 90.
            Assert.All(targets, m => Assert.True(m.MeasurementComplete && m.Confidence > 90));
        }

        [Fact]
        public void QuickCalibrationMeasuresEveryTargetAndReportsTheFit()
        {
            _fx.RunQuick();

            AssertMeasured(_fx.Quick.Measurements.InnerViews.SelectMany(v => v.Targets.Measurements));
            // 9 views × (1 trihedral + 8 balls × 2 sights) = 9 × 17 = 153 measurements.
            Assert.Equal(9 * (1 + 2 * CalFixture.Balls), _fx.Quick.Measurements.InnerViews.Sum(v => v.Targets.Measurements.Count));
            string[] lines = AssertFindsTheErrors(_fx.QuickParams);
            // The fitted parameter names must appear in exactly this order.
            Assert.Equal(new[] { "a1", "a2", "a3", "ax", "ay", "x0", "y0", "d1", "d2", "El_ElS" }, lines.Select(l => l.Split(' ')[0]));
            // The report box shows the parameters file's lines verbatim, joined by newlines.
            Assert.Equal(string.Join("\n", File.ReadAllLines(_fx.QuickParams)), _fx.QuickReport);
        }

        [Fact]
        public void ParameterFilesAreReadWithTabOrColonBetweenNameAndValue()
        {
            CalibrationData data = new CalibrationData();
            // A tab in the first line and a colon after a leading space in the second must both
            // parse.
            data.Calculations.LoadParameters(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("a1\t1.5E-04\n a2: -1E-04\n"))));
            Assert.Equal(1.5e-4, data.Calculations.Mapper.dA1);
            Assert.Equal(-1e-4, data.Calculations.Mapper.dA2);
        }

        [Fact]
        public void FullCalibrationMeasuresTheInnerViewsAndTheOuterPairs()
        {
            string strParams = Path.Combine(_fx.Dir, "full-params.txt");
            string strDrive = _fx.DriveFile("full-drive.txt");
            CalibrationData data = null;
            _fx.Aim(CalFixture.Aer(0, 0));
            // Angle calibration, whose inner views the scene turns 30 degrees apart.
            List<Step> steps = new List<Step> { f => W.Settings(f, CalType.Angle, strDrive, strParams, Path.Combine(_fx.Dir, "full-raw.txt")) };
            steps.AddRange(W.Checks(_fx));
            // Twelve inner views, 12 × 30 = 360 degrees.
            for (int v = 1; v <= 12; v++)
                steps.AddRange(W.Measure("Inner View " + v));
            // At the outer station the user aims at the trihedral.
            steps.Add(f => { _fx.Aim(CalFixture.Outer(0)); return true; });
            steps.AddRange(W.Measure("Outer View"));
            steps.Add(f => W.Select(f, "Inner View 12") && W.Next(f));
            steps.AddRange(W.Calculate(_fx));
            steps.Add(f => (data = f.Data) != null);
            Ui.Drive<CalibrationForm>(() => _fx.UI.ShowCalModal(), steps.ToArray());

            Assert.StartsWith("The calculations succeeded", W.Result);
            CalMeasViewOuter outer = data.Measurements.OuterView;
            Assert.Equal(12, data.Measurements.InnerViews.Count);
            // 4 + 4 × 9 = 40 outer measurements.
            Assert.Equal(4 + 4 * 9, outer.Targets.Measurements.Count);
            AssertMeasured(data.Measurements.InnerViews.SelectMany(v => v.Targets.Measurements).Concat(outer.Targets.Measurements));
            // The d2 pair (slots a, b) and the cm pair: balls half a turn apart in the first view.
            CompOut co = data.Calculations.CompOut;
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { co.m_n1_d2, co.m_n2_d2, co.m_n1_cm, co.m_n2_cm });
            // Each outer target 4 to 7 is matched to the inner-view target with the identical
            // nominal point, and that target's name is read.
            Assert.Equal(new[] { "B1", "B2", "B3", "B4" }, Enumerable.Range(4, 4).Select(i =>
                outer.InnerViewTargets.First(t => t.PointNom.Distance(outer.Targets.Measurements[i].PointNom) == 0).TargetName));
            // dTc: the mean head temperature, 23.25 C
            Assert.StartsWith("dTc 73.85 ", AssertFindsTheErrors(strParams).Single(l => l.StartsWith("dTc ")));
        }

        [Fact]
        public void RawDataLogReimportsToTheSameViewsAndAMissingViewIsRefused()
        {
            _fx.RunQuick();
            string strParams = Path.Combine(_fx.Dir, "reimport-params.txt");
            CalibrationData data = null;
            // The drive file is left empty; the measurements come from the quick run's raw log
            // through Import.
            List<Step> steps = new List<Step> { f => W.Settings(f, null, "", strParams, _fx.QuickLog) };
            steps.AddRange(W.Checks(_fx).Concat(W.Import()));
            steps.Add(W.Next);
            steps.AddRange(W.Calculate(_fx));
            steps.Add(f => (data = f.Data) != null);
            Ui.Drive<CalibrationForm>(() => _fx.UI.ShowQuickCalModal(), steps.ToArray());

            Assert.StartsWith("The calculations succeeded", W.Result);
            // Each measurement becomes an anonymous object, which compares by value property by
            // property, so Equal checks the views and their values in order.
            Func<CalibrationData, IEnumerable<object>> views = d => d.Measurements.InnerViews.SelectMany(v => v.Targets.Measurements
                .Select(m => new { v.Name, m.Az, m.El, m.Range, m.TargetType, m.FrontSite, m.Confidence }));
            Assert.Equal(views(_fx.Quick), views(data));
            // Only the first two fields of each parameter line are compared.
            Assert.Equal(File.ReadAllLines(_fx.QuickParams).Select(l => l.Split(' ').Take(2)), File.ReadAllLines(strParams).Select(l => l.Split(' ').Take(2)));

            // An unreadable drive file, then the log with view 5 reset (Measurement menu) and left unmeasured.
            string strRefused = null;
            strParams = Path.Combine(_fx.Dir, "missing-params.txt");
            // The first Settings names a missing file. The box this raises is recorded, and the
            // page is then filled again without a drive file.
            steps = new List<Step> { f => W.Settings(f, null, Path.Combine(_fx.Dir, "none.txt"), strParams, _fx.QuickLog), f => (strRefused = W.Box()) != null,
                f => W.Settings(f, null, "", strParams, _fx.QuickLog) };
            steps.AddRange(W.Checks(_fx).Concat(W.Import()));
            // The reset leaves view 5 without measurements, and the wizard continues from view 9.
            steps.Add(f => { W.Select(f, "Inner View 5"); Ui.Get<ToolStripMenuItem>(f, "menuResetMeasurement").PerformClick(); return true; });
            steps.Add(f => W.Select(f, "Inner View 9") && W.Next(f));
            steps.AddRange(W.Calculate(_fx));
            Ui.Drive<CalibrationForm>(() => _fx.UI.ShowQuickCalModal(), steps.ToArray());

            Assert.StartsWith("The drive file could not be read: ", strRefused);
            Assert.StartsWith("The calculations failed (", W.Result);
            Assert.EndsWith("Not measured: Inner View 5.", W.Result);
            // The failed calculation wrote no parameters file.
            Assert.False(File.Exists(strParams));
        }

        [Fact]
        public void RetrySkipAndRestartActOnTheCurrentTargetOrView()
        {
            // Ball 2's nominal lies 0.1 m off the ball: it fails in both sights.
            string strDrive = _fx.DriveFile("shifted-drive.txt", 2, 0.1);
            CalMeasView view = null;
            int nTrihedrals = 0;
            _fx.Aim(CalFixture.Aer(0, 0));
            // The checks are passed with Next alone, and only the first step of Measure is used.
            // The first failure restarts the view. The second counts the measured-trihedral log
            // lines, then skips the target. The third re-aims at ball 2 for the back sight and
            // retries.
            Ui.Drive<CalibrationForm>(() => _fx.UI.ShowQuickCalModal(),
                f => W.Settings(f, null, strDrive, Path.Combine(_fx.Dir, "shifted-params.txt"), Path.Combine(_fx.Dir, "shifted-raw.txt")),
                f => W.On(f, "Linearization") && W.Next(f),
                f => W.On(f, "Self Test") && W.Next(f),
                f => W.On(f, "Environment") && W.Next(f),
                W.Measure("Inner View 1").First(),
                W.Failed, f => W.Resolve(f, "btnRestartView"),
                W.Failed, f => (nTrihedrals = W.Ctrl<ListView>(f, "listViewLog").Items.Cast<ListViewItem>().Count(i => i.SubItems[1].Text.Contains("Measured trihedral"))) > 0
                    && W.Resolve(f, "btnSkipTarget"),
                W.Failed, f => W.Resolve(f, "btnRetryTarget", () => _fx.Aim(CalFixture.Aer(2, 0), true)),
                f => W.Measured(f) && (view = W.Ctrl<CalMeasView>(f, "_cmvSelected")) != null);

            // Restart measured the trihedral again.
            Assert.Equal(2, nTrihedrals);
            List<CalDriveFileMeasurement> t = view.Targets.Measurements;
            // Every target but index 2, which is ball 2 in the front sight.
            AssertMeasured(t.Where((m, i) => i != 2));
            // Skipped: ball 2 front sight keeps its (shifted) nominal point with quality 0.
            Assert.True(t[2].MeasurementComplete && t[2].Confidence == 0);
            // The skipped point is its nominal mapped by the view's transform, within 1 mm.
            Assert.InRange(t[2].Point.Distance(view.Targets.Transform.Multiply(t[2].PointNom)), 0, 0.001);
            // Retried where the user aimed: ball 2 back sight measured at the ball.
            Assert.InRange(t[2 + CalFixture.Balls].AER.Flip().ToAsiPoint3D().Distance(CalFixture.Aer(2, 0).ToAsiPoint3D()), 0, 0.001);
        }
    }
}
