/*
 * Pins down the conventions of the geometry types: how azimuth, elevation and range map to
 * Cartesian axes, the translation and angle order of AsiABGTransformationMatrix, the unit
 * conversions of DisplayFormat, and which way the least-squares plane normal points. Each test
 * uses hand-picked values whose expected results are written out in closed form. The DisplayFormat
 * test changes the shared singleton's coordinate system and restores it in finally, so later tests
 * see the old frame.
 */
using System;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;
using Xunit;

namespace Core.Tests
{
    public class GeometryTests
    {
        const double Tol = 1e-12;

        [Fact]
        public void AzElRangeVectorConvertsPointAndDirectionBothWays()
        {
            AsiPoint3D pt = new AsiPoint3D(1.0, 2.0, 3.0);
            AsiVector3D vec = new AsiVector3D(0.5, -0.25, 2.0);

            AzElRangeVector aerv = new AzElRangeVector(pt, vec);

            // x = -R cosEl sinAz, y = R sinEl, z = R cosEl cosAz
            Assert.Equal(Math.Sqrt(14.0), aerv.Point.Range, 12);
            Assert.Equal(Math.Atan2(-1.0, 3.0), aerv.Point.Az, 12);
            Assert.Equal(Math.Atan2(2.0, Math.Sqrt(10.0)), aerv.Point.El, 12);
            Assert.Equal(1.0, aerv.XYZ.X, 12);
            Assert.Equal(2.0, aerv.XYZ.Y, 12);
            Assert.Equal(3.0, aerv.XYZ.Z, 12);
            // the direction keeps its length
            Assert.Equal(0.5, aerv.IJK.I, 12);
            Assert.Equal(-0.25, aerv.IJK.J, 12);
            Assert.Equal(2.0, aerv.IJK.K, 12);
        }

        [Fact]
        public void AbgTransformRotatesTranslatesAndGivesItsAnglesBack()
        {
            double a = 0.3, b = -0.4, g = 1.1;
            AsiABGTransformationMatrix tr = new AsiABGTransformationMatrix(1.0, 2.0, 3.0, a, b, g);

            // R = (Rz(g) Ry(b) Rx(a))^T; first row (cb cg, cb sg, -sb)
            AsiPoint3D p = tr.Multiply(new AsiPoint3D(1.0, 0.0, 0.0));
            // R times (1, 0, 0) is R's first column, which is the first row of Rz(g) Ry(b) Rx(a),
            // plus the origin (1, 2, 3).
            Assert.Equal(Math.Cos(b) * Math.Cos(g) + 1.0, p.X, 12);
            Assert.Equal(Math.Sin(a) * Math.Sin(b) * Math.Cos(g) - Math.Cos(a) * Math.Sin(g) + 2.0, p.Y, 12);
            Assert.Equal(Math.Cos(a) * Math.Sin(b) * Math.Cos(g) + Math.Sin(a) * Math.Sin(g) + 3.0, p.Z, 12);

            Assert.Equal(a, tr.Matrix.Alpha, 12);
            Assert.Equal(b, tr.Matrix.Beta, 12);
            Assert.Equal(g, tr.Matrix.Gamma, 12);

            // Matrix is a live reference
            tr.Matrix.Set(0.0, 0.0, 0.0);
            // With all angles zero the transform only translates, so (1, 1, 1) + (1, 2, 3) gives
            // (2, 3, 4).
            p = tr.Multiply(new AsiPoint3D(1.0, 1.0, 1.0));
            Assert.Equal(2.0, p.X, 12);
            Assert.Equal(3.0, p.Y, 12);
            Assert.Equal(4.0, p.Z, 12);
        }

        [Fact]
        public void DisplayFormatShowsPointsInTheDisplayFrameInMillimetres()
        {
            DisplayFormat df = DisplayFormat.TheInstance;
            AsiABGTransformationMatrix csOld = df.CoordinateSystem;
            try
            {
                df.CoordinateSystem = new AsiABGTransformationMatrix(1.0, 0.0, 0.0, 0.0, 0.0, Math.PI / 2);
                // display (1 mm, 0, 0) lies at origin + R * (0.001, 0, 0) = (1, -0.001, 0) m
                AsiPoint3D inst = df.UserUnitsToPointUnits(new AsiPoint3D(1.0, 0.0, 0.0));
                Assert.Equal(1.0, inst.X, 12);
                Assert.Equal(-0.001, inst.Y, 12);
                Assert.Equal(0.0, inst.Z, 12);

                // An arbitrary instrument point taken to user units and back must come out
                // unchanged.
                AsiPoint3D user = df.PointUnitsToUserUnits(new AsiPoint3D(1.2, -0.7, 3.0));
                AsiPoint3D back = df.UserUnitsToPointUnits(user);
                Assert.Equal(1.2, back.X, 9);
                Assert.Equal(-0.7, back.Y, 9);
                Assert.Equal(3.0, back.Z, 9);

                // A vector taken through user units and back keeps its components.
                AsiVector3D v = df.UserUnitsToVectorUnits(df.VectorUnitsToUserUnits(new AsiVector3D(0.0, 0.6, 0.8)));
                Assert.Equal(0.6, v.J, 12);
                Assert.Equal(0.8, v.K, 12);
                // Pi radians shows as 180, so angles are displayed in degrees.
                Assert.Equal(180.0, df.AngularUnitsToUserUnits(Math.PI), 12);
            }
            finally
            {
                df.CoordinateSystem = csOld;
            }
        }

        [Fact]
        public void PlaneLsqFindsCentroidAndNormalFacingTheInstrument()
        {
            AsiPoint3DCollection pts = new AsiPoint3DCollection();
            double[,] xy = { { 0, 0 }, { 1, 0 }, { 0, 1 }, { 1, 1 }, { 2, 0.5 }, { -1, 2 } };
            for (int i = 0; i < xy.GetLength(0); i++)
            {
                double x = xy[i, 0], y = xy[i, 1];
                // Every point lies exactly on z = 0.5x + 0.2y + 3.
                pts.Add(new AsiPoint3D(x, y, 0.5 * x + 0.2 * y + 3.0));
            }

            AsiPlane plane = AsiPlane.LSQ(pts);

            // Writing the plane as 0.5x + 0.2y - z + 3 = 0 gives the normal (0.5, 0.2, -1), whose
            // length is sqrt(1.29).
            double n = Math.Sqrt(0.25 + 0.04 + 1.0);
            // the plane faces the origin, so its normal points toward -Z here
            Assert.Equal(0.5 / n, plane.Vector.I, 9);
            Assert.Equal(0.2 / n, plane.Vector.J, 9);
            Assert.Equal(-1.0 / n, plane.Vector.K, 9);
            // The centroid is the mean of the points: x = 3 / 6 = 0.5 and y = 4.5 / 6 = 0.75.
            Assert.Equal(0.5, plane.Point.X, 12);
            Assert.Equal(0.75, plane.Point.Y, 12);
            Assert.Equal(0.5 * 0.5 + 0.2 * 0.75 + 3.0, plane.Point.Z, 12);
        }
    }
}
