/*
 * Runs one edge measurement on a ClrController and reports it as a single PointActionData. The
 * search radius and two azimuth/elevation/range locations come from the grid-visible properties or
 * from SetParameters, and Execute passes them to MeasureEdge. Execute subscribes to the
 * controller's edge-result and stop events, submits the job and keeps the returned transaction id.
 * A negative id ends the action at once, using that value as its error. Whichever handler finishes
 * the action unhooks both events before calling FireEventDone.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;
namespace Ralronix.CLR.Controller
{
    public class EdgeAction : Action
    {
        #region privates
        /// <summary>
        /// Transaction id from MeasureEdge, compared against each result event's TransID. A
        /// negative value is an error code, and the id is reset to 0 once a result or a stop has
        /// been handled.
        /// </summary>
        private int _tid;
        private double _rRadius = 0;
        private double _rAzimuth1 = 0;
        private double _rElevation1 = 0;
        private double _rRange1 = 0;
        private double _rAzimuth2 = 0;
        private double _rElevation2 = 0;
        private double _rRange2 = 0;
        /// <summary>
        /// Controller from the last Execute call, kept so the handlers can unhook from the same
        /// instance. It is null until Execute runs.
        /// </summary>
        private ClrController _controller;
        private string _sLabel = "Edge";
        #endregion
        public EdgeAction()
        {
        }
        [Description("The name for the results"), Category("Parameters")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }

        /// <summary>
        /// Holds the value SetParameters produces through DisplayFormat.UserUnitsToLinearUnits, and
        /// it is passed unchanged to MeasureEdge.
        /// </summary>
        [Description("The search radius"), Category("Parameters")]
        [TypeConverter(typeof(LinearConverter))]
        public double Radius
        {
            get { return _rRadius; }
            set { _rRadius = value; }
        }

        [Description("The first azimuth value"), Category("Location")]
        [TypeConverter(typeof(AngleConverter))]
        public double Azimuth1
        {
            get { return _rAzimuth1; }
            set { _rAzimuth1 = value; }
        }

        [Description("The first elevation value"), Category("Location")]
        [TypeConverter(typeof(AngleConverter))]
        public double Elevation1
        {
            get { return _rElevation1; }
            set { _rElevation1 = value; }
        }

        [Description("The first range value"), Category("Location")]
        [TypeConverter(typeof(LinearConverter))]
        public double Range1
        {
            get { return _rRange1; }
            set { _rRange1 = value; }
        }

        [Description("The second azimuth value"), Category("Location")]
        [TypeConverter(typeof(AngleConverter))]
        public double Azimuth2
        {
            get { return _rAzimuth2; }
            set { _rAzimuth2 = value; }
        }

        [Description("The second elevation value"), Category("Location")]
        [TypeConverter(typeof(AngleConverter))]
        public double Elevation2
        {
            get { return _rElevation2; }
            set { _rElevation2 = value; }
        }

        [Description("The second range value"), Category("Location")]
        [TypeConverter(typeof(LinearConverter))]
        public double Range2
        {
            get { return _rRange2; }
            set { _rRange2 = value; }
        }

        public override void Execute(ClrController controller)
        {
            _controller = controller;

            /* hookup events before submitting the job */
            controller.OnMeasuredEdge += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredEdge);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);

            // The arguments go radius first, then range before azimuth and elevation for each
            // location, which is not the order the properties use.
            _tid = controller.MeasureEdge( _rRadius , _rRange1, _rAzimuth1, _rElevation1, _rRange2, _rAzimuth2, _rElevation2);

            if (_tid < 0)
            {
                /* finished, but something wrong happened, unhook events */
                controller.OnMeasuredEdge -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredEdge);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                
                // The negative transaction id doubles as the error code, and an empty
                // AzElRangeQuality stands in for the missing measurement.
                ClrError clrErr = (ClrError)_tid;
                PointActionData ad = new PointActionData(Label, new AzElRangeQuality(),
                    clrErr, ClrController.ErrorLookup(clrErr));
                FireEventDone(ad);
            }
        }

        /* this may come from controller when it is shutting down */
        void controller_OnStop(object sender, ClrEventArgs e)
        {
            if (_controller != null)
            {
                /* unhook events */
                _controller.OnMeasuredEdge -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredEdge);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }
            
            _tid = 0;
            AzElRangeQuality anMeas = new AzElRangeQuality();
            
            PointActionData ad = new PointActionData(Label, anMeas,
                ClrError.STOP, ClrController.ErrorLookup(ClrError.STOP));
            FireEventDone(ad);
        }

        void controller_OnMeasuredEdge(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            // Controller events reach every subscriber, so results that belong to other
            // transactions are ignored here.
            if (_tid == e.TransID)
            {
                _tid = 0;

                if (_controller != null)
                {
                    /* unhook events */
                    _controller.OnMeasuredEdge -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredEdge);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                }

                // Only the first location's azimuth, elevation and range are copied, along with
                // the quality. The event's error code and text are passed through as reported.
                AzElRangeQuality anMeas = new AzElRangeQuality();
                anMeas.Az = e.Txn.Az1;
                anMeas.El = e.Txn.El1;
                anMeas.Range = e.Txn.Range1;
                anMeas.Quality = e.Txn.Quality;
                PointActionData ad = new PointActionData(Label, anMeas,
                    e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(ad);
            }
        }

        /// <summary>
        /// Expects substrs[1] as the label and [2] as the radius, then [3..5] as the first azimuth,
        /// elevation and range and [6..8] as the second ones, all in user units. Index 0 is not
        /// read, and entries past 8 are ignored. Fewer than nine entries returns false without
        /// touching any field.
        /// </summary>
        public override bool SetParameters(string[] substrs)
        {
            /* do this real quick */
            bool bRC = false;
            if (substrs.Length >= 9)
            {
                bRC = true;
                try
                {
                    double uuRadius = Convert.ToDouble(substrs[2]);
                    _rRadius = DisplayFormat.TheInstance.UserUnitsToLinearUnits(uuRadius);

                    double uuaz1 = Convert.ToDouble(substrs[3]);
                    double uuel1 = Convert.ToDouble(substrs[4]);
                    double uurng1 = Convert.ToDouble(substrs[5]);

                    _rAzimuth1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(uuaz1);
                    _rElevation1 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(uuel1);
                    _rRange1 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(uurng1);

                    double uuaz2 = Convert.ToDouble(substrs[6]);
                    double uuel2 = Convert.ToDouble(substrs[7]);
                    double uurng2 = Convert.ToDouble(substrs[8]);

                    _rAzimuth2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(uuaz2);
                    _rElevation2 = DisplayFormat.TheInstance.UserUnitsToAngularUnits(uuel2);
                    _rRange2 = DisplayFormat.TheInstance.UserUnitsToLinearUnits(uurng2);
                    /* label is last to do the rename thru the UI */
                    _sLabel = substrs[1];
                }
                catch (Exception)
                {
                    bRC = false;
                }
            }
            return bRC;
        }
    }
}
