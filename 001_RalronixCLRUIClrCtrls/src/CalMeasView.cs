/*
 * Keeps the measuring views of a calibration and turns their targets to and from XML. Each view
 * holds its own CalDriveFile built from a drive file, and its measurements are recorded there. The
 * static drive-file writer and reader are also used by the settings part, so both rely on one
 * layout: a Transform element followed by Measurement elements, and a change on one side needs the
 * same change on the other. Subclasses wrap the base content in their own element and check that
 * element's name on load.
 */
using System;
using System.Globalization;
using System.Xml;

using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// One measuring view of a calibration: a named copy of the drive file's targets, measured
    /// from one instrument position. The view is complete when every target is measured.
    /// Subclasses write their own element around the base content (name, read-only flag, targets).
    /// </summary>
    public abstract class CalMeasView : CalData
    {
        /// <summary>
        /// Init and XmlDeserialize both replace this object rather than edit it, so code that kept
        /// the object returned by Targets still holds the old one after either call.
        /// </summary>
        protected CalDriveFile _driveFile;
        string _strName = "";

        public CalMeasView(CalibrationData calData)
            : base(calData)
        {
            // Starts with no measurements, so a view that was never initialized reports
            // MeasurementComplete as false.
            _driveFile = new CalDriveFile();
        }

        public string Name
        {
            get { return _strName; }
            set { _strName = value; }
        }

        public CalDriveFile Targets
        {
            get { return _driveFile; }
        }

        /// <summary>
        /// Takes a copy of the drive file's targets.
        /// </summary>
        public virtual void Init(CalDriveFile df)
        {
            _driveFile = new CalDriveFile(df);
        }

        /// <summary>
        /// Forgets every measurement of the view; the targets stay.
        /// </summary>
        public void Clear()
        {
            _driveFile.Reset();
            IsReadOnly = false;
        }

        /// <summary>
        /// A view with no targets is never complete. For example, three targets with one not yet
        /// measured give false, and all three measured give true.
        /// </summary>
        public virtual bool MeasurementComplete
        {
            get
            {
                if (_driveFile.Measurements.Count == 0)
                    return false;
                foreach (CalDriveFileMeasurement m in _driveFile.Measurements)
                {
                    if (!m.MeasurementComplete)
                        return false;
                }
                return true;
            }
        }

        #region XML Serialization

        /// <summary>
        /// Uses the round-trip format with the invariant culture, so 0.1 is written as "0.1" even
        /// under a culture that uses a decimal comma, and D reads it back as the same value.
        /// </summary>
        static string R(double d)
        {
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An absent attribute gives null, which double.Parse rejects with an exception, so every
        /// attribute the writer produced must be present on load.
        /// </summary>
        static double D(XmlReader xr, string strName)
        {
            return double.Parse(xr.GetAttribute(strName), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the view's name, read-only flag and targets; the caller writes the enclosing
        /// element.
        /// </summary>
        public override void XmlSerialize(XmlWriter xw)
        {
            // Name and IsReadOnly are child elements here, not the attributes the base CalData
            // writes.
            xw.WriteElementString("Name", Name);
            xw.WriteElementString("IsReadOnly", IsReadOnly.ToString());
            xw.WriteStartElement("Targets");
            XmlSerializeDriveFile(xw, _driveFile);
            xw.WriteEndElement();
        }

        public override void XmlDeserialize(XmlReader xr)
        {
            // ReadElementString expects the elements in the written order (Name, then IsReadOnly,
            // then Targets), and any other order throws.
            Name = xr.ReadElementString("Name");
            IsReadOnly = bool.Parse(xr.ReadElementString("IsReadOnly"));
            xr.ReadStartElement("Targets");
            // The reader stops on the Targets end tag, and ReadEndElement then consumes it.
            _driveFile = XmlDeserializeDriveFile(xr);
            xr.ReadEndElement();
        }

        /// <summary>
        /// Writes the drive file's transform and one Measurement element per target.
        /// </summary>
        internal static void XmlSerializeDriveFile(XmlWriter xw, CalDriveFile df)
        {
            // The transform is written as an origin and three angles, the six values SetTransform
            // takes back on load.
            AsiABGTransformationMatrix tr = df.Transform;
            xw.WriteStartElement("Transform");
            xw.WriteAttributeString("X", R(tr.Origin.X));
            xw.WriteAttributeString("Y", R(tr.Origin.Y));
            xw.WriteAttributeString("Z", R(tr.Origin.Z));
            xw.WriteAttributeString("Alpha", R(tr.Matrix.Alpha));
            xw.WriteAttributeString("Beta", R(tr.Matrix.Beta));
            xw.WriteAttributeString("Gamma", R(tr.Matrix.Gamma));
            xw.WriteEndElement();
            // Each target becomes one empty Measurement element that carries only attributes, so
            // the reader can move past it with a single Read.
            foreach (CalDriveFileMeasurement m in df.Measurements)
            {
                xw.WriteStartElement("Measurement");
                xw.WriteAttributeString("TargetName", m.TargetName);
                xw.WriteAttributeString("TargetType", ((int)m.TargetType).ToString());
                xw.WriteAttributeString("FrontSite", m.FrontSite.ToString());
                xw.WriteAttributeString("SearchRadius", R(m.SearchRadius));
                xw.WriteAttributeString("Xnom", R(m.Xnom));
                xw.WriteAttributeString("Ynom", R(m.Ynom));
                xw.WriteAttributeString("Znom", R(m.Znom));
                xw.WriteAttributeString("MeasurementComplete", m.MeasurementComplete.ToString());
                xw.WriteAttributeString("Confidence", R(m.Confidence));
                xw.WriteAttributeString("Temperature", R(m.Temperature));
                xw.WriteAttributeString("Az", R(m.Az));
                xw.WriteAttributeString("El", R(m.El));
                xw.WriteAttributeString("Range", R(m.Range));
                xw.WriteAttributeString("X", R(m.X));
                xw.WriteAttributeString("Y", R(m.Y));
                xw.WriteAttributeString("Z", R(m.Z));
                xw.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads what XmlSerializeDriveFile wrote; the reader is left after the last target.
        /// </summary>
        internal static CalDriveFile XmlDeserializeDriveFile(XmlReader xr)
        {
            CalDriveFile df = new CalDriveFile();
            xr.MoveToContent();
            // Transform is optional on load; without it, the new drive file keeps its default
            // transform.
            if (xr.NodeType == XmlNodeType.Element && xr.Name == "Transform")
            {
                df.Transform.SetTransform(D(xr, "X"), D(xr, "Y"), D(xr, "Z"), D(xr, "Alpha"), D(xr, "Beta"), D(xr, "Gamma"));
                xr.Read();
                xr.MoveToContent();
            }
            // The loop ends at the first node that is not a Measurement element, normally the end
            // tag of the enclosing element, which the caller then reads.
            while (xr.NodeType == XmlNodeType.Element && xr.Name == "Measurement")
            {
                CalDriveFileMeasurement m = new CalDriveFileMeasurement();
                m.DriveFile = df;
                m.TargetName = xr.GetAttribute("TargetName");
                m.TargetType = (TargetType)int.Parse(xr.GetAttribute("TargetType"), CultureInfo.InvariantCulture);
                m.FrontSite = bool.Parse(xr.GetAttribute("FrontSite"));
                m.SearchRadius = D(xr, "SearchRadius");
                m.Xnom = D(xr, "Xnom");
                m.Ynom = D(xr, "Ynom");
                m.Znom = D(xr, "Znom");
                m.MeasurementComplete = bool.Parse(xr.GetAttribute("MeasurementComplete"));
                m.Confidence = D(xr, "Confidence");
                m.Temperature = D(xr, "Temperature");
                // Measured angles, range and coordinates are restored through AER and Point, built
                // from the same attributes the writer took from Az, El, Range, X, Y and Z.
                m.AER = new AzElRange(D(xr, "Az"), D(xr, "El"), D(xr, "Range"));
                m.Point = new AsiPoint3D(D(xr, "X"), D(xr, "Y"), D(xr, "Z"));
                df.Measurements.Add(m);
                // Read followed by MoveToContent steps past the empty element and any whitespace
                // to the next sibling.
                xr.Read();
                xr.MoveToContent();
            }
            return df;
        }

        #endregion
    }

    /// <summary>
    /// Inner view: the drive file's targets as listed there, the trihedral first, then the
    /// tooling balls in front sight and again in back sight.
    /// </summary>
    public class CalMeasViewInner : CalMeasView
    {
        private const int c_nVerNum = 1;

        public CalMeasViewInner(CalibrationData calData)
            : base(calData)
        {
        }

        public override void Init(CalDriveFile df)
        {
            base.Init(df);
            // Makes the same Reset call that Clear makes, so the inner view starts over from the
            // copied targets.
            Targets.Reset();
        }

        public override void XmlSerialize(XmlWriter xw)
        {
            // The enclosing element carries the version, and the base writes the content inside
            // it.
            xw.WriteStartElement("ClrCalMeasViewInner");
            xw.WriteAttributeString("Version", Version.ToString());
            base.XmlSerialize(xw);
            xw.WriteEndElement();
        }

        public override void XmlDeserialize(XmlReader xr)
        {
            if (xr.NodeType != XmlNodeType.Element || xr.Name != "ClrCalMeasViewInner")
            {
                throw new Exception("Invalid XML Encountered in ClrCalMeasViewInner");
            }
            // Moves into the element's content; the base then reads Name, IsReadOnly and Targets,
            // and ReadEndElement closes the element.
            xr.Read();
            base.XmlDeserialize(xr);
            xr.ReadEndElement();
        }

        public override int Version
        {
            get { return c_nVerNum; }
        }
    }
}
