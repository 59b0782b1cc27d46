using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;
using Xunit;

namespace Controller.Tests
{
    /// <summary>
    /// The controller's commands, the plug-in's tooling-ball target and the scripted actions,
    /// against the laser radar stand-in.
    /// </summary>
    public class ControllerTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// One controller is shared by every test through the class fixture, so handlers left
        /// attached would see replies meant for other tests.
        /// </summary>
        private readonly ClrController _ctl;

        public ControllerTests(StandIn standIn)
        {
            _ctl = standIn.Controller;
        }

        private ITarget NewToolingBallTarget()
        {
            // The plug-in DLL is looked up beside the controller's assembly, so it must sit in the
            // same folder as that assembly when the tests run.
            string strPlugIn = Path.Combine(Path.GetDirectoryName(typeof(ClrController).Assembly.Location),
                "Ralronix.CLR.PlugIns.ToolingBallTargetPlugIn.dll");
            ITargetDescriptor desc = _ctl.TargetCatalog.FindDescriptor("ToolingBall", strPlugIn, new int[] { 0, 1, 0, 1 });
            // Each call creates a fresh target instance, so event subscriptions from one test
            // never carry over to another.
            return desc.CreateNewTargetInstance();
        }

        private static TargetOutputGeometry Run(ITarget target, List<TargetOutputGeometry> progress, List<string> status, ClrController ctl)
        {
            List<TargetOutputGeometry> finished = new List<TargetOutputGeometry>();
            // All three handlers are attached before BeginExecute so that no event raised during
            // execution is lost. Progress and status are appended under locks because the events
            // can arrive on another thread.
            target.OnTargetProgress += delegate(object s, TargetOutputGeometry e) { lock (progress) progress.Add(e); };
            target.OnTargetStatus += delegate(object s, TargetStatusEventArgs e) { lock (status) status.Add(e.Status); };
            target.OnTargetFinished += delegate(object s, TargetOutputGeometry e) { lock (finished) finished.Add(e); };
            target.BeginExecute(ctl);
            // The always-true predicate takes the first finished geometry, whatever it is.
            return Wait.For(finished, x => true);
        }

        [Fact]
        public void ToolingBallTargetFromTheCatalogReportsEveryBallAndSucceeds()
        {
            // The catalog is expected to have five loaded targets; this count changes if the set
            // of loaded plug-ins changes.
            Assert.Equal(5, _ctl.TargetCatalog.LoadedTargets.Length);
            ITarget target = NewToolingBallTarget();
            // Approximate ball positions, 2 mm off the centres.
            target.InputGeometry = new InputGeometryPointGroup(new List<AzElRange> {
                Wait.Aer(StandIn.TB1[0] + 0.002, StandIn.TB1[1], StandIn.TB1[2]),
                Wait.Aer(StandIn.TB2[0], StandIn.TB2[1] + 0.002, StandIn.TB2[2]) });
            List<TargetOutputGeometry> progress = new List<TargetOutputGeometry>();
            List<string> status = new List<string>();

            // Each input point gives one progress report: two approximate positions yield two
            // PointOutputGeometry entries, each with the measured centre as its first point.
            TargetOutputGeometry result = Run(target, progress, status, _ctl);

            Assert.Equal(ClrError.NoError, result.Error);
            // Besides NoError, the error text is checked against the cancel text, so a run that
            // ended cancelled would fail even with no error code.
            Assert.NotEqual(ClrController.ErrorLookup(ClrError.UserCancelled), result.ErrorString);
            Assert.Equal(2, progress.Count);
            double[][] balls = { StandIn.TB1, StandIn.TB2 };
            for (int i = 0; i < 2; i++)
            {
                // progress[i] is compared with balls[i], so the reports are expected in the same
                // order as the input points.
                AzElRangeQuality ball = ((PointOutputGeometry)progress[i]).Points[0];
                AzElRange expected = Wait.Aer(balls[i][0], balls[i][1], balls[i][2]);
                // The last argument makes the comparison use 9 decimal places: the found centres
                // must match the scene almost exactly, although the inputs were 2 mm off.
                Assert.Equal(expected.Range, ball.Range, 9);
                Assert.Equal(expected.Az, ball.Az, 9);
                Assert.Equal(expected.El, ball.El, 9);
                Assert.InRange(ball.Quality, 50.0, 100.0);
            }
            // Once the finished event has arrived, the target must no longer report itself as
            // executing.
            Assert.False(target.IsExecuting);
        }

