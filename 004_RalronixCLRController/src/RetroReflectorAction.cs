/*
 * Measures a retroreflector of a given radius with the tracker and reports its position, quality
 * and radius as RetroReflectorActionData. Execute attaches a measurement handler and a stop
 * handler, sends MeasureRetroReflector and keeps the returned transaction id. The action finishes
 * through an immediate error result, the matching reply, or any stop, and each path detaches both
 * handlers before calling FireEventDone. Whenever no reply arrived, the result carries an empty
 * point and a radius of 0.0.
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
	public class RetroReflectorAction :  Action
    {
        /////////////////////////////////////////////////////////////////
        // CONSTRUCTORS
        /// <summary>
        /// Default Constructor
        /// </summary>
        public RetroReflectorAction()
        {

        }

        /////////////////////////////////////////////////////////////////
        // ACCESSORS

        [Category("Parameters")]
        [Description("The known radius of the retroreflector")]
        [TypeConverter(typeof(LinearConverter))]
        public double Radius
        {
            get { return _rRadius; }
            set { _rRadius = value; }
        }

        [Description("The name for the results")]
        [Category("Parameters")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }


        /////////////////////////////////////////////////////////////////
        // METHODS
        public override void Execute(ClrController controller)
        {
            _controller = controller;
            controller.OnMeasuredRetroreflector += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredRetroreflector);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);
            // Only the radius is sent to the tracker; the label is used only to name the result.
            _tid = controller.MeasureRetroReflector(_rRadius);
            // A result below NoError is an error code, cast back to ClrError and reported with an
            // empty point and radius 0.0.
            if (_tid < (int)ClrError.NoError)
            {
                // Removing a newly built delegate works because delegate removal matches on target
                // and method, not on the delegate instance.
                controller.OnMeasuredRetroreflector -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredRetroreflector);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                ClrError error = (ClrError)_tid;
                RetroReflectorActionData data = new RetroReflectorActionData(_sLabel, new AzElRangeQuality(), 0.0, error, ClrController.ErrorLookup(error));
                this.FireEventDone(data);
            }
        }

        /// <summary>
        /// Any stop ends the action whatever transaction it concerns, and always reports
        /// Tracker_ManualStop rather than the stop event's own error.
        /// </summary>
        private void controller_OnStop(object sender, ClrEventArgs e)
        {
            if (_controller != null)
            {
                _controller.OnMeasuredRetroreflector -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredRetroreflector);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }
            _tid = 0;
            AzElRangeQuality pt = new AzElRangeQuality();
            RetroReflectorActionData data = new RetroReflectorActionData(Label, pt, 0.0, ClrError.Tracker_ManualStop, ClrController.ErrorLookup(ClrError.Tracker_ManualStop));
            this.FireEventDone(data);
        }

        private void controller_OnMeasuredRetroreflector(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            // Only the reply whose TransID equals _tid completes the action; replies to other
            // commands leave the handlers attached.
            if (_tid == e.TransID)
            {
                _tid = 0;
                if (_controller != null)
                {
                    _controller.OnMeasuredRetroreflector -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredRetroreflector);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                }
                AzElRangeQuality pt = new AzElRangeQuality();
                pt.Az = e.Txn.Az1;
                pt.El = e.Txn.El1;
                pt.Range = e.Txn.Range1;
                pt.Quality = e.Txn.Quality;
                // The radius reported is the one in the reply, not the _rRadius that was sent.
                RetroReflectorActionData data = new RetroReflectorActionData(Label, pt, e.Txn.Radius, e.Error.ErrorCode, e.Error.ErrorString);
                this.FireEventDone(data);
            }
        }

        /// <summary>
        /// Called to setup the parameters
        /// </summary>
        /// <param name="substrs">an array where: 0 is the class name, 1 is the label, 2 is the radius</param>
        /// <returns>true if the parms are ok</returns>
        public override bool SetParameters(string[] substrs)
        {
            // Needs at least 3 entries: label at 1, radius at 2. For example
            // {"RetroReflectorAction","R1","19.05"} stores label R1 and 19.05 converted from user
            // units.
            bool bRet = false;
            if (substrs.Length >= 3)
            {
                bRet = true;
                try
                {
                    double rRadius = System.Convert.ToDouble(substrs[2]);
                    // The label is assigned after the radius parses and converts, so a bad radius
                    // returns false and keeps the old label.
                    _rRadius = DisplayFormat.TheInstance.UserUnitsToLinearUnits(rRadius);
                    _sLabel = substrs[1];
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
        private double _rRadius;
        private string _sLabel = "RetroReflector";
        /// <summary>
        /// Id returned by MeasureRetroReflector; matched against each reply and cleared to 0 on
        /// completion or stop.
        /// </summary>
        private int _tid;
        /// <summary>
        /// Kept from Execute so the handlers can detach from the same controller; null until
        /// Execute runs.
        /// </summary>
        private ClrController _controller;

	}
}
