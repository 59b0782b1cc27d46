/*
 * Holds the results of the compensation calculation and moves them to and from XML. The
 * constructor runs Reset, which zeroes every field. XmlSerialize writes all fields as attributes
 * of one ClrCompOut element, and XmlDeserialize reads the same attributes back by name, so the two
 * must keep the same attribute names. Numbers go through the invariant culture and doubles use the
 * "R" format, so a written value parses back unchanged whatever the machine's locale. The reader
 * must be on the element before XmlDeserialize and is moved past it afterwards.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Output of the compensation calculation besides the TMapper: the target pairs chosen for
    /// each fit (indices within a view; 0/0 = not chosen yet), the model sensitivities and the
    /// front/back spreads.
    /// </summary>
    public class CompOut
    {
        private const int c_nVerNum = 1;

        /// <summary>
        /// Each pair holds the two targets of one fit; 0 in both means none chosen yet, which is
        /// what Reset sets.
        /// </summary>
        public int m_n1_x0y0, m_n2_x0y0;
        public int m_n1_axay, m_n2_axay;
        public int m_n1_d2, m_n2_d2;
        public int m_n1_cm, m_n2_cm;
        /// <summary>Flying-ball view seen end-on; -100 when none was found.</summary>
        public int m_nEndOnView;
        public double m_dDaxay_model;
        public double m_dDd2_model;
        public double m_dDx0y0_model;
        public double m_dStdOutside;
        public double m_dStdExtraOutside;
        /// <summary>Spread of the front/back azimuth differences after the fit, in degrees.</summary>
        public double m_dStdAz_fb;
        /// <summary>Spread of the front/back elevation differences after the fit, in degrees.</summary>
        public double m_dStdEl_fb;

        public CompOut()
        {
            Reset();
        }

        public void Reset()
        {
            m_n1_x0y0 = m_n2_x0y0 = 0;
            m_n1_axay = m_n2_axay = 0;
            m_n1_d2 = m_n2_d2 = 0;
            m_n1_cm = m_n2_cm = 0;
            m_nEndOnView = 0;
            m_dDaxay_model = m_dDd2_model = m_dDx0y0_model = 0.0;
            m_dStdOutside = m_dStdExtraOutside = 0.0;
            m_dStdAz_fb = m_dStdEl_fb = 0.0;
        }

        /// <summary>Writes a complete ClrCompOut element, one attribute per field.</summary>
        public void XmlSerialize(XmlWriter xw)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            xw.WriteStartElement("ClrCompOut");
            xw.WriteAttributeString("Version", c_nVerNum.ToString(ci));
            xw.WriteAttributeString("m_n1_x0y0", m_n1_x0y0.ToString(ci));
            xw.WriteAttributeString("m_n2_x0y0", m_n2_x0y0.ToString(ci));
            xw.WriteAttributeString("m_n1_axay", m_n1_axay.ToString(ci));
            xw.WriteAttributeString("m_n2_axay", m_n2_axay.ToString(ci));
            xw.WriteAttributeString("m_n1_d2", m_n1_d2.ToString(ci));
            xw.WriteAttributeString("m_n2_d2", m_n2_d2.ToString(ci));
            xw.WriteAttributeString("m_n1_cm", m_n1_cm.ToString(ci));
            xw.WriteAttributeString("m_n2_cm", m_n2_cm.ToString(ci));
            xw.WriteAttributeString("m_nEndOnView", m_nEndOnView.ToString(ci));
            xw.WriteAttributeString("m_dDaxay_model", m_dDaxay_model.ToString("R", ci));
            xw.WriteAttributeString("m_dDd2_model", m_dDd2_model.ToString("R", ci));
            xw.WriteAttributeString("m_dDx0y0_model", m_dDx0y0_model.ToString("R", ci));
            xw.WriteAttributeString("m_dStdOutside", m_dStdOutside.ToString("R", ci));
            xw.WriteAttributeString("m_dStdExtraOutside", m_dStdExtraOutside.ToString("R", ci));
            xw.WriteAttributeString("m_dStdAz_fb", m_dStdAz_fb.ToString("R", ci));
            xw.WriteAttributeString("m_dStdEl_fb", m_dStdEl_fb.ToString("R", ci));
            xw.WriteEndElement();
        }

        /// <summary>Reads the element XmlSerialize writes and moves past it.</summary>
        public void XmlDeserialize(XmlReader xr)
        {
            // The check looks only at the current node, so a reader still on the XML declaration
            // or on whitespace fails here; callers must move onto the element first.
            if (xr.NodeType != XmlNodeType.Element || xr.Name != "ClrCompOut")
            {
                throw new Exception("Invalid XML Encountered in ClrCompOut");
            }
            // GetAttribute does not move the reader and looks each attribute up by name, so the
            // order of attributes in the file does not matter.
            m_n1_x0y0 = ReadInt(xr, "m_n1_x0y0");
            m_n2_x0y0 = ReadInt(xr, "m_n2_x0y0");
            m_n1_axay = ReadInt(xr, "m_n1_axay");
            m_n2_axay = ReadInt(xr, "m_n2_axay");
            m_n1_d2 = ReadInt(xr, "m_n1_d2");
            m_n2_d2 = ReadInt(xr, "m_n2_d2");
            m_n1_cm = ReadInt(xr, "m_n1_cm");
            m_n2_cm = ReadInt(xr, "m_n2_cm");
            m_nEndOnView = ReadInt(xr, "m_nEndOnView");
            m_dDaxay_model = ReadDouble(xr, "m_dDaxay_model");
            m_dDd2_model = ReadDouble(xr, "m_dDd2_model");
            m_dDx0y0_model = ReadDouble(xr, "m_dDx0y0_model");
            m_dStdOutside = ReadDouble(xr, "m_dStdOutside");
            m_dStdExtraOutside = ReadDouble(xr, "m_dStdExtraOutside");
            m_dStdAz_fb = ReadDouble(xr, "m_dStdAz_fb");
            m_dStdEl_fb = ReadDouble(xr, "m_dStdEl_fb");
            // One Read is enough because XmlSerialize writes the element with no content, which
            // closes it as an empty element; the reader lands on whatever node follows.
            xr.Read();
        }

        private static int ReadInt(XmlReader xr, string strName)
        {
            // A missing attribute gives null, and int.Parse then throws ArgumentNullException;
            // malformed text throws FormatException. Fields read before the failing one have
            // already been overwritten.
            return int.Parse(xr.GetAttribute(strName), CultureInfo.InvariantCulture);
        }

        private static double ReadDouble(XmlReader xr, string strName)
        {
            return double.Parse(xr.GetAttribute(strName), CultureInfo.InvariantCulture);
        }
    }
}