        [Fact]
        public void ToolingBallTargetEndsWithTheQualityErrorWhenNoBallIsThere()
        {
            ITarget target = NewToolingBallTarget();
            target.InputGeometry = new InputGeometryPointGroup(new List<AzElRange> { Wait.Aer(0.0, -2.0, 5.0) });
            List<TargetOutputGeometry> progress = new List<TargetOutputGeometry>();

            TargetOutputGeometry result = Run(target, progress, new List<string>(), _ctl);

            // The stand-in finds nothing within the radius and reports quality 0.
            Assert.Equal(ClrError.BadDataQuality, result.Error);
            Assert.NotEmpty(result.ErrorString);
            // A point that fails produces no progress report; only the finished geometry carries
            // the error and its text.
            Assert.Empty(progress);
        }

        [Fact]
        public void MeasureTrihedralReportsPositionAndOrientation()
        {
            AzElRange at = Wait.Aer(StandIn.TR1[0], StandIn.TR1[1], StandIn.TR1[2]);
            // MeasureTrihedral takes no position, so the beam is first pointed at TR1 and the
            // measurement is taken from there; reversing the two calls would measure wherever the
            // beam happened to be.
            Assert.Equal(ClrError.NoError, _ctl.SetPositionBlock(at.Range, at.Az, at.El));
            List<ClrEventArgsTxn<TxnClrMeasureTrihedral>> got = new List<ClrEventArgsTxn<TxnClrMeasureTrihedral>>();
            EventHandler<ClrEventArgsTxn<TxnClrMeasureTrihedral>> h = delegate(object s, ClrEventArgsTxn<TxnClrMeasureTrihedral> e) { lock (got) got.Add(e); };
            _ctl.OnMeasuredTrihedral += h;
            int tid = _ctl.MeasureTrihedral();
            // Only the event whose TransID matches the id MeasureTrihedral returned is taken, so
            // other trihedral replies on the shared controller are ignored.
            ClrEventArgsTxn<TxnClrMeasureTrihedral> r = Wait.For(got, e => e.TransID == tid);
            _ctl.OnMeasuredTrihedral -= h;

            Assert.True(r.Success);
            Assert.Equal(at.Range, r.Txn.Range, 9);
            Assert.Equal(at.Az, r.Txn.Az, 9);
            // Alpha, Beta and Gamma are compared with the last three TR1 numbers, the orientation
            // written into the scene.
            Assert.Equal(StandIn.TR1[3], r.Txn.Alpha, 9);
            Assert.Equal(StandIn.TR1[4], r.Txn.Beta, 9);
            Assert.Equal(StandIn.TR1[5], r.Txn.Gamma, 9);
        }

        [Fact]
        public void SetPositionMovesTheBeamAndGetPositionReportsIt()
        {
            List<ClrEventArgsTxn<TxnClrPosition>> got = new List<ClrEventArgsTxn<TxnClrPosition>>();
            EventHandler<ClrEventArgsTxn<TxnClrPosition>> h = delegate(object s, ClrEventArgsTxn<TxnClrPosition> e) { lock (got) got.Add(e); };
            _ctl.OnPosition += h;
            // Set and Get both answer through OnPosition, so the two replies are told apart by
            // transaction id. The Get is sent only after the Set's reply has arrived.
            int tidSet = _ctl.SetPosition(7.5, 0.3, -0.2);
            ClrEventArgsTxn<TxnClrPosition> set = Wait.For(got, e => e.TransID == tidSet);
            int tidGet = _ctl.GetPosition();
            ClrEventArgsTxn<TxnClrPosition> get = Wait.For(got, e => e.TransID == tidGet);
            _ctl.OnPosition -= h;

            Assert.True(set.Success);
            Assert.Equal(ClrError.NoError, set.Error.ErrorCode);
            Assert.Equal(7.5, get.Txn.Range);
            Assert.Equal(0.3, get.Txn.Az);
            Assert.Equal(-0.2, get.Txn.El);
        }

