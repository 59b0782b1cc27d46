/*
 * Builds calibration readings from a fixed table of target positions, gives them a known error
 * through a TMapper, and checks that the CalCalc fits recover that TMapper within tolerance.
 * Reading turns one azimuth, elevation and range into a measurement and applies the error.
 * InnerViews and Outer build the inner views and the outer-station pairs that QuickCompInsertion
 * and FullFullComp take, and FbbViews adds the bar views for the flying-ball fit. The second test
 * runs Evaluate_x0y0 and both SelectPair_d2cm calls before FullFullComp to fill the CompOut ball
 * indices; the third test sets those indices by hand.
 */
using System;
using System.Collections.Generic;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Calibration data made from known target positions: eight inner views (the instrument
    /// turned by 45 degrees each time), each a trihedral, eight front-sight balls and the same
    /// balls back-sight (front form, FrontSite false); an outer station that measures the d2 pair
    /// (balls 1, 2) and the cm pair (balls 3, 4). The readings get a known error through
    /// Calibrate(false, truth); the fits must find it again.
    /// </summary>
    public class CalCalcTests
    {
        /// <summary>
        /// Multiplying by this converts degrees to radians.
        /// </summary>
        private const double D2R = Math.PI / 180;
        /// <summary>
        /// Tolerance for the angular terms dA1, dA2, dA3, dAx, dAy and dEl_ElS.
        /// </summary>
        private const double DANTH = 6.54e-06;
        /// <summary>
        /// Tolerance for the offset terms dX0, dY0 and dD2.
        /// </summary>
        private const double DRTH = 0.0000254;

        // az (deg), el (deg), range (m) in the first view; ball 0 is the trihedral
        private static readonly double[,] s_Targets =
        {
            { -157.5, 0, 3.0 },
            { 10, 25, 2.5 }, { -170, 5, 2.8 }, { 100, -10, 2.0 }, { -80, 15, 2.2 },
            { 20, 50, 1.5 }, { 60, 20, 4.0 }, { -125, 35, 3.0 }, { -40, -15, 5.0 },
        };
        /// <summary>
        /// Position of the outer station in the frame of the first view, where the s_Targets points
        /// are placed.
        /// </summary>
        private static readonly AsiPoint3D s_Station = new AsiPoint3D(6.0, -1.0, 0.0);

        /// <summary>
        /// atan2(sin, cos) wraps the azimuth into (-pi, pi], so a shifted angle stays in range:
        /// -157.5 deg + 7 * 45 deg gives 157.5 deg. Every reading starts as a tooling ball with
        /// confidence 100; InnerViews changes the type for the trihedral.
        /// </summary>
        private static CalDriveFileMeasurement Reading(double az, double el, double r, bool bFront, TMapper truth)
        {
            CalDriveFileMeasurement m = new CalDriveFileMeasurement();
            m.TargetType = TargetType.ToolingBall;
            m.FrontSite = bFront;
            m.Confidence = 100;
            m.AER = new AzElRange(Math.Atan2(Math.Sin(az), Math.Cos(az)), el, r);
            m.Calibrate(false, truth);
            return m;
        }

        /// <summary>
        /// Each view holds 1 + 8 + 8 = 17 readings, so the eight views give 136, and view v starts
        /// at index 17v.
        /// </summary>
        private static CalDriveFileMeasurement[] InnerViews(TMapper truth)
        {
            List<CalDriveFileMeasurement> list = new List<CalDriveFileMeasurement>();
            int nBalls = s_Targets.GetLength(0);
            for (int v = 0; v < 8; v++)
            {
                double shift = v * Math.PI / 4;
                for (int side = 0; side < 3; side++)
                {
                    // Side 0 covers only index 0, the trihedral; sides 1 and 2 cover balls 1 to 8.
                    for (int i = (side == 0 ? 0 : 1); i < (side == 0 ? 1 : nBalls); i++)
                    {
                        // Only the azimuth changes from view to view. side != 2 marks the
                        // trihedral and the first ball set as front sight.
                        CalDriveFileMeasurement m = Reading(s_Targets[i, 0] * D2R + shift, s_Targets[i, 1] * D2R, s_Targets[i, 2], side != 2, truth);
                        if (side == 0)
                        {
                            m.TargetType = TargetType.TGT_TRIHEDRAL_110;
                        }
                        list.Add(m);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>Three outer groups of one ball pair, seen from the outer station.</summary>
        private static CalDriveFileMeasurement[] Outer(int nBall1, int nBall2, TMapper truth)
        {
            // Each ball is placed in Cartesian form from its first-view position, shifted by the
            // station and turned back into azimuth, elevation and range as seen from the station.
            // The three groups are identical, giving 6 readings.
            List<CalDriveFileMeasurement> list = new List<CalDriveFileMeasurement>();
            for (int g = 0; g < 3; g++)
            {
                foreach (int i in new int[] { nBall1, nBall2 })
                {
                    AsiPoint3D p = new AzElRange(s_Targets[i, 0] * D2R, s_Targets[i, 1] * D2R, s_Targets[i, 2]).ToAsiPoint3D();
                    AzElRange aer = new AzElRange(new AsiPoint3D(p.X - s_Station.X, p.Y - s_Station.Y, p.Z - s_Station.Z));
                    list.Add(Reading(aer.Az, aer.El, aer.Range, true, truth));
                }
            }
            return list.ToArray();
        }

        [Fact]
        public void QuickCompInsertionRecoversRotationAndTiltTerms()
        {
            TMapper truth = new TMapper();
            truth.dA1 = 1.5e-4; truth.dA2 = -1.0e-4; truth.dA3 = 0.8e-4;
            truth.dAx = 1.2e-4; truth.dAy = -0.9e-4;
            TMapper map = new TMapper();

            int nRet = new CalCalc().QuickCompInsertion(InnerViews(truth), map, new CompOut());

            Assert.Equal(0, nRet);
            Assert.InRange(map.dA1 - truth.dA1, -DANTH, DANTH);
            Assert.InRange(map.dA2 - truth.dA2, -DANTH, DANTH);
            Assert.InRange(map.dA3 - truth.dA3, -DANTH, DANTH);
            Assert.InRange(map.dAx - truth.dAx, -DANTH, DANTH);
            Assert.InRange(map.dAy - truth.dAy, -DANTH, DANTH);
        }

        [Fact]
        public void FullFullCompRecoversTheModelAsTheCalculationPageRunsIt()
        {
            TMapper truth = new TMapper();
            truth.dA1 = 1.5e-4; truth.dA2 = -1.0e-4; truth.dA3 = 0.8e-4;
            truth.dAx = 1.2e-4; truth.dAy = -0.9e-4;
            truth.dX0 = 2.0e-4; truth.dY0 = -1.5e-4; truth.dD2 = 1.0e-4; truth.dEl_ElS = 0.7e-4;
            CalDriveFileMeasurement[] inner = InnerViews(truth);
            // 9 * 2 - 1 = 17, which is exactly the readings of view 0.
            CalDriveFileMeasurement[] view0 = new CalDriveFileMeasurement[s_Targets.GetLength(0) * 2 - 1];
            Array.Copy(inner, view0, view0.Length);
            CalDriveFileMeasurement[] outer = Outer(1, 2, truth);
            CalDriveFileMeasurement[] front = Outer(3, 4, truth);
            CompOut co = new CompOut();
            TMapper map = new TMapper();
            CalCalc calc = new CalCalc();

            // Pair choice and the APT fit, in the order the calculation page uses them
            Assert.Equal(0, calc.Evaluate_x0y0(view0, view0.Length / 2 + 1, null, co));
            Assert.Equal(0, calc.SelectPair_d2cm(outer, view0, co, false));
            Assert.Equal(0, calc.SelectPair_d2cm(front, view0, co, true));
            // The fits are expected to pick the same balls that Outer was built from: 1 and 2 for
            // d2, 3 and 4 for cm.
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { co.m_n1_d2, co.m_n2_d2, co.m_n1_cm, co.m_n2_cm });
            // No flying-ball readings are passed here, so the count that goes with them is 0.
            int nRet = calc.FullFullComp(inner, outer, front, new CalDriveFileMeasurement[0], 0, map, co, 2);

            Assert.Equal(0, nRet);
            Assert.InRange(map.dA1 - truth.dA1, -DANTH, DANTH);
            Assert.InRange(map.dA2 - truth.dA2, -DANTH, DANTH);
            Assert.InRange(map.dA3 - truth.dA3, -DANTH, DANTH);
            Assert.InRange(map.dAx - truth.dAx, -DANTH, DANTH);
            Assert.InRange(map.dAy - truth.dAy, -DANTH, DANTH);
            Assert.InRange(map.dEl_ElS - truth.dEl_ElS, -DANTH, DANTH);
            Assert.InRange(map.dX0 - truth.dX0, -DRTH, DRTH);
            Assert.InRange(map.dY0 - truth.dY0, -DRTH, DRTH);
            Assert.InRange(map.dD2 - truth.dD2, -DRTH, DRTH);
        }

        /// <summary>
        /// A bar of five balls (along u, off it along w) in the three flying-ball views: across
        /// the beam from -48 to 34 deg elevation, across from -7 to 45 deg, and end-on. Per view
        /// the balls front sight, then back sight held as the instrument gives them.
        /// </summary>
        private static CalDriveFileMeasurement[] FbbViews(TMapper truth)
        {
            // Each row gives a ball's offset along u, then along w, in the bar's own frame.
            double[,] bar = { { 0, 0 }, { 0.6, 0.12 }, { 1.2, 0 }, { 1.8, -0.12 }, { 2.4, 0 } };
            double[][] views = { // origin, u, w
                new[] { 1.0, -1.5, 0.9, 0, 1, 0, 1, 0, 0 },
                new[] { -1.0, -0.2, 1.2, 0.3, 0.9, 0.3, 1, 0, -1 },
                new[] { -0.35, 0.25, -1.2, -0.25, 0.2, -1, 0.2, 0.25, 0 } };
            List<CalDriveFileMeasurement> list = new List<CalDriveFileMeasurement>();
            foreach (double[] v in views)
            {
                // Dividing the bar offsets by the lengths of u and w makes the offsets distances
                // along unit directions, even though the u and w rows are not unit vectors.
                double nu = Math.Sqrt(v[3] * v[3] + v[4] * v[4] + v[5] * v[5]), nw = Math.Sqrt(v[6] * v[6] + v[7] * v[7] + v[8] * v[8]);
                foreach (bool bFront in new[] { true, false })
                {
                    for (int k = 0; k < 5; k++)
                    {
                        double a = bar[k, 0] / nu, b = bar[k, 1] / nw;
                        AzElRange aer = new AzElRange(new AsiPoint3D(v[0] + a * v[3] + b * v[6], v[1] + a * v[4] + b * v[7], v[2] + a * v[5] + b * v[8]));
                        CalDriveFileMeasurement m = Reading(aer.Az, aer.El, aer.Range, bFront, truth);
                        // A back-sight reading has the error applied with FrontSite false and is
                        // then flipped into the form the instrument reports.
                        m.AER = bFront ? m.AER : m.AER.Flip();
                        list.Add(m);
                    }
                }
            }
            return list.ToArray();
        }

        [Fact]
        public void FactoryAngleFitRecoversTheFlyingBallTermsFromInstrumentBackSights()
        {
            TMapper truth = new TMapper();
            truth.dA1 = 1.5e-4; truth.dA2 = -1.0e-4; truth.dA3 = 0.8e-4; truth.dAx = 1.2e-4; truth.dAy = -0.9e-4;
            truth.dX0 = 2.0e-4; truth.dY0 = -1.5e-4; truth.dD2 = 1.0e-4; truth.dEl_ElS = 0.7e-4;
            truth.dD1 = 1.0e-4; truth.dC_minus = 0.6e-4; truth.dA3_a2 = 0.5e-4; truth.dA3_b2 = -0.4e-4;
            CompOut co = new CompOut();
            // These indices are set directly here; the second test has Evaluate_x0y0 and
            // SelectPair_d2cm choose them instead.
            co.m_n1_x0y0 = 1; co.m_n2_x0y0 = 5; co.m_n1_d2 = 1; co.m_n2_d2 = 2; co.m_n1_cm = 3; co.m_n2_cm = 4;
            TMapper map = new TMapper();
            CalDriveFileMeasurement[] fbb = FbbViews(truth);

            // As the calculation page runs it for FactoryAngle: ALIGN = balls per view, mode 1
            int nRet = new CalCalc().FullFullComp(InnerViews(truth), Outer(1, 2, truth), Outer(3, 4, truth), fbb, fbb.Length / 3 / 2, map, co, 1);

            Assert.Equal(0, nRet);
            // The third view, index 2, is expected to be found as the end-on view.
            Assert.Equal(2, co.m_nEndOnView);
            foreach (string strCoef in new[] { "dA1", "dA2", "dA3", "dAx", "dAy", "dEl_ElS", "dA3_a2", "dA3_b2", "dC_minus", "dX0", "dY0", "dD1", "dD2" })
            {
                // Each coefficient is read by its field name; GetField returns null for a name
                // TMapper lacks, and the GetValue call then throws.
                System.Reflection.FieldInfo fi = typeof(TMapper).GetField(strCoef);
                Assert.InRange((double)fi.GetValue(map) - (double)fi.GetValue(truth), -1e-6, 1e-6);
            }
        }

        [Fact]
        public void AViewWithoutItsTrihedralGivesTheMissingViewCode()
        {
            CalDriveFileMeasurement[] inner = InnerViews(new TMapper());
            // view 3 lies in azimuth sector 3; its trihedral is the first reading of the view
            inner[3 * (s_Targets.GetLength(0) * 2 - 1)].Confidence = 0;

            // Each method is expected to return a base code plus the sector of the missing view: 9
            // + 3 for FullFullComp and 7 + 3 for QuickCompInsertion.
            Assert.Equal(9 + 3, new CalCalc().FullFullComp(inner, Outer(1, 2, new TMapper()), Outer(3, 4, new TMapper()),
                new CalDriveFileMeasurement[0], 0, new TMapper(), new CompOut(), 2));
            Assert.Equal(7 + 3, new CalCalc().QuickCompInsertion(inner, new TMapper(), new CompOut()));
        }

        [Fact]
        public void TB_TransformFindsARigidTransformFromWeightedPoints()
        {
            // The first three arguments are the translation and the last three are the angles, as
            // GeometryTests checks for this type.
            AsiABGTransformationMatrix known = new AsiABGTransformationMatrix(0.3, -0.2, 2.0, 0.1, -0.05, 0.2);
            double[,] nom = { { 0, 0, 0 }, { 1, 0, 0.2 }, { 0, 1.2, 0 }, { 0.3, 0.4, 1.0 }, { -0.8, 0.5, 0.6 } };
            CalDriveFileMeasurement[] meas = new CalDriveFileMeasurement[5];
            for (int i = 0; i < 5; i++)
            {
                meas[i] = new CalDriveFileMeasurement();
                meas[i].PointNom = new AsiPoint3D(nom[i, 0], nom[i, 1], nom[i, 2]);
                // Each measured point is the known transform applied to its nominal point, so
                // TB_Transform has to find that transform again.
                meas[i].Point = known.Multiply(meas[i].PointNom);
                meas[i].AER = AzElRange.FromPoint(meas[i].Point);
            }
            AsiABGTransformationMatrix found = new AsiABGTransformationMatrix();

            Assert.Equal(0, CalCalc.TB_Transform(meas, new double[] { 1, 1, 1, 1, 1 }, 5, found, new TMapper()));
            Assert.Equal(known.Matrix.Alpha, found.Matrix.Alpha, 9);
            Assert.Equal(known.Matrix.Beta, found.Matrix.Beta, 9);
            Assert.Equal(known.Matrix.Gamma, found.Matrix.Gamma, 9);
            Assert.Equal(known.Origin.X, found.Origin.X, 9);
            Assert.Equal(known.Origin.Y, found.Origin.Y, 9);
            Assert.Equal(known.Origin.Z, found.Origin.Z, 9);

            // With weights 1, 0, 1, 0, 0 only two points count, and two points leave the rotation
            // about the line through them free; code 4 is expected.
            Assert.Equal(4, CalCalc.TB_Transform(meas, new double[] { 1, 0, 1, 0, 0 }, 5, new AsiABGTransformationMatrix(), new TMapper()));
        }
    }
}
