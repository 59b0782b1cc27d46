/*
 * Moves the tracker to an azimuth and elevation, optionally with a range, and reports the position
 * reached as MovePositionActionData. Execute attaches a position handler and a stop handler, then
 * sends SetPosition when range is wanted or MoveTo when not, keeping the returned transaction id.
 * The action completes through an immediate error result, the position reply whose id matches, or
 * any stop, and each path detaches both handlers before calling FireEventDone.
 */
using System;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;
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
	public class MovePositionAction :  Action
    {
        /////////////////////////////////////////////////////////////////
        // CONSTRUCTORS
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MovePositionAction()
        {

        }

        /////////////////////////////////////////////////////////////////
        // ACCESSORS

        [Description("The range value")]
        [Category("Location")]
        [TypeConverter(typeof(LinearConverter))]
        public double Range
        {
            get { return _rRange; }
            set { _rRange = value; }
        }

        /// <summary>
        /// Defaults to true and SetParameters never changes it; false makes Execute use MoveTo,
        /// which is not given Range.
        /// </summary>
        [TypeConverter(typeof(BooleanConverter))]
        [Category("Misc.")]
        [Description("True if range should be changed")]
        public bool ChangeRange
        {
            get { return _doRange; }
            set { _doRange = value; }
        }

        [Category("Location")]
        [TypeConverter(typeof(AngleConverter))]
        [Description("The azimuth value")]
        public double Azimuth
        {
            get { return _rAzimuth; }
            set { _rAzimuth = value; }
        }

        [Category("Location")]
        [Description("The elevation value")]
        [TypeConverter(typeof(AngleConverter))]
        public double Elevation
        {
            get { return _rElevation; }
            set { _rElevation = value; }
        }

        /////////////////////////////////////////////////////////////////
        // METHODS
        public override void Execute(ClrController controller)
        {
            // Local copies feed the command in the range, azimuth, elevation order SetPosition
            // takes.
            double range = _rRange;
            double az = _rAzimuth;
            double el = _rElevation;

            _controller = controller;
            controller.OnPosition += new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(controller_OnPosition);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);

            // MoveTo receives azimuth, elevation and a fixed 60.0; only SetPosition sends the
            // range.
            if (_doRange) _tid = controller.SetPosition(range, az, el);
            else _tid = controller.MoveTo(az, el, 60.0);
            // A result below NoError is an error code, cast back to ClrError to build a failure
            // result with an empty point.
            if (_tid < (int)ClrError.NoError)
            {
                // Removing a newly built delegate works because delegate removal matches on target
                // and method, not on the delegate instance.
                controller.OnPosition -= new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(controller_OnPosition);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                ClrError error = (ClrError)_tid;
                AzElRangeQuality pt = new AzElRangeQuality();
                MovePositionActionData data = new MovePositionActionData(_sLabel, pt, error, ClrController.ErrorLookup(error));
                this.FireEventDone(data);
            }
        }

        /// <summary>
        /// Any stop ends the action whatever transaction it concerns, and always reports
        /// Tracker_ManualStop rather than the stop event's own error.
        /// </summary>
        private void controller_OnStop(object sender, ClrEventArgs e)
        {
            _tid = 0;
            if (_controller != null)
            {
                _controller.OnPosition -= new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(controller_OnPosition);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }
            AzElRangeQuality pt = new AzElRangeQuality();
            MovePositionActionData data = new MovePositionActionData(_sLabel, pt, ClrError.Tracker_ManualStop, ClrController.ErrorLookup(ClrError.Tracker_ManualStop));
            this.FireEventDone(data);
        }

        /// <summary>
        /// Only the reply whose TransID equals _tid completes the action; other position replies
        /// leave the handlers attached.
        /// </summary>
        void controller_OnPosition(object sender, ClrEventArgsTxn<TxnClrPosition> e)
        {

            if (_tid == e.TransID)
            {
                _tid = 0;
                if (_controller != null)
                {
                    _controller.OnPosition -= new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(controller_OnPosition);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                }
                // The reported point copies azimuth, elevation and range from the reply; Quality
                // is not set and stays as constructed.
                AzElRangeQuality pt = new AzElRangeQuality();
                pt.Az = e.Txn.Az;
                pt.El = e.Txn.El;
                pt.Range = e.Txn.Range;
                MovePositionActionData data = new MovePositionActionData(_sLabel, pt, e.Error.ErrorCode, e.Error.ErrorString);
                this.FireEventDone(data);
            }
        }

        /// <summary>
        /// Called to setup the parameters
        /// </summary>
        /// <param name="substrs">an array where: 0 is the class name, 1-3 are the azimuth, elevation and range</param>
        /// <returns>true if the parms are ok</returns>
        public override bool SetParameters(string[] substrs)
        {
            // Needs at least 4 entries: azimuth at 1, elevation at 2, range at 3. For example
            // {"MovePositionAction","90","0","3000"} stores az 90, el 0 and range 3000 after
            // conversion from user units.
            bool bRet = false;
            if (substrs.Length >= 4)
            {
                bRet = true;
                try
                {
                    // All three numbers parse before any field is written, so a bad number returns
                    // false with the fields unchanged.
                    double dAzimuth = System.Convert.ToDouble(substrs[1]);
                    double dElevation = System.Convert.ToDouble(substrs[2]);
                    double dRange = System.Convert.ToDouble(substrs[3]);
                    _rAzimuth = DisplayFormat.TheInstance.UserUnitsToAngularUnits(dAzimuth);
                    _rElevation = DisplayFormat.TheInstance.UserUnitsToAngularUnits(dElevation);
                    _rRange = DisplayFormat.TheInstance.UserUnitsToLinearUnits(dRange);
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
        private string _sLabel = "MovePosition";
        private double _rAzimuth;
        private double _rElevation;
        private double _rRange;
        /// <summary>
        /// Id returned by the move command; it is matched against each position reply and cleared
        /// to 0 on completion or stop.
        /// </summary>
        private int _tid;
        /// <summary>
        /// Kept from Execute so the handlers can detach from the same controller; null until
        /// Execute runs.
        /// </summary>
        private ClrController _controller;
        private bool _doRange = true;
	}
}