        [Fact]
        public void ScanLineSendsItsDataThenItsDoneEvent()
        {
            UserScanLine line = new UserScanLine();
            // The first and last scanned points are expected at X -0.1 and 0.1, and every point at
            // Z 4.0, matching the three numbers given to Wait.Aer for each end.
            AzElRange a = Wait.Aer(-0.1, 0.0, 4.0), b = Wait.Aer(0.1, 0.0, 4.0);
            line.Range1 = a.Range; line.Azimuth1 = a.Az; line.Elevation1 = a.El;
            line.Range2 = b.Range; line.Azimuth2 = b.Az; line.Elevation2 = b.El;
            line.PointSpacing = 0.005;
            List<ClrEventArgsTxn<TxnClrScanData>> data = new List<ClrEventArgsTxn<TxnClrScanData>>();
            List<ClrEventArgs> done = new List<ClrEventArgs>();
            EventHandler<ClrEventArgsTxn<TxnClrScanData>> hData = delegate(object s, ClrEventArgsTxn<TxnClrScanData> e) { lock (data) data.Add(e); };
            EventHandler<ClrEventArgs> hDone = delegate(object s, ClrEventArgs e) { lock (done) done.Add(e); };
            _ctl.OnScanData += hData;
            _ctl.OnScanDone += hDone;
            int tid = _ctl.ScanLine(line.ConvertTo(false));
            // Data can arrive in several OnScanData events before OnScanDone. Waiting for the done
            // event with this id before unhooking both handlers leaves all of the scan's data in
            // the list.
            ClrEventArgs r = Wait.For(done, e => e.TransID == tid);
            _ctl.OnScanData -= hData;
            _ctl.OnScanDone -= hDone;

            Assert.True(r.Success);
            List<AzElRangeVectorQuality> pts = new List<AzElRangeVectorQuality>();
            // This lock matches the handler's lock, in case a data event is still being delivered.
            lock (data)
                data.ForEach(d => pts.AddRange(d.Txn.ScanData));
            // At least two points are needed so that the first and last checks refer to different
            // ends of the line.
            Assert.True(pts.Count >= 2);
            Assert.Equal(-0.1, pts[0].Point.ToAsiPoint3D().X, 9);
            Assert.Equal(0.1, pts[pts.Count - 1].Point.ToAsiPoint3D().X, 9);
            foreach (AzElRangeVectorQuality p in pts)
                Assert.Equal(4.0, p.Point.ToAsiPoint3D().Z, 9);
        }

        /// <summary>Executes the action on the stand-in and waits for its completion.</summary>
        private ActionData Complete(Ralronix.CLR.Controller.Action action)
        {
            List<ActionDataEventArgs> done = new List<ActionDataEventArgs>();
            // The handler is attached before Execute so a completion raised during Execute is not
            // missed; the first completion's data is returned.
            action.OnActionComplete += delegate(object s, ActionDataEventArgs e) { lock (done) done.Add(e); };
            action.Execute(_ctl);
            return Wait.For(done, e => true).Data;
        }

