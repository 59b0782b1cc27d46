using System;
using System.IO;
using System.Xml;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// One part of a calibration (settings, checks, measurements, calculations). A part is
    /// read-only once it is committed or complete. A plain CalData (the self test and environment
    /// checks) keeps only that flag.
    /// </summary>
    public class CalData
    {
        private const int c_nVerNum = 1;

        CalibrationData _dataParent;
        bool _bReadOnly = false;

        public CalData(CalibrationData dataParent)
        {
            _dataParent = dataParent;
        }

        public CalibrationData ParentData
        {
            get { return _dataParent; }
        }

        public bool IsReadOnly
        {
            get { return _bReadOnly; }
            set { _bReadOnly = value; }
        }

        public virtual void Reset()
        {
            _bReadOnly = false;
        }

        public virtual int Version
        {
            get { return c_nVerNum; }
        }

        public virtual void LoadRawData(StreamReader sr)
        {
        }

        public virtual void LoadFBBData(StreamReader sr)
        {
        }

        public virtual void LoadParameters(StreamReader sr)
        {
        }

        public virtual void XmlSerialize(XmlWriter xw)
        {
            xw.WriteStartElement("ClrCalData");
            xw.WriteAttributeString("Version", Version.ToString());
            xw.WriteAttributeString("IsReadOnly", IsReadOnly.ToString());
            xw.WriteEndElement();
        }

        public virtual void XmlDeserialize(XmlReader xr)
        {
            if (xr.NodeType != XmlNodeType.Element || xr.Name != "ClrCalData")
            {
                throw new Exception("Invalid XML Encountered in ClrCalData");
            }
            xr.MoveToAttribute("IsReadOnly");
            IsReadOnly = bool.Parse(xr.Value);
            xr.MoveToElement();
            // The element has no children, so one Read leaves the reader on the next node.
            xr.Read();
        }
    }
}
