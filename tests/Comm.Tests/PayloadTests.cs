/*
 * Round-trips each payload type through Wire.RoundTrip, which packs it under its ClrCode with
 * transaction id 42, parses the bytes back with TransactionParser and asserts that the parser
 * rebuilt the same generic payload type, code, id and success flag. A failure inside RoundTrip
 * therefore points at the code-to-type mapping or the framing, while a failure in a test body
 * points at a single field. The tests group the payloads by subject: position and instrument
 * settings, measurements, scans and scan data, charts and signal processing, and environment,
 * configuration and host discovery. Some fields that are never set are still checked where their
 * value matters, such as Quiet and Doppler staying false.
 */
using System.Net;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;
using Xunit;

namespace Comm.Tests
{
    /// <summary>
    /// Each payload the jobs exchange, packed and parsed back under the code it travels with.
    /// </summary>
    public class PayloadTests
    {
        [Fact]
        public void PositionVersionAndSettings()
        {
            TxnClrPosition pos = new TxnClrPosition();
            pos.Set(4.5, -0.3, 0.2);
            pos.Wrap = true;
            pos.Compensation = Compensation.COMPENSATION_ALL;
            pos.IsHomed = true;
            // The returned value is the payload rebuilt from the bytes, not pos itself, so every
            // assert below reads what came back through ToBytes and the parser.
            TxnClrPosition p = Wire.RoundTrip(ClrCode.SetPosition, pos);
            Assert.Equal(new double[] { 4.5, -0.3, 0.2 }, new double[] { p.Range, p.Az, p.El });
            // Quiet is never set, so asserting it false shows that the two flags set true come
            // back without turning it on.
            Assert.True(p.Wrap && p.IsHomed && !p.Quiet);
            Assert.Equal(Compensation.COMPENSATION_ALL, p.Compensation);

            TxnVersion ver = new TxnVersion();
            // Major and Minor are given values so the packed payload is not mostly defaults, but
            // only Revision is read back.
            ver.MajorVersion = 3; ver.MinorVersion = 1; ver.Revision = 9;
            Assert.Equal(9u, Wire.RoundTrip(ClrCode.GetVersion, ver).Revision);

            // The laser intensity payload is built through its constructor rather than property
            // setters, and 55 must come back as Intensity.
            Assert.Equal(55, Wire.RoundTrip(ClrCode.SetRedLaserIntensity, new TxnLaserIntensity(55)).Intensity);
            TxnClrFocusLimits lim = new TxnClrFocusLimits();
            lim.MinLimit = 1.5; lim.MaxLimit = 30;
            Assert.Equal(30, Wire.RoundTrip(ClrCode.GetFocusLimits, lim).MaxLimit);
            TxnClrCameraFocus cf = new TxnClrCameraFocus();
            cf.CameraFocus = 0.75;
            Assert.Equal(0.75, Wire.RoundTrip(ClrCode.SetCameraFocus, cf).CameraFocus);
            // GetCameraZoom is a Get code but still carries TxnClrCameraZoom, so the parser must
            // map both Get and Set codes to these payload types.
            TxnClrCameraZoom cz = new TxnClrCameraZoom();
            cz.CameraZoom = 2.5;
            Assert.Equal(2.5, Wire.RoundTrip(ClrCode.GetCameraZoom, cz).CameraZoom);
            TxnClrCameraZoomFactor zf = new TxnClrCameraZoomFactor();
            zf.CameraZoomFactor = 1.25;
            Assert.Equal(1.25, Wire.RoundTrip(ClrCode.SetCameraZoomFactor, zf).CameraZoomFactor);
            TxnClrCameraAutoFocus af = new TxnClrCameraAutoFocus();
            af.AutoFocusEnabled = true;
            Assert.True(Wire.RoundTrip(ClrCode.SetCameraAutoFocusEnable, af).AutoFocusEnabled);
            TxnClrEnableRedLaserFocus rf = new TxnClrEnableRedLaserFocus();
            rf.Enable = true;
            Assert.True(Wire.RoundTrip(ClrCode.SetEnableRedLaserFocus, rf).Enable);
            TxnClrFocusStage fs = new TxnClrFocusStage();
            // The laser type is cast from the number 2 rather than named, so the test checks only
            // that the raw enum value survives the round trip.
            fs.LaserType = (LaserType)2;
            Assert.Equal((LaserType)2, Wire.RoundTrip(ClrCode.SetActiveFocus, fs).LaserType);
            TxnClrScannerInfo si = new TxnClrScannerInfo();
            si.ScannerType = ScannerType.Ralronix_3d11_Large_Scanner;
            si.MceRev = 4;
            // The enum and the revision number are both read from the same parsed copy, si2.
            TxnClrScannerInfo si2 = Wire.RoundTrip(ClrCode.GetScannerInfo, si);
            Assert.Equal(ScannerType.Ralronix_3d11_Large_Scanner, si2.ScannerType);
            Assert.Equal(4, si2.MceRev);
        }

