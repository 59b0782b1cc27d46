/*
 * Runs targets from the plug-in catalog on hand-made input geometry and checks the output geometry
 * they report through their events. Create loads the catalog and builds a fresh instance by name.
 * Run attaches two lists to the progress and finished events before it calls BeginExecute, so
 * reports raised during the call are not missed. The tests assert right after Run returns and
 * never wait, so they expect every report to have arrived by then.
 */
using System;
using System.Collections.Generic;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Controller;
using Ralronix.CLR.Core;
using Xunit;

namespace Controller.Tests
{
    /// <summary>
    /// The plug-in's example and trihedral targets, found by the catalog beside the Controller
    /// DLL; they compute their results without the instrument.
    /// </summary>
    public class TargetTests
    {
        private static ITarget Create(string strName)
        {
            TargetCatalog catalog = new TargetCatalog();
            catalog.LoadLocalTargets();
            // Array.Find returns null when no loaded target has this name, so a misspelled name
            // fails here with a NullReferenceException.
            return Array.Find(catalog.LoadedTargets, d => d.Name == strName).CreateNewTargetInstance();
        }

        private static void Run(ITarget target, List<TargetOutputGeometry> progress, List<TargetOutputGeometry> finished)
        {
            target.OnTargetProgress += delegate(object s, TargetOutputGeometry e) { progress.Add(e); };
            target.OnTargetFinished += delegate(object s, TargetOutputGeometry e) { finished.Add(e); };
            target.BeginExecute(null);
        }

        [Fact]
        public void GpgFitsAPlaneToEachPointGroup()
        {
            ITarget target = Create("ExampleGPG");
            // Group 1 on z = 5 + 0.3x + 0.2y, group 2 empty, group 3 on y = 1.
            List<AzElRange> g1 = new List<AzElRange>(), g3 = new List<AzElRange>();
            // Each row is an (x, y) pair. Group 1 puts the point on the plane, so row (0.5, 0.5)
            // gives (0.5, 0.5, 5.25). Group 3 keeps y at 1 and uses 4 plus the second column as z,
            // so the same row gives (0.5, 1, 4.5).
            double[,] xy = { { 0, 0 }, { 0.5, 0 }, { 0, 0.5 }, { 0.5, 0.5 }, { -0.3, 0.2 } };
            for (int i = 0; i < 5; i++)
            {
                g1.Add(Wait.Aer(xy[i, 0], xy[i, 1], 5 + 0.3 * xy[i, 0] + 0.2 * xy[i, 1]));
                g3.Add(Wait.Aer(xy[i, 0], 1.0, 4 + xy[i, 1]));
            }
            target.InputGeometry = new InputGeometryGroupPointGroup(new List<List<AzElRange>> { g1, new List<AzElRange>(), g3 });
            List<TargetOutputGeometry> progress = new List<TargetOutputGeometry>(), finished = new List<TargetOutputGeometry>();

            Run(target, progress, finished);

            Assert.Single(finished);
            // There are three groups but only two progress reports, because the empty group is
            // expected to give none; progress[1] therefore belongs to group 3.
            Assert.Equal(2, progress.Count);
            // Writing z = 5 + 0.3x + 0.2y as 0.3x + 0.2y - z = -5 gives the normal (-0.3, -0.2,
            // 1); the plane y = 1 has the normal (0, 1, 0).
            AsiVector3D[] normals = { new AsiVector3D(-0.3, -0.2, 1), new AsiVector3D(0, 1, 0) };
            for (int i = 0; i < 2; i++)
            {
                AzElRangeVectorQuality v = ((VectorOutputGeometry)progress[i]).Vectors[0];
                AsiPoint3D p = v.Point.ToAsiPoint3D();
                AsiVector3D n = new AsiVector3D(p, v.Point2.ToAsiPoint3D());
                n.UnitizeThis();
                normals[i].UnitizeThis();
                // The absolute dot product of two unit vectors is 1 when they are parallel, so a
                // normal pointing either way passes.
                Assert.Equal(1.0, Math.Abs(n.I * normals[i].I + n.J * normals[i].J + n.K * normals[i].K), 9);
                // The reported point must lie on its plane: the residual is measured in z for
                // group 1 and in y for group 3.
                double rOff = i == 0 ? p.Z - (5 + 0.3 * p.X + 0.2 * p.Y) : p.Y - 1.0;
                Assert.Equal(0.0, rOff, 9);
                Assert.Equal(100.0, v.Quality);
            }
        }

        [Fact]
        public void GpgWithoutInputStillFinishesWithTheError()
        {
            List<TargetOutputGeometry> progress = new List<TargetOutputGeometry>(), finished = new List<TargetOutputGeometry>();

            // With no InputGeometry set, Run is expected to throw, yet the finished event must
            // still fire once and carry an error.
            Assert.ThrowsAny<Exception>(() => Run(Create("ExampleGPG"), progress, finished));

            Assert.NotEqual(ClrError.NoError, Assert.Single(finished).Error);
        }

        [Fact]
        public void P2PTurnsPointPairsIntoVectors()
        {
            ITarget target = Create("ExampleP2P");
            AzElRange[] pair = { new AzElRange(0.1, 0.2, 3.0), new AzElRange(0.15, 0.25, 3.5) };
            target.InputGeometry = new InputGeometryPointToPoint(new List<AzElRange[]> { pair });
            List<TargetOutputGeometry> progress = new List<TargetOutputGeometry>(), finished = new List<TargetOutputGeometry>();

            Run(target, progress, finished);

            AzElRangeVectorQuality v = ((VectorOutputGeometry)finished[0]).Vectors[0];
            // Assert.Same compares references, so the target must pass the input AzElRange objects
            // through unchanged.
            Assert.Same(pair[0], v.Point);
            Assert.Same(pair[1], v.Point2);
            Assert.Equal(100.0, v.Quality);
        }

        [Fact]
        public void TrihedralTargetGivesAFramePerPoint()
        {
            ITarget target = Create("Trihedral");
            target.InputGeometry = new InputGeometryPointGroup(new List<AzElRange> { Wait.Aer(0.5, 0.2, 3.0), Wait.Aer(-1, 0, 4) });
            List<TargetOutputGeometry> progress = new List<TargetOutputGeometry>(), finished = new List<TargetOutputGeometry>();

            Run(target, progress, finished);

            // There is one progress report per input point, so progress[1] belongs to (-1, 0, 4)
            // and its frame origin must equal that point.
            Assert.Equal(2, progress.Count);
            FrameQuality f = ((FrameOutputGeometry)progress[1]).Frames[0];
            Assert.Equal(-1.0, f.Origin.X, 9);
            Assert.Equal(4.0, f.Origin.Z, 9);
            Assert.Equal(100.0, f.Quality);
            Assert.Equal(ClrError.NoError, finished[0].Error);
        }
    }
}
