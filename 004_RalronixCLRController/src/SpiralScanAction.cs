/*
 * Runs a spiral scan on a ClrController and collects the points whose quality passes a threshold.
 * Execute attaches scan-data, scan-done and stop handlers, starts the scan and keeps its
 * transaction id. Each data batch is filtered, appended to a running list and sent as a progress
 * event holding only that batch's accepted points. A failed start, a stop or completion of the
 * matching transaction detaches all three handlers and fires one done event with the whole list.
 */
using System;
using System.ComponentModel;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Controller.Properties;

namespace Ralronix.CLR.Controller
{
    public class SpiralScanAction : Action
    {
        string _sLabel = "SpiralScan";
        /// <summary>
        /// Angular defaults are fractions of π: π/360 rad is 0.5°, 2π/360 rad is 1° and π/60 rad is
        /// 3°.
        /// </summary>
        double _rLineSpacing = Math.PI / 360.0;
        double _rPointSpacing = 2.0 * Math.PI / 360.0;
        double _rRadialOffset = 2.0 * Math.PI / 360.0;
        double _rStartAngle = 0.0;
        double _rTerminationRadius = Math.PI / 60.0;
        /// <summary>
        /// Accumulates every accepted point across all batches; it is recreated in each Execute, so
        /// a rerun starts empty.
        /// </summary>
        MList<AzElRangeQuality> _actionPoints;
        int _nStacking = 1;
        bool _bDoppler = true;
        /// <summary>
        /// A hit is kept only when its quality is strictly above this value, so with 30 a quality
        /// of exactly 30 is dropped and 30.5 is kept.
        /// </summary>
        double _rRequiredQuality = 30.0;

		/// <summary>
		/// Transaction id from MeasureSpiralScan; a negative value means the start failed, and it
		/// is zeroed on stop or on matching completion.
		/// </summary>
		int _tid;
		ClrController _controller;

        public SpiralScanAction()
            : base()
        {
        }