        [Fact]
        public void Measurements()
        {
            TxnClrMeasure ball = new TxnClrMeasure();
            ball.TargetType = TargetType.ToolingBall;
            ball.Range1 = 5.5; ball.Az1 = 0.1; ball.El1 = -0.2; ball.Quality = 88;
            TxnClrMeasure b = Wire.RoundTrip(ClrCode.Measure, ball);
            Assert.Equal(new double[] { 5.5, 0.1, -0.2, 88 }, new double[] { b.Range1, b.Az1, b.El1, b.Quality });
            // Compensation is never set on ball, so this checks that the parsed copy carries
            // Ambient when nothing was chosen.
            Assert.Equal(Compensation.Ambient, b.Compensation);

            TxnClrMeasureTrihedral tri = new TxnClrMeasureTrihedral();
            tri.TargetType = TargetType.Trihedral;
            tri.Range = 3; tri.Alpha = 0.1; tri.Beta = 0.2; tri.Gamma = 0.3;
            // Four payload types in this test travel under the Measure code, so the parsed type
            // cannot follow from the code alone; RoundTrip's type assert checks that the parser
            // still rebuilt TxnClrMeasureTrihedral.
            TxnClrMeasureTrihedral t = Wire.RoundTrip(ClrCode.Measure, tri);
            Assert.Equal(new double[] { 3, 0.1, 0.2, 0.3 }, new double[] { t.Range, t.Alpha, t.Beta, t.Gamma });

            // The generic measure takes an input-parameter type and an aux-data type; only
            // Stacking and the spiral aux fields are set and checked.
            TxnClrMeasure<MeasureInputParmsScanlines, MeasureSpiralData> spiral = new TxnClrMeasure<MeasureInputParmsScanlines, MeasureSpiralData>();
            spiral.TargetType = TargetType.Spiral;
            spiral.InputParms.Stacking = 3;
            spiral.AuxData.TermRadius = 0.02f;
            spiral.AuxData.IsScan = false;
            var s = Wire.RoundTrip(ClrCode.Measure, spiral);
            Assert.Equal(3, s.InputParms.Stacking);
            Assert.Equal(0.02f, s.AuxData.TermRadius);
            Assert.False(s.AuxData.IsScan);

            var pattern = new TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>();
            pattern.TargetType = TargetType.UserPatternMetrology;
            // Aux data with a variable-length array: two points are sent, so the length and the
            // values of the second point show that both the count and the order survive.
            pattern.AuxData.Points = new AzElRange[] { new AzElRange(0.1, 0.2, 3), new AzElRange(0.4, 0.5, 6) };
            var pm = Wire.RoundTrip(ClrCode.Measure, pattern);
            Assert.Equal(2, pm.AuxData.Points.Length);
            // AzElRange is constructed as (az, el, range), so the second point (0.4, 0.5, 6) must
            // come back as Az 0.4, El 0.5 and Range 6.
            Assert.Equal(new double[] { 0.4, 0.5, 6 }, new double[] { pm.AuxData.Points[1].Az, pm.AuxData.Points[1].El, pm.AuxData.Points[1].Range });

            var tape = new TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>();
            tape.TargetType = TargetType.Tape;
            tape.InputParms.TapeWidth = 0.025f;
            tape.AuxData.Start = new AzElRange(0.1, 0.0, 4);
            tape.AuxData.End = new AzElRange(0.3, 0.1, 5);
            // Tape is the only payload here sent under MeasureEdge instead of Measure.
            var tp = Wire.RoundTrip(ClrCode.MeasureEdge, tape);
            Assert.Equal(0.025f, tp.InputParms.TapeWidth);
            Assert.Equal(new double[] { 0.3, 0.1, 5 }, new double[] { tp.AuxData.End.Az, tp.AuxData.End.El, tp.AuxData.End.Range });
        }

