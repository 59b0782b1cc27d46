/*
 * Takes one enhanced surface point measurement at a given azimuth, elevation and range, passing
 * box dimension, stacking and number of points to the controller unchanged. Execute attaches
 * measured-surface and stop handlers, then starts the measurement and keeps its transaction id.
 * The action fires no progress events and ends with a done event. A failed start or a stop reports
 * default values with an error. The matching measurement reports two az/el/range triples from the
 * transaction, the first with quality.
 */
using System;
using System.ComponentModel;
using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;
using ArcSecond.Gemini.MathLibCS;
using Ralronix.CLR.Controller.Properties;

namespace Ralronix.CLR.Controller
{
    public class SurfacePointEnhancedAction : Action
    {
        /// <summary>
        /// Numeric settings start at zero until set through the properties or SetParameters.
        /// </summary>
        double _rAzimuth;
        double _rElevation;
        double _rRange;
        double _rBoxDimension;
        int _nStacking;
        int _nNumPoints;
        string _sLabel = "SurfacePointEnhanced";

        int _tid;
        ClrController _controller;
        public SurfacePointEnhancedAction()
            : base()
        {
        }

        [CategoryAttribute("Parameters"),
                        Description("The name for the results")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }

        [Description("The first range value"),
        CategoryAttribute("Location"),
        TypeConverter(typeof(LinearConverter))]
        public double Range
        {
            get { return _rRange; }
            set { _rRange = value; }
        }

        [CategoryAttribute("Location"),
        Description("The first azimuth value"),
        TypeConverter(typeof(AngleConverter))]
        public double Azimuth
        {
            get { return _rAzimuth; }
            set { _rAzimuth = value;}
        }

        [Description("The first elevation value"),
        CategoryAttribute("Location"),
        TypeConverter(typeof(AngleConverter))]
        public double Elevation
        {
            get { return _rElevation; }
            set { _rElevation = value; }
        }

        [Description("The box dimension"),
        CategoryAttribute("Settings")]
        public double BoxDimension
        {
            get { return _rBoxDimension; }
            set { _rBoxDimension = value; }
        }

        [Description("Stacking"),
        CategoryAttribute("Settings")]
        public int Stacking
        {
            get { return _nStacking; }
            set { _nStacking = value; }
        }

        [Description("Number of points"),
        CategoryAttribute("Settings")]
        public int NumPoints
        {
            get { return _nNumPoints; }
            set { _nNumPoints = value; }
        }
        public override void Execute(ClrController controller)
        {
            // Kept so the handlers can detach from the same controller when the stop or result
            // event arrives.
            _controller = controller;

            controller.OnMeasuredSurface += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSurface);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);
            // A negative return is cast to ClrError; the handlers are then removed and a done
            // event with default-constructed measurement values reports it.
            _tid = controller.MeasureSurfacePointEnhanced(_rRange, _rAzimuth, _rElevation, _rBoxDimension, _nStacking, _nNumPoints);
            if (_tid < 0)
            {
                controller.OnMeasuredSurface -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSurface);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                ClrError code = (ClrError)_tid;
                LineActionData data = new LineActionData(Label, new AzElRangeQuality(), new AzElRange(), code, ClrController.ErrorLookup(code));
                FireEventDone(data);
            }
        }
        /// <summary>
        /// Any stop ends the action, whatever transaction is in flight, and reports default values
        /// with E_STOPPED.
        /// </summary>
        void controller_OnStop(object sender, ClrEventArgs e)
        {
            if (_controller != null)
            {
                _controller.OnMeasuredSurface -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSurface);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }
            _tid = 0;
            AzElRangeQuality measstruct = new AzElRangeQuality();
            AzElRange range = new AzElRange();
            LineActionData data = new LineActionData(Label, measstruct, range, ClrError.E_STOPPED, ClrController.ErrorLookup(ClrError.E_STOPPED));
            FireEventDone(data);
        }
        void controller_OnMeasuredSurface(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            // Results for other transactions are ignored and keep the handlers attached.
            if (_tid == e.TransID)
            {
                _tid = 0;
                if (_controller != null)
                {
                    _controller.OnMeasuredSurface -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSurface);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                }
                // Az1, El1, Range1 and Quality form the first result; Az2, El2 and Range2 form the
                // second, which carries no quality.
                AzElRangeQuality measstruct = new AzElRangeQuality();
                measstruct.Az = e.Txn.Az1;
                measstruct.El = e.Txn.El1;
                measstruct.Range = e.Txn.Range1;
                measstruct.Quality = e.Txn.Quality;
                AzElRange range = new AzElRange(e.Txn.Az2, e.Txn.El2, e.Txn.Range2);
                LineActionData data = new LineActionData(Label, measstruct, range, e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(data);
            }
        }
        /// <summary>
        /// Needs at least eight fields: 1 label, 2 azimuth, 3 elevation, 4 range, 5 box dimension,
        /// 6 stacking, 7 number of points. Shorter input returns false without any change.
        /// </summary>
        public override bool SetParameters(string[] substrs)
        {
            bool bRet = false;
            if (substrs.Length >= 8)
            {
                bRet = true;
                try
                {
                    double az = Convert.ToDouble(substrs[2]);
                    double el = Convert.ToDouble(substrs[3]);
                    double r = Convert.ToDouble(substrs[4]);
                    _rAzimuth = DisplayFormat.TheInstance.UserUnitsToAngularUnits(az);
                    _rElevation = DisplayFormat.TheInstance.UserUnitsToAngularUnits(el);
                    // Angles and range are converted from user units, while box dimension,
                    // stacking and point count below are stored as parsed.
                    _rRange = DisplayFormat.TheInstance.UserUnitsToLinearUnits(r);
                    _sLabel = substrs[1];

                    // These are parsed after the location and label are already assigned, so a bad
                    // value here returns false but leaves the new location and label in place.
                    double box = Convert.ToDouble(substrs[5]);
                    int stacking = Convert.ToInt32(substrs[6]);
                    int numpoints = Convert.ToInt32(substrs[7]);
                    _rBoxDimension = box;
                    _nStacking = stacking;
                    _nNumPoints = numpoints;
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
