/*
 * Runs a user-pattern metrology scan on a ClrController and reports its results through the Action
 * base's progress and done events. Execute subscribes three controller events, copies the
 * configured scan points into an array and starts the measurement, keeping the returned
 * transaction id. Each scan-data event appends its points to a running list and fires progress
 * with just that batch. The matching done event or any stop event removes all three handlers and
 * fires done with the full list. SetParameters fills the parameters from a split text record,
 * converting user units to internal units.
 */
using System;
using Ralronix.CLR.Comm;
using System.ComponentModel;
using Ralronix.CLR.Core;
using ArcSecond.Gemini.MathLibCS;



namespace Ralronix.CLR.Controller
{
    public class FastMetrologyAction : Action
    {
        #region Coordinate definition
        #region Variables

        /// <summary>
        /// Transaction id returned by MeasureUserPatternMetrology; a negative value is a ClrError
        /// code. It is reset to 0 when the action finishes or is stopped.
        /// </summary>
        private int _tid;
        private ClrController _controller;
        /// <summary>
        /// Holds every point gathered during the current run; Execute replaces it with a new list
        /// each time, so points from an earlier run are not carried over.
        /// </summary>
        private MList<AzElRangeQuality> _actionPoints;


        string _sLabel = "FastMetrology";

        /// <summary>
        /// Scan points are stored in internal angular and linear units; SetParameters clears and
        /// refills this list.
        /// </summary>
        MList<AzElRange> _scanPoints = new MList<AzElRange>();

        int _nStacking = 1;
        int _nPointsPerSegment = 10;
        /// <summary>
        /// Stored in internal linear units: SetParameters converts its value with
        /// UserUnitsToLinearUnits, while this default is stored as written.
        /// </summary>
        double _rShortSegmentLength = 0.0005;
        #endregion
        #endregion

        #region ScanAction Member

        [Category("Parameters")]
        [Description("The name for the results")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }

        [Category("Parameters")]
        [Description("The scan points")]
        public MList<AzElRange> ScanPoints
        {
            get { return _scanPoints; }
            set { _scanPoints = value; }
        }

        [Category("Parameters")]
        [Description("The stacking value")]
        public int Stacking
        {
            get { return _nStacking; }
            set { _nStacking = value; }
        }

        [Category("Parameters")]
        [Description("Points per segment")]
        public int PointsPerSegment
        {
            get { return _nPointsPerSegment; }
            set { _nPointsPerSegment = value; }
        }

        [Category("Parameters")]
        [Description("Short segment length")]
        [TypeConverter(typeof(LinearConverter))]
        public double ShortSegmentLength
        {
            get { return _rShortSegmentLength; }
            set { _rShortSegmentLength = value; }
        }

        override public void Execute(ClrController controller)
        {
            _controller = controller;
            _actionPoints = new MList<AzElRangeQuality>();
            // The handlers are attached before the measurement starts, so events for the new
            // transaction are caught even if they arrive before the call returns.
            controller.OnScanData += new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);
            controller.OnUserPatternMetrologyDone += new EventHandler<ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>>>(controller_OnUserPatternMetrologyDone);

            AzElRange[] aerScanPoints = new AzElRange[_scanPoints.Count];
            for (int i = 0; i < _scanPoints.Count; i++)
            {
                aerScanPoints[i] = _scanPoints[i];
            }
           
            _tid = _controller.MeasureUserPatternMetrology(aerScanPoints, 
                _nStacking, _nPointsPerSegment, _rShortSegmentLength);
            // On a negative id the handlers are removed at once. Done is fired with the
            // still-empty point list and the error text. Removing with new delegate instances
            // works because delegates compare equal by target and method.
            if (_tid < 0)
            {
                controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                controller.OnUserPatternMetrologyDone -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>>>(controller_OnUserPatternMetrologyDone);
                ClrError err = ((ClrError)_tid);
                ScanActionData data = new ScanActionData(Label, _actionPoints, err, ClrController.ErrorLookup(err));
                FireEventDone(data);
            }
        }

