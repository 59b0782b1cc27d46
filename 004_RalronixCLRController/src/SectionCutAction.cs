/*
 * Runs a section-cut scan on a ClrController, streaming measured points as progress and reporting
 * the full set when the scan ends. All scan parameters live in one TxnClrSectionCut request, which
 * the grid properties and SetParameters write into and Execute hands to MeasureSectionCut. Execute
 * starts a fresh point list, subscribes to the scan-data, stop and section-cut-done events, then
 * submits the job. A negative transaction id ends the action immediately with that value as the
 * error. Each scan-data batch is appended to the running list and also fired as progress on its
 * own, while the done and stop handlers unhook all three events and report the whole list.
 */
using System;

using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
    public class SectionCutAction : Action
    {

        #region privates
        /// <summary>
        /// Transaction id from MeasureSectionCut. A negative value is an error code, and the id is
        /// reset to 0 when the scan finishes or stops.
        /// </summary>
        int _tid;
        ClrController _controller;
        /// <summary>
        /// A single request object per action, so values set before one Execute carry over into
        /// later runs until they are changed.
        /// </summary>
        private TxnClrSectionCut _sectCut = new TxnClrSectionCut();
        /// <summary>
        /// Every point received during the current run. It is null until the first Execute and
        /// replaced by a new list on each Execute.
        /// </summary>
        private MList<AzElRangeQuality> _actionPoints;
        private string _sLabel = "SectionCut";
        #endregion

        public SectionCutAction()
        {
        }

        #region overrides

        public override void Execute(ClrController controller)
        {
            _controller = controller;
            // Building a new list rather than clearing the old one means a list already handed to
            // an earlier ScanActionData is not altered by the next run.
            _actionPoints = new MList<AzElRangeQuality>();
            /* hookup events before submitting the job */
            controller.OnScanData += new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);
            controller.OnSectionCutDone += new EventHandler<ClrEventArgsTxn<TxnClrSectionCut>>(controller_OnSectionCutDone);

            _tid = _controller.MeasureSectionCut(_sectCut);

            if (_tid < 0)
            {
                /* finished, but something wrong happened, unhook events */
                controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                controller.OnSectionCutDone -= new EventHandler<ClrEventArgsTxn<TxnClrSectionCut>>(controller_OnSectionCutDone);

                // The negative id is cast to ClrError and used as the error. The point list is
                // still empty at this point.
                ClrError clrErr = (ClrError)_tid;
                ScanActionData ad = new ScanActionData(Label, _actionPoints,
                    clrErr, ClrController.ErrorLookup(clrErr));
                FireEventDone(ad);
            }
        }

        /// <summary>
        /// Completion handler. Only the matching transaction counts, and it reports the whole
        /// accumulated list with the controller's error code and text.
        /// </summary>
        void controller_OnSectionCutDone(object sender, ClrEventArgsTxn<TxnClrSectionCut> e)
        {
            if (_tid == e.TransID)
            {
                _tid = 0;

                if (_controller != null)
                {
                    /* unhook events */
                    _controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                    _controller.OnSectionCutDone -= new EventHandler<ClrEventArgsTxn<TxnClrSectionCut>>(controller_OnSectionCutDone);
                }

                ScanActionData ad = new ScanActionData(Label, _actionPoints,
                    e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(ad);
            }
        }

        /// <summary>
        /// Any controller stop ends the scan without a transaction check. It reports the points
        /// collected so far with ClrError.STOP.
        /// </summary>
        void controller_OnStop(object sender, ClrEventArgs e)
        {
            _tid = 0;
            
            if (_controller != null)
            {
                /* unhook events */
                _controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                _controller.OnSectionCutDone -= new EventHandler<ClrEventArgsTxn<TxnClrSectionCut>>(controller_OnSectionCutDone);
            }

            ScanActionData ad = new ScanActionData(Label, _actionPoints,
                ClrError.STOP, ClrController.ErrorLookup(ClrError.STOP));
            FireEventDone(ad);
        }

        /// <summary>
        /// Progress handler. Unlike the done handler it does not compare TransID, so every batch
        /// delivered while subscribed is added to the run's points.
        /// </summary>
        void controller_OnScanData(object sender, ClrEventArgsTxn<TxnClrScanData> e)
        {
            // Failed events, and events without scan data, are dropped with no progress report.
            if (!e.Success || null == e.Txn || null == e.Txn.ScanData)
                return;

            // thePoints carries only this batch for the progress event, while the same
            // AzElRangeQuality objects also go into _actionPoints for the final report. For
            // example, batches of 5 and then 3 points give progress lists of 5 and 3 and a final
            // list of 8.
            MList<AzElRangeQuality> thePoints = new MList<AzElRangeQuality>();
            foreach (AzElRangeVectorQuality act in e.Txn.ScanData)
            {
                AzElRangeQuality arq = new AzElRangeQuality(act.Point, act.Quality);
                _actionPoints.Add(arq);
                thePoints.Add(arq);
            }

            ScanActionData ad = new ScanActionData(Label, thePoints,
                e.Error.ErrorCode, e.Error.ErrorString);
            FireEventProgress(ad);
        }

        /// <summary>
        /// Reads substrs[1] as the label. Entries [2..4] give the plane normal, [5..7] the plane
        /// point, [8..10] the scan start and [11..13] the scan end, each as azimuth, elevation and
        /// range in user units. Then come [14] quality threshold, [15] spare, [16] compensation
        /// name, [17] move increment, [18] chord height limit, [19] max contiguous low-quality
        /// count and [20] max points. Index 0 is not read, and more than 21 entries are accepted.
        /// </summary>
        public override bool SetParameters(string[] substrs)
        {
            /* do this real quick */
            bool bRC = false;
            if (substrs.Length >= 21)
            {
                bRC = true;
                // The label is assigned first, so after a parse failure it stays changed, along
                // with any field set before the failing entry, while the method returns false.
                try
                {
                    _sLabel = substrs[1];
                    // Angles go through UserUnitsToAngularUnits and ranges through
                    // UserUnitsToLinearUnits, and az, el and rng are reused for each of the four
                    // points.
                    double az = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[2]));
                    double el = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[3]));
                    double rng = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[4]));

                    _sectCut.PlaneNormal.Az = az;
                    _sectCut.PlaneNormal.El = el;
                    _sectCut.PlaneNormal.Range = rng;

                    az = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[5]));
                    el = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[6]));
                    rng = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[7]));

                    _sectCut.PlanePoint.Az = az;
                    _sectCut.PlanePoint.El = el;
                    _sectCut.PlanePoint.Range = rng;

                    az = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[8]));
                    el = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[9]));
                    rng = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[10]));

                    _sectCut.ScanStart.Az = az;
                    _sectCut.ScanStart.El = el;
                    _sectCut.ScanStart.Range = rng;

                    az = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[11]));
                    el = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[12]));
                    rng = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[13]));

                    _sectCut.ScanEnd.Az = az;
                    _sectCut.ScanEnd.El = el;
                    _sectCut.ScanEnd.Range = rng;

                    // The threshold, spare value and contiguous-count entries are stored as
                    // parsed, without unit conversion.
                    _sectCut.QualityThreshold = Convert.ToDouble(substrs[14]);
                    _sectCut.Spare1 = (float)Convert.ToDouble(substrs[15]);
                    // Case-insensitive Enum.Parse accepts a member name in any case or numeric
                    // text. An unrecognized name throws, so the method returns false.
                    _sectCut.Compensation = (Compensation)Enum.Parse(_sectCut.Compensation.GetType(), substrs[16], true);
                    // The value is converted to linear units and then narrowed to float, so any
                    // precision beyond single precision is lost.
                    _sectCut.MoveIncrementDist = (float)DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[17]));

                    _sectCut.ChordHeightLimit = (float)DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[18]));
                    _sectCut.MaxContigLowQual = (float)Convert.ToDouble(substrs[19]);
                    // Convert.ToInt32 rejects text with a fraction, such as "12.5", and that
                    // counts as a failed parse.
                    _sectCut.MaxPointsToMeasure = Convert.ToInt32(substrs[20]);
                }
                catch (Exception)
                {
                    bRC = false;
                }
            }
            return bRC;
        }

        #endregion

        #region parameters

        [Description("The name for the results"), Category("Parameters")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }

        /// <summary>
        /// These properties read and write the request object directly, so grid edits take effect
        /// on the next Execute. They hold the same converted units that SetParameters produces.
        /// </summary>
        [Description("The azimuth plane normal value"), Category("PlaneNormal")]
        [TypeConverter(typeof(AngleConverter))]
        public double AzPlnNormal
        {
            get { return _sectCut.PlaneNormal.Az; }
            set { _sectCut.PlaneNormal.Az = value; }
        }

        [Description("The elevation plane normal value"), Category("PlaneNormal")]
        [TypeConverter(typeof(AngleConverter))]
        public double ElPlnNormal
        {
            get { return _sectCut.PlaneNormal.El; }
            set { _sectCut.PlaneNormal.El = value; }
        }

        [Description("The range plane normal value"), Category("PlaneNormal")]
        [TypeConverter(typeof(LinearConverter))]
        public double RangePlnNormal
        {
            get { return _sectCut.PlaneNormal.Range; }
            set { _sectCut.PlaneNormal.Range = value; }
        }
        
        [Description("The azimuth plane point value"), Category("PlanePoint")]
        [TypeConverter(typeof(AngleConverter))]
        public double AzPlnPoint
        {
            get { return _sectCut.PlanePoint.Az; }
            set { _sectCut.PlanePoint.Az = value; }
        }

        [Description("The elevation plane point value"), Category("PlanePoint")]
        [TypeConverter(typeof(AngleConverter))]
        public double ElPlnPoint
        {
            get { return _sectCut.PlanePoint.El; }
            set { _sectCut.PlanePoint.El = value; }
        }

        [Description("The range plane point value"), Category("PlanePoint")]
        [TypeConverter(typeof(LinearConverter))]
        public double RangePlnPoint
        {
            get { return _sectCut.PlanePoint.Range; }
            set { _sectCut.PlanePoint.Range = value; }
        }
        
        [Description("The azimuth scan start value"), Category("ScanStart")]
        [TypeConverter(typeof(AngleConverter))]
        public double AzScanStart
        {
            get { return _sectCut.ScanStart.Az; }
            set { _sectCut.ScanStart.Az = value; }
        }

        [Description("The elevation scan start value"), Category("ScanStart")]
        [TypeConverter(typeof(AngleConverter))]
        public double ElScanStart
        {
            get { return _sectCut.ScanStart.El; }
            set { _sectCut.ScanStart.El = value; }
        }

        [Description("The range scan start value"), Category("ScanStart")]
        [TypeConverter(typeof(LinearConverter))]
        public double RangeScanStart
        {
            get { return _sectCut.ScanStart.Range; }
            set { _sectCut.ScanStart.Range = value; }
        }
        
        [Description("The azimuth scan end value"), Category("ScanEnd")]
        [TypeConverter(typeof(AngleConverter))]
        public double AzScanEnd
        {
            get { return _sectCut.ScanEnd.Az; }
            set { _sectCut.ScanEnd.Az = value; }
        }

        [Description("The elevation scan end value"), Category("ScanEnd")]
        [TypeConverter(typeof(AngleConverter))]
        public double ElScanEnd
        {
            get { return _sectCut.ScanEnd.El; }
            set { _sectCut.ScanEnd.El = value; }
        }

        [Description("The range scan end value"), Category("ScanEnd")]
        [TypeConverter(typeof(LinearConverter))]
        public double RangeScanEnd
        {
            get { return _sectCut.ScanEnd.Range; }
            set { _sectCut.ScanEnd.Range = value; }
        }

        /// <summary>
        /// Stored as a double with no unit conversion.
        /// </summary>
        [Description("oblivian detection"), Category("Parameters")]
        public double QualityTreshold
        {
            get { return _sectCut.QualityThreshold; }
            set { _sectCut.QualityThreshold = value; }
        }
    
        /// <summary>
        /// The setter narrows the value to float, so 0.1 written here reads back as about
        /// 0.10000000149.
        /// </summary>
        [Description("Reserved"), Category("Parameters")]
        public double Spare1
        {
            get { return _sectCut.Spare1; }
            set { _sectCut.Spare1 = (float)value; }
        }
     
        [Description("Compensations to perform on the measured points"), Category("Parameters")]
        public Compensation Compensation
        {
            get { return _sectCut.Compensation; }
            set { _sectCut.Compensation = value; }
        }

        [Description("Approximate distance to move from one measurement to the next"), Category("Parameters")]
        [TypeConverter(typeof(LinearConverter))]
        public double MoveIncrementDist
        {
            get { return _sectCut.MoveIncrementDist; }
            set { _sectCut.MoveIncrementDist = (float)value; }
        }
    
        [Description("Maximum chord height allowed"), Category("Parameters")]
        [TypeConverter(typeof(LinearConverter))]
        public double ChordHeightLimit
        {
            get { return _sectCut.ChordHeightLimit; }
            set { _sectCut.ChordHeightLimit = (float)value; }
        }

        /// <summary>
        /// A count exposed as a double but narrowed to float when set. Fractional values are not
        /// rejected here.
        /// </summary>
        [Description("Maximum number contiguous low threshold points"), Category("Parameters")]
        public double MaxContigLowQual
        {
            get { return _sectCut.MaxContigLowQual; }
            set { _sectCut.MaxContigLowQual = (float)value; }
        }

        /// <summary>
        /// Stored as an int with no range check here. SetParameters fills it from substrs[20].
        /// </summary>
        [Description("Maximum number of points to measure"), Category("Parameters")]
        public int MaxPointsToMeasure
        {
            get { return _sectCut.MaxPointsToMeasure; }
            set { _sectCut.MaxPointsToMeasure = value; }
        }
        #endregion
    }
}
