/*
 * Runs an edge search on the tracker between two azimuth, elevation and range points and reports
 * the result as point or line action data. SetParameters or the property setters fill the fields,
 * then Execute attaches a reply handler and a stop handler to the controller, sends the command
 * and keeps the returned transaction id in _tid. The action ends when the command fails at once,
 * when the reply with that id arrives, or when the controller raises a stop. Each of these paths
 * detaches both handlers and passes an ActionData to FireEventDone, and the rod flag picks a
 * two-point LineActionData or a one-point PointActionData in every path.
 */
using System;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;
using ArcSecond.Gemini.MathLibCS;
using System.ComponentModel;

namespace Ralronix.CLR.Controller
{
	//------------------------------------------------------------------
	//
	/// <summary>
	/// Defines an action between the mag and the ralronix tracker (CLR).
	/// </summary>
	//
	//------------------------------------------------------------------
	public class EdgeSearchAction :  Action
    {
        /////////////////////////////////////////////////////////////////
        // CONSTRUCTORS
        /// <summary>
        /// Default Constructor
        /// </summary>
        public EdgeSearchAction()
        {

        }

        /////////////////////////////////////////////////////////////////
        // ACCESSORS

        [Description("The name for the results")]
        [Category("Parameters")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }

        /// <summary>
        /// The setters store values unchanged; only SetParameters converts from user units before
        /// storing.
        /// </summary>
        [TypeConverter(typeof(LinearConverter))]
        [Description("The first range value")]
        [Category("Location")]
        public double Range1
        {
            get { return _rRange1; }
            set { _rRange1 = value; }
        }

        [TypeConverter(typeof(AngleConverter))]
        [Category("Location")]
        [Description("The first azimuth value")]
        public double Azimuth1
        {
            get { return _rAzimuth1; }
            set { _rAzimuth1 = value; }
        }

        [Description("The first elevation value")]
        [TypeConverter(typeof(AngleConverter))]
        [Category("Location")]
        public double Elevation1
        {
            get { return _rElevation1; }
            set { _rElevation1 = value; }
        }

        [Description("The second range value")]
        [TypeConverter(typeof(LinearConverter))]
        [Category("Location")]
        public double Range2
        {
            get { return _rRange2; }
            set { _rRange2 = value; }
        }

        [TypeConverter(typeof(AngleConverter))]
        [Category("Location")]
        [Description("The second azimuth value")]
        public double Azimuth2
        {
            get { return _rAzimuth2; }
            set { _rAzimuth2 = value; }
        }

        [TypeConverter(typeof(AngleConverter))]
        [Description("The second elevation value")]
        [Category("Location")]
        public double Elevation2
        {
            get { return _rElevation2; }
            set { _rElevation2 = value; }
        }

        [Description("The clearance zone value")]
        [TypeConverter(typeof(LinearConverter))]
        [Category("Parameters")]
        public double ClearanceZone
        {
            get { return _rClearanceZone; }
            set { _rClearanceZone = value; }
        }


        [TypeConverter(typeof(LinearConverter))]
        [Description("The tolerance value")]
        [Category("Parameters")]
        public double Tolerance
        {
            get { return _rTolerance; }
            set { _rTolerance = value; }
        }

        [Category("Parameters")]
        [Description("The stacking value")]
        public int Stacking
        {
            get { return _nStacking; }
            set { _nStacking = value; }
        }

        [Description("Maximum iterations")]
        [Category("Parameters")]
        public int MaxIter
        {
            get { return _nMaxIter; }
            set { _nMaxIter = value; }
        }

        /// <summary>
        /// Selects LineActionData, which carries the second point, over PointActionData in every
        /// completion path.
        /// </summary>
        [Description("True if to be measured as a rod, the return contains the direction of the edge as well")]
        [Category("Parameters")]
        public bool RodMeasurement
        {
            get { return _bRodMeasurement; }
            set { _bRodMeasurement = value; }
        }


