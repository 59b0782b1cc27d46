/*
 * Holds the data of one whole calibration and writes it out as XML. CalibrationData builds its
 * seven parts in its constructor and gives each a reference to itself; this is how a wizard page
 * reaches other parts, for example when the settings page has the measurement views built.
 * CalSettingsData keeps the settings with their defaults and writes its two drive files through
 * the same helpers the measuring views use. Backup walks the parts in a fixed order and lets each
 * write its own element.
 */
using System;
using System.IO;
using System.Xml;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.UI.ClrCtrls
{
    /// <summary>
    /// Settings of a calibration: its type, the drive files that list the targets, and the files
    /// the measurements and the fitted parameters are written to. Committing the settings page
    /// makes them read-only, after which the measurement views are built.
    /// </summary>
    public class CalSettingsData : CalData
    {
        private const int c_nVerNum = 1;

        CalType _calType = CalType.Angle;
        CalDriveFile _driveFile = new CalDriveFile();
        CalDriveFile _fbbDriveFile = new CalDriveFile();
        bool _bSkipTrihedral = false;
        /// <summary>
        /// A new calibration starts with the quick-calibration count of inner views; the settings
        /// page clamps the stored value into 1 to 36 when it shows it.
        /// </summary>
        int _nDataCollectionViews = CalMeasurementData.NUM_QUICK_CAL_INNERVIEWS;
        /// <summary>
        /// The default output files go to the temporary folder, and the backup file name is derived
        /// from the raw data log name.
        /// </summary>
        string _strParametersFile = Path.Combine(Path.GetTempPath(), "ClrCalParameters.txt");
        string _strDataLogFile = Path.Combine(Path.GetTempPath(), "ClrCalRawData.txt");

        public CalSettingsData(CalibrationData dataParent)
            : base(dataParent)
        {
        }

        public CalType CalibrationType
        {
            get { return _calType; }
            set { _calType = value; }
        }

        public CalDriveFile DriveFile
        {
            get { return _driveFile; }
            set { _driveFile = value; }
        }

        public CalDriveFile FBBDriveFile
        {
            get { return _fbbDriveFile; }
            set { _fbbDriveFile = value; }
        }

        public bool DataCollectionSkipTrihedral
        {
            get { return _bSkipTrihedral; }
            set { _bSkipTrihedral = value; }
        }

        public int DataCollectionNbViews
        {
            get { return _nDataCollectionViews; }
            set { _nDataCollectionViews = value; }
        }

        public string ParametersFile
        {
            get { return _strParametersFile; }
            set { _strParametersFile = value; }
        }

        public string DataLogFile
        {
            get { return _strDataLogFile; }
            set { _strDataLogFile = value; }
        }

        /// <summary>
        /// Clears the read-only flag and replaces both drive files with empty ones; the type, view
        /// count, trihedral option and file names are kept.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _driveFile = new CalDriveFile();
            _fbbDriveFile = new CalDriveFile();
        }

        public override int Version
        {
            get { return c_nVerNum; }
        }

        public override void XmlSerialize(XmlWriter xw)
        {
            xw.WriteStartElement("ClrCalSettingsData");
            xw.WriteAttributeString("Version", Version.ToString());
            xw.WriteAttributeString("IsReadOnly", IsReadOnly.ToString());
            // The type is written by name and read back with Enum.Parse, so renaming a CalType
            // member stops files written with the old name from loading.
            xw.WriteAttributeString("CalibrationType", CalibrationType.ToString());
            xw.WriteAttributeString("DataCollectionSkipTrihedral", DataCollectionSkipTrihedral.ToString());
            xw.WriteAttributeString("DataCollectionNbViews", DataCollectionNbViews.ToString());
            xw.WriteAttributeString("ParametersFile", ParametersFile);
            xw.WriteAttributeString("DataLogFile", DataLogFile);
            // Each drive file gets its own wrapper element holding a Transform and one Measurement
            // per target.
            xw.WriteStartElement("DriveFile");
            CalMeasView.XmlSerializeDriveFile(xw, DriveFile);
            xw.WriteEndElement();
            xw.WriteStartElement("FBBDriveFile");
            CalMeasView.XmlSerializeDriveFile(xw, FBBDriveFile);
            xw.WriteEndElement();
            xw.WriteEndElement();
        }

        public override void XmlDeserialize(XmlReader xr)
        {
            if (xr.NodeType != XmlNodeType.Element || xr.Name != "ClrCalSettingsData")
            {
                throw new Exception("Invalid XML Encountered in ClrCalSettingsData");
            }
            // All attributes are read while the reader is still on the start element. A missing
            // flag or count gives null and its parse throws, while a missing file name is simply
            // taken as null.
            IsReadOnly = bool.Parse(xr.GetAttribute("IsReadOnly"));
            CalibrationType = (CalType)Enum.Parse(typeof(CalType), xr.GetAttribute("CalibrationType"));
            DataCollectionSkipTrihedral = bool.Parse(xr.GetAttribute("DataCollectionSkipTrihedral"));
            DataCollectionNbViews = int.Parse(xr.GetAttribute("DataCollectionNbViews"), System.Globalization.CultureInfo.InvariantCulture);
            ParametersFile = xr.GetAttribute("ParametersFile");
            DataLogFile = xr.GetAttribute("DataLogFile");
            // Moves into the children; ReadStartElement then skips any whitespace before
            // DriveFile.
            xr.Read();
            xr.ReadStartElement("DriveFile");
            DriveFile = CalMeasView.XmlDeserializeDriveFile(xr);
            // The drive-file reader stops on this wrapper's end tag, so each ReadEndElement closes
            // one wrapper and the last one closes ClrCalSettingsData.
            xr.ReadEndElement();
            xr.ReadStartElement("FBBDriveFile");
            FBBDriveFile = CalMeasView.XmlDeserializeDriveFile(xr);
            xr.ReadEndElement();
            xr.ReadEndElement();
        }
    }

    /// <summary>
    /// The whole of one calibration: settings, the checks made before measuring (linearization,
    /// self test, environment), the measurements, the calculations and the environment check at
    /// the end. Backup writes it all as XML beside the raw data log.
    /// </summary>
    public class CalibrationData
    {
        private const int c_nVerNum = 1;

        /// <summary>
        /// These are public fields, so a caller can swap a part; Parts reads the current fields
        /// each time it is used.
        /// </summary>
        public CalSettingsData Settings;
        public CalLinearizationData Linearization;
        public CalData SelfTest;
        public CalData Environment;
        public CalMeasurementData Measurements;
        public CalCalculationData Calculations;
        public CalData EndingEnvironment;

        public CalibrationData()
        {
            // Each part receives this object as its parent, which is what ParentData returns.
            Settings = new CalSettingsData(this);
            Linearization = new CalLinearizationData(this);
            SelfTest = new CalData(this);
            Environment = new CalData(this);
            Measurements = new CalMeasurementData(this);
            Calculations = new CalCalculationData(this);
            EndingEnvironment = new CalData(this);
        }

        CalData[] Parts
        {
            // A new array on every call, in the fixed order Backup writes: settings first, the
            // ending environment check last.
            get { return new CalData[] { Settings, Linearization, SelfTest, Environment, Measurements, Calculations, EndingEnvironment }; }
        }

        /// <summary>
        /// The backup file: the raw data log's name with the extension ".xml".
        /// </summary>
        public string BackupFile
        {
            // For example, a log named ClrCalRawData.txt is backed up to ClrCalRawData.xml in the
            // same folder, and a log name with no extension just gets .xml added.
            get { return Path.ChangeExtension(Settings.DataLogFile, ".xml"); }
        }

        public void Backup()
        {
            string strFile = BackupFile;
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            // XmlWriter.Create replaces any existing file of that name, and disposing the writer
            // closes it even if a part throws while writing.
            using (XmlWriter xw = XmlWriter.Create(strFile, xws))
            {
                xw.WriteStartElement("ClrCalibrationData");
                // Only the root's own version goes here; each part writes its own version on its
                // own element.
                xw.WriteAttributeString("Version", c_nVerNum.ToString());
                foreach (CalData part in Parts)
                {
                    part.XmlSerialize(xw);
                }
                xw.WriteEndElement();
            }
        }
    }
}
