/*
 * Holds the measurement section of a calibration: a list of inner views, an optional outer view, a
 * list of FBB views and an optional compensation configuration. Init sizes these views by
 * calibration type once the settings section is read-only, then raises OnViewsInitialized.
 * LoadRawData and LoadFBBData rebuild views from tab-separated text, and WriteRawDataLog writes
 * inner and outer measurements back in that form. XML persistence uses a fixed child order:
 * CompensationCfg (optional), InnerViews (required), OuterView (optional), FBBViews (optional).
 * Reset discards the views, while Clear keeps them, empties each one and makes the section
 * writable again.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;

using Ralronix.CLR.Core;
using System.Windows.Forms;

#endregion

namespace Ralronix.CLR.UI.ClrCtrls
{
    public class CalMeasurementData : CalData
    {
        #region Zircon vars

        private const int c_nVerNum = 1;

        /// <summary>
        /// Inner view count for a quick calibration.
        /// </summary>
        internal const int NUM_QUICK_CAL_INNERVIEWS = 9;

        /// <summary>
        /// Besides the angle view count, this value is the exact number of tab-separated fields a
        /// line must have to be accepted by LoadRawData and LoadFBBData.
        /// </summary>
        private const int NUM_ANGLE_CAL_INNERVIEWS = 12;

        private const int NUM_FACTORY_CAL_INNERVIEWS = 18;

        private const int NUM_ANGLE_CAL_OUTERVIEW_MEASUREMENTS = 9;

        private const int NUM_FACTORY_CAL_OUTERVIEW_MEASUREMENTS = 9;

        private const int NUM_FACTORY_CAL_FBBVIEWS = 3;

        /// <summary>
        /// Stays null until assigned through CompensationCfg or read from XML; XmlSerialize leaves
        /// out the element while it is null.
        /// </summary>
        private CfgCompensation _cfgCompensation = null;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised at the end of each Init call that gets past the read-only check, whatever the
        /// calibration type.
        /// </summary>
        public event EventHandler OnViewsInitialized;

        #endregion

        #region Public Interface functions...

        public CalMeasurementData(CalibrationData dataParent)
            : base(dataParent)
        {

        }


        /// <summary>
        /// Returns false and builds nothing while the settings section is still editable. For
        /// Quick, Angle and FactoryAngle, existing views are kept when there are already enough of
        /// them, so calling Init again does not discard recorded measurements. DataCollection
        /// always rebuilds its inner views.
        /// </summary>
        public bool Init()
        {
            if (!ParentData.Settings.IsReadOnly)
            {
                return false;
            }

            switch (ParentData.Settings.CalibrationType)
            {
                case CalType.Quick:
                    if (InnerViews.Count < NUM_QUICK_CAL_INNERVIEWS)
                    {
                        InnerViews.Clear();
                        CreateInnerViews(NUM_QUICK_CAL_INNERVIEWS);
                    }
                    break;
                case CalType.DataCollection:
                    InnerViews.Clear();
                    //Targets.Remove additional trihedrals before creating the inner views
                    for (int i = ParentData.Settings.DriveFile.Measurements.Count -1; ParentData.Settings.DataCollectionSkipTrihedral && i >=0; i--)
                    {
                        if (ParentData.Settings.DriveFile.Measurements[i].TargetType == TargetType.TR_GEN_TRIHEDRAL)
                        {
                            ParentData.Settings.DriveFile.Measurements.RemoveAt(i);
                        }
                    }
                    // The view count comes from settings rather than a constant.
                    CreateInnerViews(ParentData.Settings.DataCollectionNbViews);
                    break;
                case CalType.Angle:
                    if (InnerViews.Count < NUM_ANGLE_CAL_INNERVIEWS)
                    {
                        InnerViews.Clear();
                        CreateInnerViews(NUM_ANGLE_CAL_INNERVIEWS);
                    }

                    // Created only when missing, so an outer view loaded from XML or raw data is
                    // kept.
                    if (OuterView == null)
                    {
                        CreateOuterView(NUM_ANGLE_CAL_OUTERVIEW_MEASUREMENTS);
                    }

                    break;
                case CalType.FactoryAngle:
                    if (InnerViews.Count < NUM_FACTORY_CAL_INNERVIEWS)
                    {
                        InnerViews.Clear();
                        CreateInnerViews(NUM_FACTORY_CAL_INNERVIEWS);
                    }

                    if (OuterView == null)
                    {
                        CreateOuterView(NUM_FACTORY_CAL_OUTERVIEW_MEASUREMENTS);
                    }

                    // FBB views are initialised from FBBDriveFile, not from DriveFile.
                    if (FBBViews.Count < NUM_FACTORY_CAL_FBBVIEWS)
                    {
                        FBBViews.Clear();
                        CreateFBBViews();
                    }

                    break;
            }

            if (OnViewsInitialized != null)
            {
                OnViewsInitialized(this, EventArgs.Empty);
            }

            return true;
        }

        /// <summary>
        /// Unlike Clear, this drops every view object and restores the warning flag to its default;
        /// the next Init rebuilds the views.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _cfgCompensation = null;
            _bWarnIfMeasuringBeforeChecksComplete = true;
            _listViewsInner.Clear();
            OuterView = null;
            _listViewsFBB.Clear();
        }

        /// <summary>
        /// Keeps the view objects, empties each one and marks the whole section editable.
        /// </summary>
        public void Clear()
        {
            foreach (CalMeasViewInner mvi in InnerViews)
            {
                mvi.Clear();
            }

            if (OuterView != null)
            {
                OuterView.Clear();
            }

            foreach (CalMeasViewFBB mvfbb in FBBViews)
            {
                mvfbb.Clear();
            }

            this.IsReadOnly = false;
        }

        public CfgCompensation CompensationCfg
        {
            get { return _cfgCompensation; }
            set { _cfgCompensation = value; }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Each view gets a localized name with a 1-based suffix, for example "... 3" for i = 2,
        /// and is initialised from the settings drive file.
        /// </summary>
        private void CreateInnerViews(int nQty)
        {
            for (int i = 0; i < nQty; i++)
            {
                CalMeasViewInner mvi = new CalMeasViewInner(ParentData);
                mvi.Name = ClrUI.GetLocalStr("InnerView") + " " + (i + 1).ToString();
                mvi.Init(ParentData.Settings.DriveFile);

                this.InnerViews.Add(mvi);
            }
        }

        private bool _bWarnIfMeasuringBeforeChecksComplete = true;
        public bool WarnIfMeasuringBeforeChecksComplete
        {
            get { return _bWarnIfMeasuringBeforeChecksComplete; }
            set { _bWarnIfMeasuringBeforeChecksComplete = value; }
        }

        /// <summary>
        /// True only when the settings, linearization, self-test and environment sections are all
        /// read-only.
        /// </summary>
        public bool AreChecksComplete
        {
            get 
            {
                return (ParentData.Settings.IsReadOnly &&
                    ParentData.Linearization.IsReadOnly &&
                    ParentData.SelfTest.IsReadOnly &&
                    ParentData.Environment.IsReadOnly);
            }
        }

        private void CreateOuterView(int numMeasurements)
        {
            CalMeasViewOuter mvo = new CalMeasViewOuter(ParentData, numMeasurements);
            mvo.Name = ClrUI.GetLocalStr("OuterView");
            mvo.Init(ParentData.Settings.DriveFile);
            OuterView = mvo;
        }

        /// <summary>
        /// Names come from the localized keys FBBView1 to FBBView3 rather than a shared prefix plus
        /// number.
        /// </summary>
        private void CreateFBBViews()
        {
            for (int i = 0; i < NUM_FACTORY_CAL_FBBVIEWS; i++)
            {
                CalMeasViewFBB mvfbb = new CalMeasViewFBB(ParentData);
                mvfbb.Name = ClrUI.GetLocalStr("FBBView" + (i + 1).ToString());
                mvfbb.Init(ParentData.Settings.FBBDriveFile);

                this.FBBViews.Add(mvfbb);
            }
        }

        #endregion

        #region Private members...

        protected List<CalMeasViewInner> _listViewsInner = new List<CalMeasViewInner>();
        public List<CalMeasViewInner> InnerViews
        {
            get { return _listViewsInner; }
        }

        protected CalMeasViewOuter _viewOuter = null;
        public CalMeasViewOuter OuterView
        {
            get { return _viewOuter; }
            set { _viewOuter = value; }
        }

        protected List<CalMeasViewFBB> _listViewsFBB = new List<CalMeasViewFBB>();
        public List<CalMeasViewFBB> FBBViews
        {
            get { return _listViewsFBB; }
        }

        #endregion

        /// <summary>
        /// Reads to end of stream, trims each line, skips blank lines and splits on tabs. Trimming
        /// also strips leading and trailing tabs, so empty first or last fields disappear and
        /// change the field count.
        /// </summary>
        private static List<string[]> ReadFieldLines(StreamReader sr)
        {
            List<string[]> listFields = new List<string[]>();
            string strLine;
            while ((strLine = sr.ReadLine()) != null)
            {
                strLine = strLine.Trim();
                if (strLine.Length > 0)
                {
                    listFields.Add(strLine.Split('\t'));
                }
            }
            return listFields;
        }

        /// <summary>
        /// Accepts only lines with exactly 12 fields whose first two fields parse as integers. A
        /// positive view number sends the record to that inner view; zero or a negative number
        /// collects it for the outer view. Existing inner views are not cleared, so records are
        /// appended to whatever the views already hold.
        /// </summary>
        public override void LoadRawData(StreamReader sr)
        {
            List<CalDriveFileMeasurement> listCalDriveFileMeasurements = new List<CalDriveFileMeasurement>();

            List<string[]> listFields = ReadFieldLines(sr);
            foreach (string[] astrFields in listFields)
            {
                int nView = -1;
                int nTarget = -1;
                // The target number is parsed only to validate the line. The view number must also
                // not exceed the number of non-blank lines read.
                if (astrFields.Length == NUM_ANGLE_CAL_INNERVIEWS &&
                    int.TryParse(astrFields[0], out nView) && int.TryParse(astrFields[1], out nTarget) &&
                    nView <= listFields.Count)
                {
                    if (nView > 0)
                    {
                        CalDriveFileMeasurement cdfm = new CalDriveFileMeasurement();
                        cdfm.ParseFromRawData(astrFields);
                        cdfm.MeasurementComplete = true;

                        // Grows the list up to the requested view; for example, a first record for
                        // view 3 with no views yet creates views 1 to 3 as read-only. These views
                        // are not given a drive file through Init.
                        while (nView > this.InnerViews.Count)
                        {
                            CalMeasViewInner cmvi = new CalMeasViewInner(base.ParentData);
                            cmvi.IsReadOnly = true;
                            cmvi.Name = ClrUI.GetLocalStr("InnerView") + " " + (this.InnerViews.Count + 1).ToString();
                            this.InnerViews.Add(cmvi);
                        }
                        // The target name is the record's 1-based position within its view.
                        cdfm.TargetName = (this.InnerViews[nView - 1].Targets.Measurements.Count + 1).ToString();
                        this.InnerViews[nView - 1].Targets.Measurements.Add(cdfm);
                    }
                    else
                    {
                        CalDriveFileMeasurement cdfm = new CalDriveFileMeasurement();
                        cdfm.ParseFromRawData(astrFields);
                        cdfm.MeasurementComplete = true;
                        listCalDriveFileMeasurements.Add(cdfm);
                    }
                }
            }
            if (listCalDriveFileMeasurements.Count > 0)
            {
                // Outer records are taken four per step: entries 2i and 2i+1 from the first half
                // become -1a/-1b, and entries 2i and 2i+1 from the second half become -2a/-2b.
                // With 8 records, step 0 takes 0, 1, 4, 5 and step 1 takes 2, 3, 6, 7. With 10
                // records, records 4 and 9 are not added.
                this.OuterView = new CalMeasViewOuter(base.ParentData, listCalDriveFileMeasurements.Count / 4);
                this.OuterView.IsReadOnly = true;
                this.OuterView.Name = ClrUI.GetLocalStr("OuterView");

                int nNumMeasurements = listCalDriveFileMeasurements.Count / 4;
                int nSecondHalf = listCalDriveFileMeasurements.Count / 2;
                for (int i = 0; i < nNumMeasurements; i++)
                {
                    listCalDriveFileMeasurements[i * 2].TargetName = ClrUI.GetLocalStr("Tb") + " " + (i + 1).ToString() + "-1a";
                    this.OuterView.Targets.Measurements.Add(listCalDriveFileMeasurements[i * 2]);
                    listCalDriveFileMeasurements[i * 2 + 1].TargetName = ClrUI.GetLocalStr("Tb") + " " + (i + 1).ToString() + "-1b";
                    this.OuterView.Targets.Measurements.Add(listCalDriveFileMeasurements[i * 2 + 1]);

                    listCalDriveFileMeasurements[i * 2 + nSecondHalf].TargetName = ClrUI.GetLocalStr("Tb") + " " + (i + 1).ToString() + "-2a";
                    this.OuterView.Targets.Measurements.Add(listCalDriveFileMeasurements[i * 2 + nSecondHalf]);
                    listCalDriveFileMeasurements[i * 2 + nSecondHalf + 1].TargetName = ClrUI.GetLocalStr("Tb") + " " + (i + 1).ToString() + "-2b";
                    this.OuterView.Targets.Measurements.Add(listCalDriveFileMeasurements[i * 2 + nSecondHalf + 1]);
                }
            }
        }

        /// <summary>
        /// When any FBB view is already read-only, asks before overwriting; a No answer leaves the
        /// existing views untouched. Otherwise it clears the FBB views and rebuilds them from lines
        /// with view numbers of 1 or more, creating views as needed.
        /// </summary>
        public override void LoadFBBData(StreamReader sr)
        {
            bool bHaveData = false;
            foreach (CalMeasViewFBB mvfbb in FBBViews)
            {
                if (mvfbb.IsReadOnly)
                {
                    bHaveData = true;
                }
            }

            if (bHaveData)
            {
                // Button2, No, is the default answer.
                if (DialogResult.No == MessageBox.Show(ClrUI.GetLocalStr("WarningFBBDataExists"), ClrUI.GetLocalStr("CLRWarning"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                {
                    return;
                }
            }

            FBBViews.Clear();

            List<string[]> listFields = ReadFieldLines(sr);
            foreach (string[] astrFields in listFields)
            {
                int nView = -1;
                int nTarget = -1;
                if (astrFields.Length == NUM_ANGLE_CAL_INNERVIEWS &&
                    int.TryParse(astrFields[0], out nView) && int.TryParse(astrFields[1], out nTarget) &&
                    nView >= 1 && nView <= listFields.Count)
                {
                    CalDriveFileMeasurement cdfm = new CalDriveFileMeasurement();
                    cdfm.ParseFromRawData(astrFields);
                    cdfm.MeasurementComplete = true;

                    while (nView > this.FBBViews.Count)
                    {
                        CalMeasViewFBB cmvi = new CalMeasViewFBB(base.ParentData);
                        cmvi.IsReadOnly = true;
                        // Views numbered 1 to 3 use the matching FBBView key; higher numbers get
                        // the generic FBBView name plus their list position.
                        if (nView >= 1 && nView <= NUM_FACTORY_CAL_FBBVIEWS)
                        {
                            cmvi.Name = ClrUI.GetLocalStr("FBBView" + nView.ToString());
                        }
                        else
                        {
                            cmvi.Name = ClrUI.GetLocalStr("FBBView") + " " + (this.FBBViews.Count + 1).ToString();
                        }
                        this.FBBViews.Add(cmvi);
                    }
                    cdfm.TargetName = (this.FBBViews[nView - 1].Targets.Measurements.Count + 1).ToString();
                    this.FBBViews[nView - 1].Targets.Measurements.Add(cdfm);
                }
            }
        }

        /// <summary>
        /// Writes a header, then each inner measurement with its 1-based view and target numbers,
        /// then outer measurements with view 0. Any exception is swallowed, so a failed write gives
        /// no sign to the caller.
        /// </summary>
        public void WriteRawDataLog(string strFileName)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(strFileName))
                {
                    sw.WriteLine("View\tTarget\tRadians\tAzimuth\t\tElevation\tRange\t\tQuality\t\tX\t\tY\t\tZ\t\tH_Temperature\t\tType\n");

                    int nView = 1;
                    foreach (CalMeasViewInner cmvv in InnerViews)
                    {
                        int nTarget = 1;
                        foreach (CalDriveFileMeasurement cdfm in cmvv.Targets.Measurements)
                        {
                            sw.WriteLine(cdfm.ToRawDataString(nView, nTarget++));
                        }
                        nView++;
                    }

                    if (OuterView != null)
                    {
                        // Each pass advances i by four: two increments inside plus the two in the
                        // step. This loop writes entries 4, 5, 8, 9 and so on, and the next loop
                        // writes 6, 7, 10, 11 and so on. Entries 0 to 3 are not written.
                        for (int i = 4, nTarget = 1; i < OuterView.Targets.Measurements.Count; i += 2)
                        {
                            sw.WriteLine(OuterView.Targets.Measurements[i++].ToRawDataString(0, nTarget++));
                            sw.WriteLine(OuterView.Targets.Measurements[i++].ToRawDataString(0, nTarget++));
                        }
                        for (int i = 6, nTarget = 1; i < OuterView.Targets.Measurements.Count; i += 2)
                        {
                            sw.WriteLine(OuterView.Targets.Measurements[i++].ToRawDataString(0, nTarget++));
                            sw.WriteLine(OuterView.Targets.Measurements[i++].ToRawDataString(0, nTarget++));
                        }
                    }

                    sw.Close();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void WriteEmbParmFile(string strFileName)
        {
        }

        #region XML Serialization...

        /// <summary>
        /// The child order written here is the order XmlDeserialize requires.
        /// </summary>
        public override void XmlSerialize(XmlWriter xw)
        {
            xw.WriteStartElement("ClrCalMeasurementData");
            xw.WriteAttributeString("Version", Version.ToString());
            xw.WriteAttributeString("IsReadOnly", this.IsReadOnly.ToString());
            xw.WriteAttributeString("WarnIfMeasuringBeforeChecksComplete", this.WarnIfMeasuringBeforeChecksComplete.ToString());

            if (CompensationCfg != null)
            {
                xw.WriteStartElement("CompensationCfg");
                this.CompensationCfg.XmlSerialize(xw);
                xw.WriteEndElement();
            }

            xw.WriteStartElement("InnerViews");
            foreach (CalMeasViewInner mvi in this.InnerViews)
            {
                mvi.XmlSerialize(xw);
            }
            xw.WriteEndElement();

            if (this.OuterView != null)
            {
                xw.WriteStartElement("OuterView");
                this.OuterView.XmlSerialize(xw);
                xw.WriteEndElement();
            }

            // FBBViews is left out when empty; XmlDeserialize treats it as optional.
            if (this.FBBViews.Count > 0)
            {
                xw.WriteStartElement("FBBViews");
                foreach (CalMeasViewFBB mvfbb in this.FBBViews)
                {
                    mvfbb.XmlSerialize(xw);
                }
                xw.WriteEndElement();
            }

            xw.WriteEndElement();
        }

        /// <summary>
        /// Reads the three attributes, then the children in fixed order, and throws when InnerViews
        /// is missing. Inner views are appended to the current list, while FBB views are cleared
        /// before reading.
        /// </summary>
        public override void XmlDeserialize(XmlReader xr)
        {
            if (xr.NodeType != XmlNodeType.Element || xr.Name != "ClrCalMeasurementData")
            {
                throw new Exception("Invalid XML Encountered in ClrCalMeasurementData");
            }
            xr.MoveToAttribute("Version");
            int nTempVersion = int.Parse(xr.Value, System.Globalization.CultureInfo.InvariantCulture);
            xr.MoveToAttribute("IsReadOnly");
            // bool.Parse accepts the "True"/"False" text that bool.ToString wrote.
            this.IsReadOnly = bool.Parse(xr.Value);
            xr.MoveToAttribute("WarnIfMeasuringBeforeChecksComplete");
            this.WarnIfMeasuringBeforeChecksComplete = bool.Parse(xr.Value);
            // Moves from the attribute to the first node inside the element.
            xr.Read();

            if (xr.NodeType == XmlNodeType.Element && xr.Name == "CompensationCfg")
            {
                xr.Read();
                CompensationCfg = new CfgCompensation();
                CompensationCfg.XmlDeserialize(xr);
                xr.ReadEndElement();
            }

            if (xr.NodeType != XmlNodeType.Element || xr.Name != "InnerViews")
            {
                throw new Exception("Invalid XML Encountered in ClrCalMeasurementData");
            }
            xr.Read();
            // Each view's XmlDeserialize must consume its whole element; otherwise the reader
            // never advances past it.
            while (xr.NodeType == XmlNodeType.Element && xr.Name == "ClrCalMeasViewInner")
            {
                CalMeasViewInner mvi = new CalMeasViewInner(this.ParentData);
                mvi.XmlDeserialize(xr);
                this.InnerViews.Add(mvi);
            }
            xr.ReadEndElement();

            if (xr.NodeType == XmlNodeType.Element && xr.Name == "OuterView")
            {
                xr.Read();
                // Created with zero measurements because its contents come from the XML.
                CalMeasViewOuter mvo = new CalMeasViewOuter(this.ParentData, 0);
                mvo.XmlDeserialize(xr);
                this.OuterView = mvo;
                xr.ReadEndElement();
            }

            this.FBBViews.Clear();
            if (xr.NodeType == XmlNodeType.Element && xr.Name == "FBBViews")
            {
                xr.Read();
                while (xr.NodeType == XmlNodeType.Element && xr.Name == "ClrCalMeasViewFBB")
                {
                    CalMeasViewFBB mvfbb = new CalMeasViewFBB(this.ParentData);
                    mvfbb.XmlDeserialize(xr);
                    this.FBBViews.Add(mvfbb);
                }
                xr.ReadEndElement();
            }

            xr.ReadEndElement();
        }

        public override int Version
        {
            get { return c_nVerNum; }
        }

        #endregion
    }
}
