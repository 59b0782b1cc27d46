/*
 * Requests a surface-vector intersection measurement from the ClrController using two
 * azimuth/elevation/range locations plus box dimension, stacking and point count, and reports the
 * outcome through FireEventDone as LineActionData. Parameters come either from the grid-editable
 * properties or from a string array through SetParameters, which converts angles and ranges out of
 * user units. Execute subscribes to the controller's measured and stop events, starts the request
 * and keeps the returned transaction id. A done event then comes from an immediate error, a stop
 * or the matching measurement, and each of these paths unsubscribes both handlers.
 */
using System;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;

// algorithm classes
using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Controller
{
    public class SurfaceVectorIntersectAction : Action
    {
        /// <summary>
        /// Default result name, replaced through Label or by entry 1 of SetParameters.
        /// </summary>
        private string _sLabel = "SurfaceVectorIntersect";

        /// <summary>
        /// Transaction id of the pending request: set by Execute, reset to 0 after a matching
        /// response or a stop, and negative when the controller rejected the call.
        /// </summary>
        private int _tid;
        private double _rAzimuth1;
        private double _rElevation1;
        private double _rRange1;
        private double _rAzimuth2;
        private double _rElevation2;
        private double _rRange2;
        private double _rBoxDimension;
        private int _nStacking;
        private int _nNumPoints;
        /// <summary>
        /// Set by Execute so the handlers can later unsubscribe themselves from the same
        /// controller.
        /// </summary>
        private ClrController _controller;

        public SurfaceVectorIntersectAction()
        {
        }

        [System.ComponentModel.Description("The name for the results"),
        System.ComponentModel.Category("Parameters")]
        public string Label
        {
            get
            {
                return _sLabel;
            }
            set
            {
                _sLabel = value;
            }
        }


        /// <summary>
        /// The location properties hold the same internal-unit values that SetParameters stores
        /// after converting from user units.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(LinearConverter)),
        System.ComponentModel.Description("The first range value"),
        System.ComponentModel.Category("Location")]
        public double Range1
        {
            get
            {
                return _rRange1;
            }
            set
            {
                _rRange1 = value;
            }
        }


        [System.ComponentModel.Description("The first azimuth value"),
        System.ComponentModel.TypeConverter(typeof(AngleConverter)),
        System.ComponentModel.Category("Location")]
        public double Azimuth1
        {
            get
            {
                return _rAzimuth1;
            }
            set
            {
                _rAzimuth1 = value;
            }
        }


        [System.ComponentModel.TypeConverter(typeof(AngleConverter)),
        System.ComponentModel.Description("The first elevation value"),
        System.ComponentModel.Category("Location")]
        public double Elevation1
        {
            get
            {
                return _rElevation1;
            }
            set
            {
                _rElevation1 = value;
            }
        }


        [System.ComponentModel.Description("The second range value"),
        System.ComponentModel.TypeConverter(typeof(LinearConverter)),
        System.ComponentModel.Category("Location")]
        public double Range2
        {
            get
            {
                return _rRange2;
            }
            set
            {
                _rRange2 = value;
            }
        }


        [System.ComponentModel.TypeConverter(typeof(AngleConverter)),
        System.ComponentModel.Description("The second azimuth value"),
        System.ComponentModel.Category("Location")]
        public double Azimuth2
        {
            get
            {
                return _rAzimuth2;
            }
            set
            {
                _rAzimuth2 = value;
            }
        }


        [System.ComponentModel.TypeConverter(typeof(AngleConverter)),
        System.ComponentModel.Description("The second elevation value"),
        System.ComponentModel.Category("Location")]
        public double Elevation2
        {
            get
            {
                return _rElevation2;
            }
            set
            {
                _rElevation2 = value;
            }
        }

        /// <summary>
        /// BoxDimension, Stacking and NumPoints go to the controller as they are, with no unit
        /// conversion.
        /// </summary>
        [System.ComponentModel.Description("The box dimension"),
        System.ComponentModel.Category("Settings")]
        public double BoxDimension{
            get {
                return _rBoxDimension;
            }
            set {
                _rBoxDimension = value;
            }
        }

        [System.ComponentModel.Category("Settings"),
        System.ComponentModel.Description("Stacking")]
        public int Stacking
        {
            get {
                return _nStacking;
            }
            set {
                _nStacking = value;
            }
        }

        [System.ComponentModel.Category("Settings"),
        System.ComponentModel.Description("Number of points")]
        public int NumPoints
        {
            get {
                return _nNumPoints;
            }
            set {
                _nNumPoints = value;
            }
        }

        public override void  Execute(ClrController controller)
        {
            // _controller is set before subscribing because both handlers unsubscribe through it.
            this._controller = controller;
            // Hook up the event handler for measured.
            controller.OnMeasuredSVIntersection += new System.EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSVIntersect);
            // Hook up the event handler for the system stopping.
            controller.OnStop += new System.EventHandler<ClrEventArgs>(controller_OnStop);

            // Call into the controller.
            _tid = controller.MeasureSVIntersection(_rRange1, _rAzimuth1, _rElevation1,
                _rRange2, _rAzimuth2, _rElevation2,
                _rBoxDimension, _nStacking, _nNumPoints);
            if (this._tid < 0)
            {
                // call failed. Execute the DoneEvent.
                // A negative transaction id is a ClrError code.
                ClrError err = (ClrError)this._tid;

                // Remove the event wire-ups.
                controller.OnMeasuredSVIntersection -= new System.EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSVIntersect);
                // Removing a freshly created delegate works because delegates for the same method
                // on the same target compare equal.
                controller.OnStop -= new System.EventHandler<ClrEventArgs>(controller_OnStop);

                // Send event to the subscriber.
                LineActionData data = new LineActionData(Label,
                    new AzElRangeQuality(), new AzElRange(), err,
                    ClrController.ErrorLookup(err));
                // A rejected request is reported with empty positions, the error code taken from
                // the negative id, and its looked-up text.
                FireEventDone(data);
            }
        }


        /// <summary>
        /// Reports cancellation on any stop while subscribed, whatever _tid holds, using
        /// eMeasureCanceled offset by ErrorBase as the error code.
        /// </summary>
        private void controller_OnStop(object sender, ClrEventArgs e)
        {
            if (_controller != null)
            {
                // It was asynchronous, remove the EventHandler.
                _controller.OnMeasuredSVIntersection -= new System.EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSVIntersect);
                _controller.OnStop -= new System.EventHandler<ClrEventArgs>(controller_OnStop);
            }

            // clear the expected response.
            _tid = 0;

            // Measure action was canceled, so send the done event.

            LineActionData data = new LineActionData(
                this.Label,
                new AzElRangeQuality(),
                new AzElRange(),
                ClrError.ErrorBase + (int)ClrError.eMeasureCanceled,
                ClrController.ErrorLookup(
                    ClrError.ErrorBase + (int)ClrError.eMeasureCanceled));
            FireEventDone(data);
        }


        /// <summary>
        /// Measurements carrying another transaction id are ignored and leave both handlers
        /// attached, so the action keeps waiting for its own.
        /// </summary>
        private void controller_OnMeasuredSVIntersect(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            // Checked only in debug builds.
            System.Diagnostics.Debug.Assert(sender is ClrController);

            // Make sure the transid is the same. If this is the only action that is
            // going to ask for a transid to be generated, then this is the only action
            // going to receive it.
            if (_tid == e.TransID)
            {
                // clear the expected response.
                _tid = 0;

                // It was asynchronous, remove the EventHandler wire-up.
                if (_controller != null)
                {
                    _controller.OnMeasuredSVIntersection -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSVIntersect);
                    _controller.OnStop -= new System.EventHandler<ClrEventArgs>(controller_OnStop);
                }

                // The first position plus the transaction quality becomes pointCenter and the
                // second position becomes normalVector; error code and text are passed through
                // from the transaction.
                AzElRangeQuality pointCenter = new AzElRangeQuality();
                pointCenter.Az = e.Txn.Az1;
                pointCenter.El = e.Txn.El1;
                pointCenter.Range = e.Txn.Range1;
                pointCenter.Quality = e.Txn.Quality;

                AzElRange normalVector = new AzElRange(e.Txn.Az2,
                    e.Txn.El2, e.Txn.Range2);
                
                // Send event to the subscriber.
                LineActionData data = new LineActionData(this.Label,
                    pointCenter,
                    normalVector, 
                    e.Error.ErrorCode,
                    e.Error.ErrorString);
                FireEventDone(data);
            }

        }

        /// <summary>
        /// Expects at least 11 strings: label at index 1, first azimuth, elevation and range at 2
        /// to 4, the second set at 5 to 7, then box dimension, stacking and point count at 8 to 10;
        /// index 0 is not read. With fewer entries it returns false without touching any field.
        /// </summary>
        public override bool SetParameters(string [] substrs)
        {
            bool rc = false;

            if (substrs.Length >= 11)
            {
                rc = true;
                try
                {
                    double rAz1 = System.Convert.ToDouble(substrs[2]);
                    double rEl1 = System.Convert.ToDouble(substrs[3]);
                    double rRg1 = System.Convert.ToDouble(substrs[4]);
                    _rAzimuth1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(rAz1);
                    _rElevation1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(rEl1);
                    _rRange1 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(rRg1);
                    double rAz2 = System.Convert.ToDouble(substrs[5]);
                    double rEl2 = System.Convert.ToDouble(substrs[6]);
                    double rRg2 = System.Convert.ToDouble(substrs[7]);
                    _rAzimuth2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(rAz2);
                    _rElevation2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(rEl2);
                    _rRange2 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(rRg2);

                    _sLabel = substrs[1];
                    double rBox = System.Convert.ToDouble(substrs[8]);
                    int nStack = System.Convert.ToInt32(substrs[9]);
                    int nNumPts = System.Convert.ToInt32(substrs[10]);

                    this._rBoxDimension = rBox;
                    this._nStacking = nStack;
                    this._nNumPoints = nNumPts;
                }
                catch(Exception) 
                {
                    // Fields assigned before the failing entry keep their new values: with a
                    // non-numeric stacking entry at index 9, the label and all six location values
                    // are already replaced while box dimension, stacking and point count stay
                    // unchanged.
                    rc = false;
                }
            }
            return rc;
        }
    }
}