        [Fact]
        public void ScansAndScanData()
        {
            TxnClrScan scan = new TxnClrScan();
            scan.Range1 = 4; scan.Az1 = 0.1; scan.El1 = 0.2; scan.Range2 = 5; scan.Az2 = 0.3; scan.El2 = 0.4;
            scan.ScanRate = 0.05; scan.Doppler = true; scan.FocusValue = 7.5; scan.Focus = 2;
            scan.ScanType = ScanDataModel.DATA_PLUS_Q; scan.TargetType = TargetType.PVI;
            scan.PVIParams.PointsPerSegment = 12; scan.PVIParams.BoxDimension = 0.01;
            // Radial carries the full scan request: both end points, rate, Doppler flag, focus,
            // scan and target type, and PVI parameters. The asserts pick at least one field from
            // each of these groups.
            TxnClrScan sc = Wire.RoundTrip(ClrCode.Radial, scan);
            Assert.Equal(new double[] { 4, 0.4, 0.05, 7.5 }, new double[] { sc.Range1, sc.El2, sc.ScanRate, sc.FocusValue });
            Assert.True(sc.Doppler);
            Assert.Equal(2, sc.Focus);
            Assert.Equal(ScanDataModel.DATA_PLUS_Q, sc.ScanType);
            Assert.Equal(TargetType.PVI, sc.TargetType);
            Assert.Equal(12, sc.PVIParams.PointsPerSegment);
            Assert.Equal(0.01, sc.PVIParams.BoxDimension);

            // one point travels in the main block, more in the aux block
            foreach (int n in new int[] { 1, 3 })
            {
                TxnClrScanData data = new TxnClrScanData();
                data.ScanData = new AzElRangeVectorQuality[n];
                // Point i gets range 5 + i and quality 90 + i, so for n = 3 the last point has
                // range 7 and quality 92, which the asserts recompute as 5 + n - 1 and 90 + n - 1.
                for (int i = 0; i < n; i++)
                    data.ScanData[i] = new AzElRangeVectorQuality(new AzElRange(0.1 * i, 0.2, 5 + i), new AzElRange(), 90 + i);
                TxnClrScanData d = Wire.RoundTrip(ClrCode.ScanlineDataAvailable, data);
                Assert.Equal(n, d.ScanData.Length);
                // The last point is checked rather than the first because, for n = 3, it is one of
                // the points that travel outside the main block.
                Assert.Equal(5 + n - 1, d.ScanData[n - 1].Point.Range);
                Assert.Equal(90 + n - 1, d.ScanData[n - 1].Quality);
            }

            TxnClrStareScanData stare = new TxnClrStareScanData();
            // AzElRangeQuality takes range first, unlike AzElRange, so (7, 0.3, 0.4, 66) must come
            // back as Range 7, Az 0.3, El 0.4 and Quality 66.
            stare.ScanData = new AzElRangeQuality[] { new AzElRangeQuality(6, 0.1, 0.2, 77), new AzElRangeQuality(7, 0.3, 0.4, 66) };
            TxnClrStareScanData st = Wire.RoundTrip(ClrCode.StareScanLineDataAvailable, stare);
            Assert.Equal(new double[] { 7, 0.3, 0.4, 66 }, new double[] { st.ScanData[1].Range, st.ScanData[1].Az, st.ScanData[1].El, st.ScanData[1].Quality });

            TxnClrSectionCut cut = new TxnClrSectionCut();
            cut.ScanEnd = new AzElRange(0.5, 0.6, 7);
            cut.MaxPointsToMeasure = 40;
            // Section cut carries an end point and a point limit; 40 must come back unchanged.
            TxnClrSectionCut ct = Wire.RoundTrip(ClrCode.SectionCut, cut);
            Assert.Equal(new double[] { 0.5, 0.6, 7 }, new double[] { ct.ScanEnd.Az, ct.ScanEnd.El, ct.ScanEnd.Range });
            Assert.Equal(40, ct.MaxPointsToMeasure);
        }