        [Fact]
        public void LineScanActionCompletesOnTheGroupDoneOfItsEndGroup()
        {
            LineScanAction action = new LineScanAction();
            // Start and end are 0.4 apart in X at Z 5 with normal K -1, and LineCount is 2; every
            // returned point is expected at Z 5.
            action.Start.X = -0.2; action.Start.Z = 5.0;
            action.End.X = 0.2; action.End.Z = 5.0;
            action.Normal.K = -1.0;
            action.Coverage = 0.05;
            action.PointSpacing = 0.002;
            action.LineCount = 2;

            // The cast throws if the action completes with any data type other than
            // ScanActionData, which fails the test.
            ScanActionData r = (ScanActionData)Complete(action);

            Assert.Equal(ClrError.NoError, r.ErrorCode);
            Assert.NotEmpty(r.ScanData);
            foreach (AzElRangeQuality p in r.ScanData)
                Assert.Equal(5.0, p.ToAsiPoint3D().Z, 9);
        }

        [Fact]
        public void ToolingBallActionCompletesWithTheBall()
        {
            AzElRange ball = Wait.Aer(StandIn.TB2[0], StandIn.TB2[1], StandIn.TB2[2]);
            // ToolingBallAction is given only a radius, so the beam is first pointed at TB2 and
            // the action measures from there.
            Assert.Equal(ClrError.NoError, _ctl.SetPositionBlock(ball.Range, ball.Az, ball.El));
            ToolingBallAction action = new ToolingBallAction();
            action.Radius = 0.00635;

            SphereActionData r = (SphereActionData)Complete(action);

            Assert.Equal(ClrError.NoError, r.ErrorCode);
            Assert.Equal("ToolingBall", r.Label);
            Assert.Equal(ball.Range, r.Range, 9);
            Assert.Equal(ball.Az, r.Azimuth, 9);
            Assert.Equal(ball.El, r.Elevation, 9);
            // Quality is expected to be exactly 100, and the radius is echoed back as set.
            Assert.Equal(100.0, r.Quality);
            Assert.Equal(0.00635, r.Radius);
        }

        [Fact]
        public void RefusedMoveActionEndsWithTheErrorAndTheConnectionStays()
        {
            MovePositionAction action = new MovePositionAction();
            action.Range = 5.0;
            action.Elevation = 120 * Math.PI / 180;

            MovePositionActionData r = (MovePositionActionData)Complete(action);

            Assert.Equal(ClrError.INVALIDARG, r.ErrorCode);
            Assert.Contains("outside the scanner's travel", r.ErrorString);
            // After the refusal the returned data keeps Range at 0.0, not the 5.0 that was
            // requested.
            Assert.Equal(0.0, r.ActionData.Range);
            // After the refusal the connection must still be open and a normal move must succeed,
            // so an error reply must not tear down the session.
            Assert.True(_ctl.Session.Connection.Connected);
            Assert.Equal(ClrError.NoError, _ctl.SetPositionBlock(5.0, 0.1, 0.1));
        }

        [Fact]
        public void StopReachesOnStop()
        {
            List<ClrEventArgs> got = new List<ClrEventArgs>();
            EventHandler<ClrEventArgs> h = delegate(object s, ClrEventArgs e) { lock (got) got.Add(e); };
            _ctl.OnStop += h;
            // Stop returns a positive value, but the reply is taken as the first OnStop event
            // rather than matched by id.
            Assert.True(_ctl.Stop(12345) > 0);
            ClrEventArgs r = Wait.For(got, e => true);
            _ctl.OnStop -= h;

            // A successful stop is reported through the ExitScanner error code, not NoError.
            Assert.Equal(ClrError.ExitScanner, r.Error.ErrorCode);
        }

        [Fact]
        public void ShutdownScannerReachesOnShutdownComplete()
        {
            List<ClrEventArgs> got = new List<ClrEventArgs>();
            EventHandler<ClrEventArgs> h = delegate(object s, ClrEventArgs e) { lock (got) got.Add(e); };
            _ctl.OnShutdownComplete += h;
            int tid = _ctl.ShutdownScanner();
            // The shutdown reply is matched by the id ShutdownScanner returned.
            ClrEventArgs r = Wait.For(got, e => e.TransID == tid);
            _ctl.OnShutdownComplete -= h;

            Assert.True(r.Success);
        }
    }
}
