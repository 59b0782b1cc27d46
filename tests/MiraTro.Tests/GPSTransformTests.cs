/*
 * Exercises GPSTransform composition, inversion and its Euler-angle read-backs, and checks that a
 * ProjectionSet gives a leased laser the transform inverse(frame) times tool. Pose builds a
 * transform from a rotation and a translation, and Near compares coordinates one component at a
 * time within a tolerance. The projection test connects to the laser manager and leases a laser,
 * then shuts the interactor down in finally.
 */
using System;
using System.Collections;
using MiraTro;
using Obratec.Coordinates;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.Surveyor;
using Xunit;

namespace MiraTro.Tests
{
    public class GPSTransformTests
    {
        static void Near(ICoord3D expected, ICoord3D actual, double tol)
        {
            Assert.InRange(actual.X - expected.X, -tol, tol);
            Assert.InRange(actual.Y - expected.Y, -tol, tol);
            Assert.InRange(actual.Z - expected.Z, -tol, tol);
        }

        static GPSTransform Pose(double rx, double ry, double rz, double tx, double ty, double tz)
        {
            GPSTransform g = new GPSTransform();
            g.FrameRotation = new Coord3D(rx, ry, rz);
            g.FrameTranslation = new Coord3D(tx, ty, tz);
            return g;
        }

        [Fact]
        public void ComposesAndInvertsFrames()
        {
            GPSTransform a = Pose(10, 20, 30, 100, 200, 300);
            GPSTransform b = Pose(-40, 5, 75, -50, 10, 20);
            ICoord3D p = new Coord3D(7, -3, 11);

            GPSTransform ab = GPSTransform.Multiply(a, b);
            // Multiply(a, b) acts like applying b first and then a.
            Near(a.MainTransform.TransformPoint(b.MainTransform.TransformPoint(p)), ab.MainTransform.TransformPoint(p), 1e-9);

            // A transform times its inverse must map p to itself.
            GPSTransform identity = GPSTransform.Multiply(a, a.Invert());
            Near(p, identity.MainTransform.TransformPoint(p), 1e-9);

            // The frame position is the origin of the frame's parent seen from the frame: (~T).Translation.
            a.FramePosition = new Coord3D(5, 6, 7);
            Near(new Coord3D(5, 6, 7), a.FramePosition, 1e-9);
            // Setting FramePosition moves the translation so that this position maps to the
            // origin.
            Near(new Coord3D(0, 0, 0), a.MainTransform.TransformPoint(a.FramePosition), 1e-9);

            // Tool position and rotation read the same transform: translation, and the rotation negated.
            Near(a.FrameTranslation, a.ToolPosition, 0);
            // The angles are negated and wrapped into 0 to 360: -10 becomes 350, -20 becomes 340
            // and -30 becomes 330.
            Near(new Coord3D(350, 340, 330), a.ToolRotation, 1e-9);
        }

        [Fact]
        public void ConsistentRotationKeepsTheSolutionLastSet()
        {
            GPSTransform g = new GPSTransform();
            // Y beyond 90 degrees: the plain Euler read-back is the other, equivalent solution.
            g.FrameRotation = new Coord3D(30, 120, 40);
            // (30, 120, 40) and (180 + 30, 180 - 120, 180 + 40) = (210, 60, 220) describe the same
            // rotation.
            Near(new Coord3D(210, 60, 220), g.FrameRotation, 1e-9);
            Near(new Coord3D(30, 120, 40), g.ConsistentRotation, 1e-9);
            Near(new Coord3D(210, 60, 220), g.OtherRotation, 1e-9);
        }

        [Fact]
        public void ProjectionSetGivesTheLaserFrameInverseTimesTool()
        {
            ProjectionInteractor pi = new ProjectionInteractor();
            try
            {
                Assert.True(pi.ConnectLaserManager(false));
                ArrayList leased = new ArrayList();
                Assert.True(pi.LeaseLasers(new[] { "10001" }, ref leased));
                Laser3D laser = (Laser3D)leased[0];

                FrameResource frame = new FrameResource();
                FrameResource tool = new FrameResource();
                frame.SetLocation(new FrameResourceContext(100, 0, 50, 0.1, 0.2, 0.3, false));
                tool.SetLocation(new FrameResourceContext(-20, 40, 0, 0.5, -0.1, 0.0, false));
                ProjectionSet set = new ProjectionSet(laser);
                set.SetUpFrameSystem(frame);
                set.SetUpToolSystem(tool);

                Transform f = new Transform(new Coord3D(100, 0, 50), new Coord3D(0.1, 0.2, 0.3));
                Transform t = new Transform(new Coord3D(-20, 40, 0), new Coord3D(0.5, -0.1, 0.0));
                ICoord3D p = new Coord3D(3, 4, 5);
                // ~ inverts a Transform, so the expected point is taken through the tool transform
                // and then out of the frame.
                Near((~f).TransformPoint(t.TransformPoint(p)), laser.UserToolTransform.TransformPoint(p), 1e-9);
                Assert.False(laser.Paused);

                // While the tool moves the laser pauses and keeps its last settled transform.
                tool.SetLocation(new FrameResourceContext(500, 40, 0, 0.5, -0.1, 0.0, true));
                Assert.True(laser.Paused);
                Near((~f).TransformPoint(t.TransformPoint(p)), laser.UserToolTransform.TransformPoint(p), 1e-9);
                set.Dispose();
            }
            finally
            {
                pi.ShutDown();
            }
        }
    }
}