        [Fact]
        public void ChartsSignalProcessingAndLinearization()
        {
            // Running both chart types through the same payload shows that the title and the data
            // arrays come back the same whichever type is set.
            foreach (ChartType type in new ChartType[] { ChartType.XY, ChartType.YOutOfRange })
            {
                TxnClrChart chart = new TxnClrChart();
                // The title and the label hold spaces, parentheses, a hyphen and a dot, so string
                // packing is exercised beyond plain letters.
                chart.Title = "IR Power (P-U)";
                chart.XLabel = "kHz (5.0 m)";
                chart.ChartType = type;
                chart.X = new float[] { 1, 2, 3 };
                chart.Y = new float[] { 10, 20, 30 };
                TxnClrChart c = Wire.RoundTrip(ClrCode.ChartDataAvailable, chart);
                Assert.Equal("IR Power (P-U)", c.Title);
                // Assert.Equal on arrays compares element by element, so X and Y must keep both
                // their length and their order.
                Assert.Equal(chart.X, c.X);
                Assert.Equal(chart.Y, c.Y);
            }

            TxnClrSigProc sig = new TxnClrSigProc();
            // Doppler is left unset and is checked false below, alongside the two flags set true.
            sig.RefMixingFreq = 2.5; sig.FFTSize = 2048; sig.Set = true; sig.FarLosActive = true;
            TxnClrSigProc sp = Wire.RoundTrip(ClrCode.SigProc, sig);
            Assert.Equal(2.5, sp.RefMixingFreq);
            Assert.Equal(2048u, sp.FFTSize);
            Assert.True(sp.Set && sp.FarLosActive && !sp.Doppler);

            TxnClrLinearization lin = new TxnClrLinearization();
            // The status string travels with the numeric progress fields and must come back as the
            // same text.
            lin.CurDeviation = 0.002f; lin.CurIteration = 3; lin.Status = "Iteration 3";
            TxnClrLinearization l = Wire.RoundTrip(ClrCode.LinearizeDataAvailable, lin);
            Assert.Equal(0.002f, l.CurDeviation);
            Assert.Equal("Iteration 3", l.Status);
        }

        [Fact]
        public void EnvironmentConfigurationAndDiscovery()
        {
            TxnClrEnvironment env = new TxnClrEnvironment();
            // Values are written through the indexer keyed by ClrEnvironment but read back as
            // TemperatureAir and TemperatureHead, so the test ties each indexer key to its named
            // property.
            env[ClrEnvironment.TemperatureAir] = 19.5;
            env[ClrEnvironment.TemperatureHead] = 22.0;
            env[ClrEnvironment.FiberLaserPD] = 3.0;
            TxnClrEnvironment e = Wire.RoundTrip(ClrCode.EnvironmentDataAvailable, env);
            Assert.Equal(19.5, e.TemperatureAir);
            Assert.Equal(22.0, e.TemperatureHead);
            // FiberLaserPD is read back through the indexer, since no named property is used for
            // it.
            Assert.Equal(3.0, e[ClrEnvironment.FiberLaserPD]);

            // the configuration text comes back in the class that holds its type
            TxnClrConfiguration cfg = new TxnClrConfiguration();
            CfgLinearization linCfg = new CfgLinearization();
            linCfg.CurrentError = 0.0015;
            cfg.Type = ConfigType.Linearization;
            // File is set true and checked after parsing, alongside the configuration object.
            cfg.File = true;
            cfg.ConfigData = linCfg;
            TxnClrConfiguration c = Wire.RoundTrip(ClrCode.TxnConfiguration, cfg);
            Assert.True(c.File);
            // ConfigData comes back typed as the base, so Assert.IsType checks that the parser
            // rebuilt a CfgLinearization for type Linearization and hands it back cast, letting
            // CurrentError be compared.
            Assert.Equal(0.0015, Assert.IsType<CfgLinearization>(c.ConfigData).CurrentError);

            // The generic configuration is created for its group type and filled through a
            // two-part indexer of section and key.
            CfgGeneric sensor = new CfgGeneric(ConfigType.CfgGroup_SensorCal);
            sensor["SensorCal", "CameraModel"] = "1";
            cfg = new TxnClrConfiguration();
            cfg.Type = ConfigType.CfgGroup_SensorCal;
            cfg.ConfigData = sensor;
            // The same payload type is sent under SetConfig this time rather than
            // TxnConfiguration.
            c = Wire.RoundTrip(ClrCode.SetConfig, cfg);
            // The value is written under section "SensorCal" but read with a null section, so the
            // test expects a lookup by key alone to find it.
            Assert.Equal("1", Assert.IsType<CfgGeneric>(c.ConfigData)[null, "CameraModel"]);

            TxnConfigIds ids = new TxnConfigIds();
            ids.Ids = new ConfigType[] { ConfigType.Linearization, ConfigType.UISettings };
            // The id array is compared element by element, so both order and count must survive.
            Assert.Equal(ids.Ids, Wire.RoundTrip(ClrCode.GetConfigIds, ids).Ids);

            // ClrHost is not a transaction: it is packed with ToBytes and rebuilt by its
            // byte-array constructor directly, with no parser involved.
            ClrHost host = new ClrHost(new ClrHost(IPAddress.Loopback, 4100, "CLR-7", HostType.Clr300).ToBytes());
            Assert.Equal(4100, host.Port);
            Assert.Equal("CLR-7", host.HostName);
            // The host type given to the constructor comes back through the Status property.
            Assert.Equal(HostType.Clr300, host.Status);
        }
    }
}
