/*
 * Measures a hole through ClrController.MeasureHole and reports the result as LineActionData,
 * which holds a first point with quality and a second point. The action holds three az/el/range
 * points and a radius. In hole-plane mode, Execute fits a circle through the three points and
 * sends its center, a point along its normal, and its fitted radius. Otherwise points 1 and 2 and
 * Radius are sent as given, and point 3 is not used. The run ends on an OnMeasuredHole event with
 * the matching transaction id or on any OnStop; both remove the handlers before firing done.
 * SetParameters fills the fields from a text record.
 */
using System;
using System.ComponentModel;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Comm;
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Controller
{
    public class HoleAction : Action
    {
        #region Coordinate definition
        /// <summary>
        /// Transaction id from MeasureHole; a negative value is a ClrError code. It is reset to 0
        /// on completion or stop.
        /// </summary>
        private int _tid;

        double _rAzimuth1;
        double _rElevation1;
        double _rRange1;

        double _rAzimuth2;
        double _rElevation2;
        double _rRange2;

        double _rAzimuth3;
        double _rElevation3;
        double _rRange3;

        /// <summary>
        /// Sent only when IsHolePlane is false; in hole-plane mode the fitted circle radius is used
        /// instead.
        /// </summary>
        double _rRadius;

        ClrController _controller;

        string _sLabel = "Hole";

        /// <summary>
        /// Defaults to hole-plane mode, which takes its geometry from all three points.
        /// </summary>
        bool _bHolePlane = true;
        
        #endregion Coordinate definition

        #region PollAction Member
        /// <summary>
        /// Constructor
        /// </summary>
        public HoleAction() { }

        [Category("Parameters")]
        [Description("The name for the results")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }

        [Category("Location")]
        [Description("The first range value")]
        [TypeConverter(typeof(LinearConverter))]
        public double Range1
        {
            get { return _rRange1; }
            set { _rRange1 = value; }
        }

        [Category("Location")]
        [Description("The first azimuth value")]
        [TypeConverter(typeof(AngleConverter))]
        public double Azimuth1
        {
            get { return _rAzimuth1; }
            set { _rAzimuth1 = value; }
        }

        [Category("Location")]
        [Description("The first elevation value")]
        [TypeConverter(typeof(AngleConverter))]
        public double Elevation1
        {
            get { return _rElevation1; }
            set { _rElevation1 = value; }
        }

        [Category("Location")]
        [Description("The second range value")]
        [TypeConverter(typeof(LinearConverter))]
        public double Range2
        {
            get { return _rRange2; }
            set { _rRange2 = value; }
        }

        [Category("Location")]
        [Description("The second azimuth value")]
        [TypeConverter(typeof(AngleConverter))]
        public double Azimuth2
        {
            get { return _rAzimuth2; }
            set { _rAzimuth2 = value; }
        }

        [Category("Location")]
        [Description("The second elevation value")]
        [TypeConverter(typeof(AngleConverter))]
        public double Elevation2
        {
            get { return _rElevation2; }
            set { _rElevation2 = value; }
        }

        [Category("Location")]
        [Description("The third range value")]
        [TypeConverter(typeof(LinearConverter))]
        public double Range3
        {
            get { return _rRange3; }
            set { _rRange3 = value; }
        }

        [Category("Location")]
        [Description("The third azimuth value")]
        [TypeConverter(typeof(AngleConverter))]
        public double Azimuth3
        {
            get { return _rAzimuth3; }
            set { _rAzimuth3 = value; }
        }

        [Category("Location")]
        [Description("The third elevation value")]
        [TypeConverter(typeof(AngleConverter))]

        public double Elevation3
        {
            get { return _rElevation3; }
            set { _rElevation3 = value; }
        }

        [Category("Location")]
        [Description("The radius of the hole if not HolePlane")]
        [TypeConverter(typeof(LinearConverter))]
        public double Radius
        {
            get { return _rRadius; }
            set { _rRadius = value; }
        }

        [Category("Parameters")]
        [Description("True if to measure as a hole plane (three points define the circle hole), else first point defines hole center send point defines hole axis direction")]
        public bool IsHolePlane
        {
            get { return _bHolePlane; }
            set { _bHolePlane = value; }
        }

        /// <summary>
        /// Execute
        /// </summary>
        override public void Execute(ClrController controller)
        {
            // The controller is kept so the event handlers can unsubscribe themselves later.
            _controller = controller;

            controller.OnMeasuredHole += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredHole);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);

            // Working copies are used so the circle fit does not overwrite the configured fields,
            // and a later Execute starts again from the original points.
            double rad = _rRadius;
            double rng1 = _rRange1;
            double az1 = _rAzimuth1;
            double el1 = _rElevation1;
            double rng2 = _rRange2;
            double az2 = _rAzimuth2;
            double el2 = _rElevation2;

            if (_bHolePlane)
            {
                AzElRange aer1 = new AzElRange(az1, el1, rng1);
                AzElRange aer2 = new AzElRange(az2, el2, rng2);
                AzElRange aer3 = new AzElRange(_rAzimuth3, _rElevation3, _rRange3);

                // The three points are converted to Cartesian with ToAsiPoint3D before fitting.
                AsiPoint3DCollection pntc = new AsiPoint3DCollection();
                pntc.Add(aer1.ToAsiPoint3D());
                pntc.Add(aer2.ToAsiPoint3D());
                pntc.Add(aer3.ToAsiPoint3D());

                AsiCircle circ = new AsiCircle();
                circ.LeastSquares(pntc);
                aer1.Set(circ.Center);
                // The second point is set one Normal vector away from the center, so points 1 and
                // 2 together give the hole axis direction.
                aer2.Set(circ.Center + circ.Normal);
                rad = circ.Radius;

                // The fitted center and axis point are converted back to az/el/range for the
                // controller call.
                az1 = aer1.Az;
                el1 = aer1.El;
                rng1 = aer1.Range;
                az2 = aer2.Az;
                el2 = aer2.El;
                rng2 = aer2.Range;
            }

            // MeasureHole takes range, azimuth, elevation in that order, unlike the AzElRange
            // constructor, which takes azimuth, elevation, range.
            _tid = controller.MeasureHole(rng1, az1, el1, rng2, az2, el2, rad);
            // On a negative id the handlers are removed and done is fired at once with empty
            // points and the error text.
            if (_tid < 0)
            {
                controller.OnMeasuredHole -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredHole);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                ClrError err = ((ClrError)_tid);
                LineActionData data = new LineActionData(Label, new AzElRangeQuality(), 
                    new AzElRange(), err, ClrController.ErrorLookup(err));
                FireEventDone(data);
            }
        }

        /// <summary>
        /// The transaction id is not checked: any stop ends the action with
        /// ErrorMetrologyInterruptedByUser and empty points.
        /// </summary>
        private void controller_OnStop(object sender, ClrEventArgs e)
        {
            if (_controller != null)
            {
                _controller.OnMeasuredHole -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredHole);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }
            _tid = 0;
            
            ActionData data = new LineActionData(
                Label, new AzElRangeQuality(), new AzElRange(), 
                ClrError.ErrorMetrologyInterruptedByUser, 
                ClrController.ErrorLookup(ClrError.ErrorMetrologyInterruptedByUser));
            FireEventDone(data);
        }

        void controller_OnMeasuredHole(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            // Events for other transactions are ignored.
            if (_tid == e.TransID)
            {
                _tid = 0;
                if (_controller != null)
                {
                    _controller.OnMeasuredHole -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredHole);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                }

                // The result mirrors the input: the first point (Az1/El1/Range1) carries the
                // measurement quality, and the second point is built from Az2/El2/Range2.
                AzElRangeQuality fstpnt = new AzElRangeQuality();
                fstpnt.Az = e.Txn.Az1;
                fstpnt.El = e.Txn.El1;
                fstpnt.Range = e.Txn.Range1;
                fstpnt.Quality = e.Txn.Quality;

                AzElRange scdpnt = new AzElRange(e.Txn.Az2, e.Txn.El2,e.Txn.Range2);
                ActionData data = new LineActionData(Label, fstpnt, scdpnt, e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(data);
            }
        }

        /// <summary>
        /// Set action data
        /// </summary>
        override public bool SetParameters(string[] substrs)
        {
            // Needs at least 13 fields: [1] label, [2–4] az, el and range of point 1, [5–7] point
            // 2, [8–10] point 3, [11] radius, [12] hole-plane flag. Angles and lengths are in user
            // units. Field 0 and any extra fields are not read.
            bool bRes = false;
            if (substrs.Length >= 13)
            {
                bRes = true;
                try
                {
                    // If a conversion throws, the method returns false, but the fields assigned
                    // before it keep their new values. Label and the flag are assigned last, so
                    // they change only when every numeric field has parsed.
                    double az = Convert.ToDouble(substrs[2]);
                    double el = Convert.ToDouble(substrs[3]);
                    double range = Convert.ToDouble(substrs[4]);

                    _rAzimuth1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(az);
                    _rElevation1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(el);
                    _rRange1 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(range);

                    az = Convert.ToDouble(substrs[5]);
                    el = Convert.ToDouble(substrs[6]);
                    range = Convert.ToDouble(substrs[7]);

                    _rAzimuth2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(az);
                    _rElevation2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(el);
                    _rRange2 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(range);

                    az = Convert.ToDouble(substrs[8]);
                    el = Convert.ToDouble(substrs[9]);
                    range = Convert.ToDouble(substrs[10]);

                    _rAzimuth3 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(az);
                    _rElevation3 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(el);
                    _rRange3 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(range);

                    _rRadius = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[11]));

                    _sLabel = substrs[1];
                    // Convert.ToBoolean accepts "true" or "false" in any case; any other text
                    // throws, which makes the result false.
                    _bHolePlane = Convert.ToBoolean(substrs[12]);
                }
                catch (Exception) { bRes = false; }
            }
            return bRes;
        }
        #endregion
    }
}
