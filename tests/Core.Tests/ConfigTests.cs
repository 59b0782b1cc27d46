/*
 * Checks that the compensation configuration text parses into typed settings, survives edits and
 * writes back out so that a second parse sees the same values. It also checks that TMapper XML can
 * be read from inside an enclosing element. The first test edits values through property setters
 * and through the SelfTestConstants value, then parses the ToString output again. The second test
 * writes a Mapper element followed by a sibling and steps the reader by hand around
 * XmlDeserialize.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Ralronix.CLR.Core;
using Xunit;

namespace Core.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Each section name stands in brackets, and each line holds a key followed by its value.
        /// The trailing // text is checked to survive the write-back, and the comma-separated list
        /// is quoted.
        /// </summary>
        const string c_strCfg =
            "[Environment]\n" +
            "StandardPressure         1013.25                  // mbar\n" +
            "StandardTemperature      20\n" +
            "\n" +
            "[Hardware]\n" +
            "FiberLengths             \"12.500000000, 3.000000000\"\n" +
            "\n" +
            "[Self test constants]\n" +
            "MirrorStdThreshold       0.00001\n" +
            "MirrorQualityThreshold   50\n" +
            "RefArmQualityThreshold   60\n" +
            "MirrorOffsetThreshold    0.0001\n" +
            "CurrentMirrorOffset      0.25\n" +
            "\n" +
            "[CirclePointingModel]\n" +
            "Enable                   True\n";

        [Fact]
        public void CompensationConfigTextReadsAndWritesBack()
        {
            CfgCompensation cfg = new CfgCompensation();
            Assert.True(cfg.FromString(c_strCfg), cfg.ParsingError);

            Assert.Equal(1013.25, cfg.StandardPressure);
            // A null section finds Enable from its key alone; the second parse reads it again with
            // the section named.
            Assert.Equal("True", cfg[null, "Enable"]);
            // HeadLength does not appear in the text, so it reads as NaN, not 0.
            Assert.True(double.IsNaN(cfg.HeadLength));
            SelfTestConstants stc = cfg.SelfTestConstants;
            // RefArmNominal is not a key in the self-test section; it equals the first fiber
            // length from [Hardware].
            Assert.Equal(12.5, stc.RefArmNominal);
            Assert.Equal(60.0, stc.RefArmQualityThreshold);

            // as the self test stores a new mirror offset
            stc.MirrorOffset += 0.5;
            // The edited constants are assigned back before ToString, and 0.25 + 0.5 gives the
            // 0.75 checked after parsing again.
            cfg.SelfTestConstants = stc;
            cfg.StandardTemperature = 21.5;
            cfg.CfgName = "Head 2";

            string strOut = cfg.ToString();
            Assert.Contains("// mbar", strOut);
            CfgCompensation cfg2 = new CfgCompensation();
            Assert.True(cfg2.FromString(strOut), cfg2.ParsingError);
            Assert.Equal(0.75, cfg2.SelfTestConstants.MirrorOffset);
            Assert.Equal(new double[] { 12.5, 3.0 }, cfg2.FiberLengths);
            Assert.Equal(21.5, cfg2.StandardTemperature);
            Assert.Equal(1013.25, cfg2.StandardPressure);
            Assert.Equal("True", cfg2["CirclePointingModel", "Enable"]);
            Assert.Equal("Head 2", cfg2.CfgName);

            // A single fiber length is written without a comma.
            cfg2.FiberLengths = new double[] { 12.5 };
            // Setting FiberLengths also moves RefArmNominal, which follows the first length.
            Assert.Equal(12.5, cfg2.SelfTestConstants.RefArmNominal);
        }

        [Fact]
        public void TMapperXmlRoundTripsInsideItsWrapper()
        {
            TMapper mapper = new TMapper();
            mapper.dA1 = 1.5e-5;
            mapper.dD2 = -0.003;
            mapper.dTc = 68.2;

            // written and read the way the calibration data wraps it
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter xw = XmlWriter.Create(sb, settings))
            {
                xw.WriteStartElement("ClrCalCalculationData");
                xw.WriteStartElement("Mapper");
                mapper.XmlSerialize(xw);
                xw.WriteEndElement();
                xw.WriteElementString("After", "x");
                xw.WriteEndElement();
            }

            TMapper back = new TMapper();
            using (XmlReader xr = XmlReader.Create(new StringReader(sb.ToString())))
            {
                xr.MoveToContent();
                // The first Read moves to the Mapper start tag and the second moves onto its first
                // child, where XmlDeserialize starts. ReadEndElement then consumes </Mapper>, so
                // landing on After shows the deserializer stopped at the Mapper end tag.
                xr.Read();
                Assert.Equal("Mapper", xr.Name);
                xr.Read();
                back.XmlDeserialize(xr);
                xr.ReadEndElement();
                Assert.Equal("After", xr.Name);
            }
            Assert.Equal(1.5e-5, back.dA1);
            Assert.Equal(-0.003, back.dD2);
            Assert.Equal(68.2, back.dTc);
        }
    }
}