        /////////////////////////////////////////////////////////////////
        // METHODS
        public override void Execute(ClrController controller)
        {
            // A negative result from MeasureEdgeSearch unhooks the handlers and completes the
            // action with that error. Other errors surface through a stop or a reply.
            _controller = controller;
            // Both handlers are attached before the command goes out; the reply handler accepts a
            // reply only when its id equals the one this call returns into _tid.
            controller.OnMeasuredEdgeSearch += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredEdgeSearch);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);
            // Each point goes in range, azimuth, elevation order, and tolerance precedes clearance
            // zone. A rod measurement sends 0 as the last argument instead of MaxIter.
            _tid = controller.MeasureEdgeSearch(_rRange1, _rAzimuth1, _rElevation1, _rRange2, _rAzimuth2, _rElevation2, _rTolerance, _rClearanceZone, _nStacking, (_bRodMeasurement ? 0 : _nMaxIter));
            if (_tid < 0)
            {
                // Removing a newly built delegate works because delegate removal matches on target
                // and method, not on the delegate instance.
                controller.OnMeasuredEdgeSearch -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredEdgeSearch);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                ClrError err = ((ClrError)_tid);
                // Clearing _tid marks that no transaction is pending for this action.
                _tid = 0;
                this.FireEventDone(EmptyResult(err, ClrController.ErrorLookup(err)));
            }
        }

        /// <summary>
        /// Any stop ends the action, whatever transaction it concerns, and reports the stop event's
        /// own error code and text with empty points.
        /// </summary>
        private void controller_OnStop(object sender, ClrEventArgs e)
        {
            // _controller is set only in Execute, so it is null if a stop reaches an action that
            // never ran.
            if (_controller != null)
            {
                _controller.OnMeasuredEdgeSearch -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredEdgeSearch);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }
            _tid = 0;
            this.FireEventDone(EmptyResult(e.Error.ErrorCode, e.Error.ErrorString));
        }

        /// <summary>
        /// The result of an action that ends without a reply: empty points and the error.
        /// </summary>
        private ActionData EmptyResult(ClrError err, string strError)
        {
            // Both points are left as freshly constructed, so a failed or stopped action reports
            // those values and never stale coordinates from an earlier run.
            AzElRangeQuality pt = new AzElRangeQuality();
            ActionData data = null;
            if (_bRodMeasurement)
            {
                AzElRange pt2 = new AzElRange();
                data = new LineActionData(Label, pt, pt2, err, strError);
            }
            else
            {
                data = new PointActionData(Label, pt, err, strError);
            }
            return data;
        }

        /// <summary>
        /// Replies are matched on TransID, so answers to other commands on the shared controller
        /// are ignored and the handlers stay attached.
        /// </summary>
        private void controller_OnMeasuredEdgeSearch(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            if (_tid == e.TransID)
            {
                _tid = 0;
                if (_controller != null)
                {
                    _controller.OnMeasuredEdgeSearch -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredEdgeSearch);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                }
                // Only the first point gets Quality; the rod's second point carries position only.
                // On an error reply Txn is an empty payload, so the points hold its values next to
                // the reply's error.
                AzElRangeQuality pt = new AzElRangeQuality();
                pt.Az = e.Txn.Az1;
                pt.El = e.Txn.El1;
                pt.Range = e.Txn.Range1;
                pt.Quality = e.Txn.Quality;
                ActionData data = null;
                if (_bRodMeasurement)
                {
                    AzElRange pt2 = new AzElRange(e.Txn.Az2, e.Txn.El2, e.Txn.Range2);
                    data = new LineActionData(Label, pt, pt2, e.Error.ErrorCode, e.Error.ErrorString);
                }
                else
                {
                    data = new PointActionData(Label, pt, e.Error.ErrorCode, e.Error.ErrorString);
                }
                this.FireEventDone(data);
            }
        }

        /// <summary>
        /// Called to setup the parameters
        /// </summary>
        /// <param name="substrs">an array where: 0 is the class name, 1 is the label, 2-4 and 5-7 are the azimuth, elevation and range of the two points, 8 the tolerance, 9 the clearance zone, 10 the stacking, 11 the maximum iterations, 12 true for a rod measurement</param>
        /// <returns>true if the parms are ok</returns>
        public override bool SetParameters(string[] substrs)
        {
            // Fewer than 13 entries returns false with no field changed; entries past index 12 are
            // ignored.
            bool bRet = false;
            if (substrs.Length >= 13)
            {
                bRet = true;
                try
                {
                    // Entries 2-4 are azimuth, elevation, range, unlike the property order of
                    // Range1 first. Convert parses with the current culture, and any parse or
                    // conversion failure lands in the catch and returns false.
                    double dAzimuth1 = System.Convert.ToDouble(substrs[2]);
                    double dElevation1 = System.Convert.ToDouble(substrs[3]);
                    double dRange1 = System.Convert.ToDouble(substrs[4]);
                    // Example:
                    // {"EdgeSearchAction","E1","10","5","2000","12","5","2000","0.05","3","2","20","True"}
                    // gives label E1, point one az 10 el 5 range 2000, point two az 12 el 5 range
                    // 2000 (all before unit conversion), tolerance 0.05, clearance 3, stacking 2,
                    // 20 iterations and a rod measurement.
                    _rAzimuth1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(dAzimuth1);
                    _rElevation1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(dElevation1);
                    _rRange1 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(dRange1);
                    // The first point's locals are reused to parse the second point from entries
                    // 5-7.
                    dAzimuth1 = System.Convert.ToDouble(substrs[5]);
                    dElevation1 = System.Convert.ToDouble(substrs[6]);
                    dRange1 = System.Convert.ToDouble(substrs[7]);
                    _rAzimuth2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(dAzimuth1);
                    _rElevation2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(dElevation1);
                    _rRange2 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(dRange1);
                    double dTolerance = System.Convert.ToDouble(substrs[8]);
                    _rTolerance = DisplayFormat.TheInstance.UserUnitsToLinearUnits(dTolerance);
                    // dTolerance is reused to parse the clearance zone from entry 9.
                    dTolerance = System.Convert.ToDouble(substrs[9]);
                    _rClearanceZone = DisplayFormat.TheInstance.UserUnitsToLinearUnits(dTolerance);
                    // Stacking and iteration count are plain integers and get no unit conversion.
                    _nStacking = System.Convert.ToInt32(substrs[10]);
                    _nMaxIter = System.Convert.ToInt32(substrs[11]);
                    // The label is assigned only after every number has parsed, so a bad number
                    // keeps the old label while fields assigned earlier keep their new values.
                    _sLabel = substrs[1];
                    // Convert.ToBoolean accepts only "True" or "False" in any case; another value
                    // such as "1" throws and returns false after every other field is already set.
                    _bRodMeasurement = System.Convert.ToBoolean(substrs[12]);
                }
                catch (System.Exception)
                {
                    bRet = false;
                }
            }

            return bRet;
        }
        /////////////////////////////////////////////////////////////////
        // DATA MEMBERS
        private string _sLabel = "EdgeSearch";
        /// <summary>
        /// Id returned by MeasureEdgeSearch for the pending command, cleared to 0 once the action
        /// completes, fails or is stopped.
        /// </summary>
        private int _tid;
        private double _rAzimuth1;
        private double _rElevation1;
        private double _rRange1;
        private double _rAzimuth2;
        private double _rElevation2;
        private double _rRange2;
        private double _rTolerance;
        private double _rClearanceZone;
        /// <summary>
        /// Stacking and iteration count start at 1 so an action filled only through properties
        /// still sends 1 for each.
        /// </summary>
        private int _nStacking = 1;
        private int _nMaxIter = 1;
        /// <summary>
        /// Kept from Execute so the handlers can detach themselves from the same controller.
        /// </summary>
        private ClrController _controller;
        private bool _bRodMeasurement;


	}
}