        void controller_OnUserPatternMetrologyDone(object sender, ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>> e)
        {
            // Done events for other transactions are ignored, so only this action's own
            // measurement ends it.
            if (_tid == e.TransID)
            {
                _tid = 0;
                if (_controller != null)
                {
                    _controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                    _controller.OnUserPatternMetrologyDone -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>>>(controller_OnUserPatternMetrologyDone);
                }

                ScanActionData data = new ScanActionData(Label, _actionPoints, e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(data);
            }
        }

        /// <summary>
        /// The transaction id is not checked here: any stop event ends the action with
        /// ErrorMetrologyInterruptedByUser and whatever points were gathered so far.
        /// </summary>
        void controller_OnStop(object sender, ClrEventArgs e)
        {
            _tid = 0;
            if (_controller != null)
            {
                _controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                _controller.OnUserPatternMetrologyDone -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsPatternMetrology, MeasureAuxUserPatternMetrologyData>>>(controller_OnUserPatternMetrologyDone);
            }

            ScanActionData data = new ScanActionData(Label, _actionPoints, ClrError.ErrorMetrologyInterruptedByUser, ClrController.ErrorLookup(ClrError.ErrorMetrologyInterruptedByUser));
            FireEventDone(data);
        }

        void controller_OnScanData(object sender, ClrEventArgsTxn<TxnClrScanData> e)
        {
            // Failed or empty scan-data events are dropped without firing progress. Scan data is
            // not filtered by transaction id.
            if (!e.Success || e.Txn == null || e.Txn.ScanData == null) return;
            MList<AzElRangeQuality> thisPts = new MList<AzElRangeQuality>();
            AzElRangeQuality aerq;

            foreach (AzElRangeVectorQuality avq in e.Txn.ScanData)
            {
                // Only Point and Quality are kept. Each point goes into both lists, so progress
                // carries only this batch while the final done event carries all of them.
                aerq = new AzElRangeQuality(avq.Point, avq.Quality);
                _actionPoints.Add(aerq);
                thisPts.Add(aerq);
            }

            ScanActionData data = new ScanActionData(Label, thisPts, e.Error.ErrorCode, e.Error.ErrorString);
            FireEventProgress(data);
        }

        /// <summary>
        /// Set action data
        /// </summary>
        override public bool SetParameters(string[] substrs)
        {
            // Expects at least 5 fields: [1] label, [2] stacking, [3] points per segment, [4]
            // short segment length in user units, and from [5] on, scan-point records up to the
            // first empty string. Field 0 is not read. Example: {"x","Run","2","10","0.5","SCAN
            // POINT,10,20,3000,…",""} gives label Run, stacking 2, 10 points per segment and one
            // scan point.
            bool bRes = false;
            if (substrs.Length >= 5)
            {
                bRes = true;
                try
                {
                    // This field is parsed first, so if its conversion throws, nothing has been
                    // changed yet.
                    _rShortSegmentLength = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[4]));

                    _sLabel = substrs[1];
                    _nStacking = Convert.ToInt32(substrs[2]);
                    _nPointsPerSegment = Convert.ToInt32(substrs[3]);

                    // The list is cleared only after the scalar fields have parsed. A failure in a
                    // later record leaves the list partly refilled and the method returns false.
                    _scanPoints.Clear();
                    for (int i = 5; i < substrs.Length; i++)
                    {
                        if (substrs[i] == "") break;
                        String str = substrs[i];
                        String[] substr = str.Split(',');
                        // A record needs at least 11 comma-separated fields, led by "SCAN POINT"
                        // and then az, el and range in user units. The remaining fields are not
                        // read. Any other record makes the result false and stops the loop.
                        if (substr.Length >= 11 && substr[0] == "SCAN POINT")
                        {
                            double az = Convert.ToDouble(substr[1]);
                            double el = Convert.ToDouble(substr[2]);
                            double range = Convert.ToDouble(substr[3]);
                            AzElRange aerPoint = new AzElRange();
                            aerPoint.Az = DisplayFormat.TheInstance.UserUnitsToAngularUnits(az);
                            aerPoint.El = DisplayFormat.TheInstance.UserUnitsToAngularUnits(el);
                            aerPoint.Range = DisplayFormat.TheInstance.UserUnitsToLinearUnits(range);
                            _scanPoints.Add(aerPoint);
                        }
                        else
                        {
                            bRes = false;
                            break;
                        }
                    }
                }
                catch (Exception) { bRes = false; }
            }
            return bRes;
        }
        #endregion
    }
}
