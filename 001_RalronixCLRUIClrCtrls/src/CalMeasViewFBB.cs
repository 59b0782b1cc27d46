/*
 * Adapts a calibration measurement view to the FBB drive file. On Init it drops general trihedral
 * targets and turns each sphere target into two measurements, one flagged front-site and an
 * appended copy flagged back-site. A view counts as complete only when all of its measurements are
 * complete. XML persistence wraps the base view's own serialization in a versioned
 * ClrCalMeasViewFBB element, so the base reader and writer must run between this element's start
 * and end tags.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    public class CalMeasViewFBB : CalMeasView
    {
        public CalMeasViewFBB(CalibrationData calData)
            : base(calData)
        {
        }

        private const int c_nVerNum = 1;

        public override void Init(CalDriveFile df)
        {
            base.Init(df);

            if (Targets != null)
            {
                for (int i = 0; i < Targets.Measurements.Count; i++)
                {
                    if (Targets.Measurements[i].TargetType == TargetType.TR_GEN_TRIHEDRAL)
                    {
                        // The post-decrement makes the next pass re-check slot i, which now holds
                        // the element that shifted down. Without it, two trihedrals in a row at 0
                        // and 1 would leave the second in place.
                        Targets.Measurements.RemoveAt(i--);
                    }
                }

                // The count is fixed before the loop so copies appended at the end are not visited
                // and duplicated again; for example, three spheres become six measurements, not an
                // endless loop.
                int nCountBeforeLoop = Targets.Measurements.Count;
                for (int i = 0; i < nCountBeforeLoop; i++)
                {
                    if (Targets.Measurements[i].TargetType == TargetType.TR_FBB_SPHERE)
                    {
                        CalDriveFileMeasurement cdfm = new CalDriveFileMeasurement(Targets.Measurements[i]);
                        Targets.Measurements[i].FrontSite = true;
                        cdfm.FrontSite = false;
                        Targets.Measurements.Add(cdfm);
                    }
                }
                // Called only after the measurement list has reached its final form.
                Targets.Reset();
            }
        }

        public override bool MeasurementComplete
        {
            get
            {
                // An empty measurement list falls through the loop and reports complete.
                foreach (CalDriveFileMeasurement m in Targets.Measurements)
                {
                    if (!m.MeasurementComplete)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public override void XmlSerialize(XmlWriter xw)
        {
            xw.WriteStartElement("ClrCalMeasViewFBB");
            xw.WriteAttributeString("Version", Version.ToString());
            base.XmlSerialize(xw);
            xw.WriteEndElement();
        }
        public override void XmlDeserialize(XmlReader xr)
        {
            if (xr.NodeType != XmlNodeType.Element || xr.Name != "ClrCalMeasViewFBB")
            {
                throw new Exception("Invalid XML Encountered in ClrCalMeasViewFBB");
            }
            xr.MoveToAttribute("Version");
            int nTempVersion = int.Parse(xr.Value, System.Globalization.CultureInfo.InvariantCulture);
            // Read steps past this element's start tag so the base reader sees its own element
            // first; ReadEndElement then consumes this element's closing tag.
            xr.Read();
            base.XmlDeserialize(xr);
            xr.ReadEndElement();
        }
        public int Version
        {
            get { return c_nVerNum; }
        }        
    }
}
