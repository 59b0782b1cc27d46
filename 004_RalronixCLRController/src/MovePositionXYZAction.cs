/*
 * Moves the tracker to a Cartesian X, Y, Z target by converting it to azimuth, elevation and range
 * and sending SetPosition, then reports the position reached as MovePositionActionData. Execute
 * attaches a position handler and a stop handler and keeps the returned transaction id; the action
 * completes through an immediate error result, the matching position reply, or any stop. Each path
 * detaches both handlers before calling FireEventDone. ConverterPoint exposes the same three
 * fields as one AsiPoint3D for IPointConverter, so they can be read or written together.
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
	public class MovePositionXYZAction :  Action, IPointConverter
    {
        /////////////////////////////////////////////////////////////////
        // CONSTRUCTORS
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MovePositionXYZAction()
        {

        }

        /////////////////////////////////////////////////////////////////
        // ACCESSORS

        [Category("Location")]
        [Description("The X position")]
        [TypeConverter(typeof(Point3DConverter))]
        public double X
        {
            get { return _rX; }
            set { _rX = value; }
        }

        [Description("The Y position")]
        [TypeConverter(typeof(Point3DConverter))]
        [Category("Location")]
        public double Y
        {
            get { return _rY; }
            set { _rY = value; }
        }

        [Description("The Z position")]
        [Category("Location")]
        [TypeConverter(typeof(Point3DConverter))]
        public double Z
        {
            get { return _rZ; }
            set { _rZ = value; }
        }

        /////////////////////////////////////////////////////////////////
        // METHODS
        public override void Execute(ClrController controller)
        {
            // AzElRange.Set turns the stored point into range, azimuth and elevation; the point is
            // used as stored, with no unit conversion in this method.
            AzElRange range = new AzElRange();
            range.Set(new AsiPoint3D(_rX, _rY, _rZ));
            double r = range.Range;
            double azimuth = range.Az;
            double elevation = range.El;

            _controller = controller;
            controller.OnPosition += new EventHandler<ClrEventArgsTxn<TxnClrPosition>>(controller_OnPosition);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);

            // Range is always sent here, since the target is a full 3D point; there is no MoveTo
            // path.
            _tid = controller.SetPosition(r, azimuth, elevation);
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
                // The result is reported in azimuth, elevation and range as sent back, not
                // converted back to X, Y, Z; Quality is not set.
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
        /// <param name="substrs">an array where: 0 is the class name, 1-3 are the x,y,z</param>
        /// <returns>true if the parms are ok</returns>
        public override bool SetParameters(string[] substrs)
        {
            // Needs at least 4 entries with x, y, z at 1-3. All three parse before anything is
            // stored, and the point is converted as a whole by UserUnitsToPointUnits rather than
            // axis by axis.
            bool bRet = false;
            if (substrs.Length >= 4)
            {
                bRet = true;
                try
                {
                    double dx = System.Convert.ToDouble(substrs[1]);
                    double dy = System.Convert.ToDouble(substrs[2]);
                    double dz = System.Convert.ToDouble(substrs[3]);
                    // For example {"MovePositionXYZAction","100","200","50"} builds (100, 200, 50)
                    // and stores the converted point's X, Y and Z; a bad number returns false with
                    // the fields unchanged.
                    AsiPoint3D pt = new AsiPoint3D(dx, dy, dz);
                    pt = DisplayFormat.TheInstance.UserUnitsToPointUnits(pt);
                    _rX = pt.X;
                    _rY = pt.Y;
                    _rZ = pt.Z;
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
        private string _sLabel = "MovePositionXYZ";
        /// <summary>
        /// Set by SetParameters after conversion, or directly through X, Y, Z or ConverterPoint.
        /// </summary>
        private double _rX;
        private double _rY;
        private double _rZ;
        /// <summary>
        /// Id returned by SetPosition; matched against each position reply and cleared to 0 on
        /// completion or stop.
        /// </summary>
        private int _tid;
        private ClrController _controller;
        #region IPointConverter Members

        /// <summary>
        /// Hidden from the property grid by Browsable(false). The getter builds a new point from
        /// the fields on each call, so changing that point leaves the fields alone, and the setter
        /// copies its three coordinates.
        /// </summary>
        [Browsable(false)]
        public AsiPoint3D ConverterPoint
        {
            get
            {
                return new AsiPoint3D(_rX, _rY, _rZ);
            }
            set
            {
                _rX = value.X;
                _rY = value.Y;
                _rZ = value.Z;
            }
        }

        #endregion
	}
}
