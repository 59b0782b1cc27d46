/*
 * Holds one calibration record made of a linearity value and the time it was taken, and stores it
 * as a single XML element whose fields are all attributes. Reset puts both fields back to their
 * initial defaults. XmlSerialize and XmlDeserialize use the same attribute names and formats, so a
 * written element reads back to the same values.
 */
using System;

using Ralronix.CLR.Controller;
using Ralronix.CLR.Comm;
using ArcSecond.Gemini.MathLibCS;

using System.Xml.Serialization;
using System.Xml;

using Ralronix.CLR.Core;


namespace Ralronix.CLR.UI.ClrCtrls
{
    public class CalLinearizationData : CalData
    {
        #region Constants

        /// <summary>
        /// Written into the Version attribute by XmlSerialize through the Version property.
        /// </summary>
        const int c_nVerNum = 1;

        #endregion

        #region Members

        /// <summary>
        /// NaN means no linearity has been recorded; Reset puts this value back.
        /// </summary>
        double  _rLin = double.NaN;
        DateTime _tmLin = DateTime.Now;

        #endregion

        #region Construction
        public CalLinearizationData(CalibrationData dataParent)
            : base(dataParent)
        {
        }

        #endregion

        #region Methods

        public override void Reset()
        {
            // The base record resets first, then this record's own fields return to their
            // field-initializer defaults.
            base.Reset();

            _rLin = double.NaN;
            _tmLin = DateTime.Now;
        }

        #endregion

        #region Properties

        public double Linearity
        {
            get { return _rLin; }
            set { _rLin = value; }
        }


        public DateTime TimeOfLinearity
        {
            get { return _tmLin; }
            set { _tmLin = value; }
        }

        #endregion

        #region XML Persistance

        public override void XmlSerialize(XmlWriter xw)
        {
            xw.WriteStartElement("ClrCalLinearizationData");

            xw.WriteAttributeString("Version", Version.ToString());
            xw.WriteAttributeString("IsReadOnly", IsReadOnly.ToString());
            // Round-trip format with the invariant culture lets Double.Parse in XmlDeserialize
            // rebuild the exact value; NaN is written as "NaN" and parses back as NaN.
            xw.WriteAttributeString("Lin", Linearity.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            // Raw ticks rebuild the same instant through new DateTime(ticks), but the DateTimeKind
            // is not stored, so the value read back has Kind Unspecified.
            xw.WriteAttributeString("Time", TimeOfLinearity.Ticks.ToString());

            xw.WriteEndElement();
        }
        public override void XmlDeserialize(XmlReader xr)
        {
            // The reader must already be positioned on this element's start tag; any other node
            // throws.
            if (xr.NodeType != XmlNodeType.Element ||
                xr.Name != "ClrCalLinearizationData")
            {
                throw new Exception("Invalid XML Encountered in ClrCalLinearizationData");
            }

            xr.MoveToAttribute("Version");
            int nVer = Int32.Parse(xr.Value, System.Globalization.CultureInfo.InvariantCulture);

            xr.MoveToAttribute("IsReadOnly");
            // Boolean.Parse accepts the "True" and "False" text that bool.ToString wrote.
            IsReadOnly = Boolean.Parse(xr.Value);

            xr.MoveToAttribute("Lin");
            Linearity = Double.Parse(xr.Value, System.Globalization.CultureInfo.InvariantCulture);

            xr.MoveToAttribute("Time");

            TimeOfLinearity = new DateTime(Int64.Parse(xr.Value, System.Globalization.CultureInfo.InvariantCulture));

            // Moves the reader past this attribute-only element so the caller continues at the
            // next node.
            xr.Read();
        }

        public override int Version
        {
            get
            {
                return c_nVerNum;
            }
        }

        #endregion
    }
}