        [Description("The angular spacing between each circular element"),
        CategoryAttribute("Parameters"),
        TypeConverter(typeof(AngleConverter))]
        public double LineSpacing
        {
            get { return _rLineSpacing; }
            set { _rLineSpacing = value; }
        }
        [Description("The angular spacing between each point"),
        CategoryAttribute("Parameters"),
        TypeConverter(typeof(AngleConverter))]
        public double PointSpacing
        {
            get { return _rPointSpacing; }
            set { _rPointSpacing = value; }
        }
        [Description("The angular offset from current point to start scan"),
        CategoryAttribute("Parameters"),
        TypeConverter(typeof(AngleConverter))]
        public double RadialOffset
        {
            get { return _rRadialOffset; }
            set { _rRadialOffset = value; }
        }
        [Description("The angular offset from vertical to start scan"),
        CategoryAttribute("Parameters"),
        TypeConverter(typeof(AngleConverter))]
        public double StartAngle
        {
            get { return _rStartAngle; }
            set { _rStartAngle = value; }
        }
        [Description("The angular value to terminate the scan"),
        CategoryAttribute("Parameters"),
        TypeConverter(typeof(AngleConverter))]
        public double TerminationRadius
        {
            get { return _rTerminationRadius; }
            set { _rTerminationRadius = value; }
        }
        [Description("The stacking value"),
        CategoryAttribute("Parameters")]
        public int Stacking
        {
            get { return _nStacking; }
            set { _nStacking = value; }
        }
        [Description("Whether or not to use doppler during the scan"),
        CategoryAttribute("Parameters"),
        TypeConverter(typeof(BooleanConverter))]
        public bool Doppler
        {
            get { return _bDoppler; }
            set { _bDoppler = value; }
        }
        [Description("The required quality for returned points"),
        CategoryAttribute("Parameters")]
        public double RequiredQuality
        {
            get { return _rRequiredQuality; }
            set { _rRequiredQuality = value; }
        }
        [CategoryAttribute("Parameters"),
                        Description("The name for the results")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }
        public override void Execute(ClrController controller)
        {
            _controller = controller;

            // The handlers go on before the scan is started, so no event raised once it runs is
            // missed.
            controller.OnScanData += new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredSpiralScan);
            controller.OnScanDone += new EventHandler<ClrEventArgs>(controller_OnScanDone);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);
            _actionPoints = new MList<AzElRangeQuality>();
            // A negative return is an error code rather than an id, so the handlers are removed
            // again and a done event with an empty point list reports it.
            _tid = _controller.MeasureSpiralScan(_rLineSpacing, _rPointSpacing, _rRadialOffset, _rStartAngle, _rTerminationRadius, _nStacking, _bDoppler);
            if (_tid < 0)
            {
                // Removing a new delegate for the same method and target detaches the one added
                // above, since delegates compare by target and method.
                controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredSpiralScan);
                controller.OnScanDone -= new EventHandler<ClrEventArgs>(controller_OnScanDone);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                ClrError code = (ClrError)_tid;
                ScanActionData data = new ScanActionData(Label, _actionPoints, code, ClrController.ErrorLookup(code));
                FireEventDone(data);
            }
        }

        void controller_OnStop(object sender, ClrEventArgs e)
        {
            // A stop ends the action whatever transaction is running, and the points gathered so
            // far are reported with E_STOPPED.
            _tid = 0;
            if (_controller != null)
            {
                _controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredSpiralScan);
                _controller.OnScanDone -= new EventHandler<ClrEventArgs>(controller_OnScanDone);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }

            ScanActionData data = new ScanActionData(Label, _actionPoints, ClrError.E_STOPPED, ClrController.ErrorLookup(ClrError.E_STOPPED));
            FireEventDone(data);
        }
        void controller_OnMeasuredSpiralScan(object sender, ClrEventArgsTxn<TxnClrScanData> e)
        {
            // Failed batches and batches without data are ignored and fire no progress.
            if (!e.Success || e.Txn == null || e.Txn.ScanData == null)
                return;
            // Holds only this batch's accepted points, so the progress event reports new points
            // while _actionPoints keeps the full set; a batch with every point rejected still
            // fires progress with an empty list.
            MList<AzElRangeQuality> addPoints = new MList<AzElRangeQuality>();
            foreach (AzElRangeVectorQuality hit in e.Txn.ScanData)
            {
                if (hit.Quality > _rRequiredQuality)
                {
                    AzElRangeQuality meas = new AzElRangeQuality(hit.Point, hit.Quality);
                    _actionPoints.Add(meas);
                    addPoints.Add(meas);
                }
            }
            ScanActionData data = new ScanActionData(Label, addPoints, e.Error.ErrorCode, e.Error.ErrorString);
            FireEventProgress(data);
        }
        void controller_OnScanDone(object sender, ClrEventArgs e)
        {
            // Done events for other transactions are ignored and leave the handlers attached, so
            // only this scan's completion ends the action.
            if (_tid == e.TransID)
            {
				_tid = 0;
				if (_controller != null)
				{
					_controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredSpiralScan);
                    _controller.OnScanDone -= new EventHandler<ClrEventArgs>(controller_OnScanDone);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
				}
				// The done event carries the controller's error code and text with every accepted
				// point.
				ScanActionData data = new ScanActionData(Label, _actionPoints, e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(data);
            }
        }
        /// <summary>
        /// Expects at least ten fields: 1 label, 2 line spacing, 3 point spacing, 4 radial offset,
        /// 5 start angle, 6 termination radius, 7 stacking, 8 doppler, 9 required quality. Every
        /// field is parsed before any is stored, so a parse failure returns false and leaves all
        /// settings unchanged; fewer than ten fields also returns false.
        /// </summary>
        public override bool SetParameters(string[] substrs)
        {
            bool bRet = false;
            if (substrs.Length >= 10)
            {
                bRet = true;
                try
                {
                    double ls = Convert.ToDouble(substrs[2]);
                    double ps = Convert.ToDouble(substrs[3]);
                    double ro = Convert.ToDouble(substrs[4]);
                    double sa = Convert.ToDouble(substrs[5]);
                    double tr = Convert.ToDouble(substrs[6]);
                    double rr = Convert.ToDouble(substrs[9]);

                    int st = Convert.ToInt32(substrs[7]);
                    // Convert.ToBoolean accepts True or False in any letter case and throws for
                    // other text, which lands in the catch below.
                    bool db = Convert.ToBoolean(substrs[8]);

                    _rLineSpacing = DisplayFormat.TheInstance.UserUnitsToAngularUnits(ls);
                    _rPointSpacing = DisplayFormat.TheInstance.UserUnitsToAngularUnits(ps);
                    _rRadialOffset = DisplayFormat.TheInstance.UserUnitsToAngularUnits(ro);
                    _rStartAngle = DisplayFormat.TheInstance.UserUnitsToAngularUnits(sa);
                    _rTerminationRadius = DisplayFormat.TheInstance.UserUnitsToAngularUnits(tr);
                    _nStacking = st;
                    _bDoppler = db;
                    _rRequiredQuality = rr;
                    _sLabel = substrs[1];
                }
                catch (Exception)
                {
                    bRet = false;
                }
            }
            return bRet;
        }
    }
}
