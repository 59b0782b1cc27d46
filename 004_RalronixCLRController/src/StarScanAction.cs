/*
 * Scans a target by sending a set of straight lines that all cross a circle through its centre,
 * like spokes, and collects the measured points whose quality passes a threshold. Parameters come
 * from the properties or from SetParameters, which converts user units. Execute builds the lines
 * in CalcScanLines and sends them to the controller as one group. It also subscribes handlers that
 * report each batch of accepted points as progress. A group-done event whose id matches, a stop
 * event, or a failed start or scan line ends the action. Each of these unsubscribes the handlers
 * and fires the done event. _tid tracks the active transaction and _actionPoints accumulates every
 * accepted point.
 */
using System;
using System.Linq;
using System.ComponentModel;

using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

using ArcSecond.Gemini.MathLibCS;

namespace Ralronix.CLR.Controller
{
    public class StarScanAction : Action, IPointConverter, IVectorConverter
    {
        #region member variables

        /// <summary>
        /// Positive while a group transaction is active, zero once it has ended, and on failure the
        /// non-positive value is cast to ClrError for the done report.
        /// </summary>
        int _tid = 0;
 
        // action properties 
        string _sLabel = "StarScan";
        /// <summary>
        /// Only points whose quality is strictly greater than this are kept.
        /// </summary>
        double _rRequiredQuality = 30.0;

        // scan-line properties
        double _rX = 0.0;
        double _rY = 0.0;
        double _rZ = 0.0;
        double _rI = 0.0;
        double _rJ = 0.0;
        double _rK = 1.0;
        double _rR = 1.0;
        double _rCoverage = 0.0;
        double _rPointSpacing = 0.0;

        int _nStacking = 1;
        int _nLineCount = 10;
        int _nDecimation = 96;

        bool _bDoppler = true;

        ClrController _controller = null;
        /// <summary>
        /// Created in Execute only after StartGroup returns a positive id, and grows across all
        /// scan-data batches of that run.
        /// </summary>
        MList<AzElRangeQuality> _actionPoints;

        #endregion

        public StarScanAction()
            : base()
        {
        }

        #region provide a tool-friendly interface to properties

        [Description("The required quality for returned points")]
        [Category("Parameters")]
        public double RequiredQuality
        {
            get { return _rRequiredQuality; }
            set { _rRequiredQuality = value; }
        }

        [Description("The name for the results")]
        [Category("Parameters")]
        public string Label
        {
            get { return _sLabel; }
            set { _sLabel = value; }
        }

        // Star Location

        [TypeConverter(typeof(Point3DConverter))]
        [Description("The X position")]
        [Category("Star Location")]
        public double X
        {
            // The centre of the circle that every scan line crosses; SetParameters stores it in
            // point units.
            get { return _rX; }
            set { _rX = value; }
        }

        [TypeConverter(typeof(Point3DConverter))]
        [Description("The Y position")]
        [Category("Star Location")]
        public double Y
        {
            get { return _rY; }
            set { _rY = value; }
        }

        [TypeConverter(typeof(Point3DConverter))]
        [Description("The Z position")]
        [Category("Star Location")]
        public double Z
        {
            get { return _rZ; }
            set { _rZ = value; }
        }

        // Star Orientation

        [TypeConverter(typeof(Point3DConverter))]
        [Description("The normal vector in X direction")]
        [Category("Star Orientation")]
        public double I
        {
            // Together with J and K this gives the circle's axis; CalcScanLines unitizes it, so
            // its length does not matter.
            get { return _rI; }
            set { _rI = value; }
        }

        [TypeConverter(typeof(Point3DConverter))]
        [Description("The normal vector in Y direction")]
        [Category("Star Orientation")]
        public double J
        {
            get { return _rJ; }
            set { _rJ = value; }
        }

        [TypeConverter(typeof(Point3DConverter))]
        [Description("The normal vector in Z direction")]
        [Category("Star Orientation")]
        public double K
        {
            get { return _rK; }
            set { _rK = value; }
        }

        // Star Parameters

        [TypeConverter(typeof(LinearConverter))]
        [Description("The design radius of the Star")]
        [Category("Star Parameters")]
        public double Radius
        {
            // Half the length of each scan line: every line runs from one point on a circle of
            // this radius to the opposite point.
            get { return _rR; }
            set { _rR = value; }
        }

        // Scan Parameters

        [TypeConverter(typeof(AngleConverter))]
        [Description("The angular point spacing requested")]
        [Category("Parameters")]
        public double PointSpacing
        {
            get { return _rPointSpacing; }
            set { _rPointSpacing = value; }
        }

        /// <summary>
        /// The number of lines CalcScanLines builds, spaced evenly over 180 degrees.
        /// </summary>
        [Description("The stacking value")]
        [Category("Parameters")]
        public int LineCount
        {
            get { return _nLineCount; }
            set { _nLineCount = value; }
        }

        [Description("The stacking value")]
        [Category("Parameters")]
        public int Stacking
        {
            get { return _nStacking; }
            set { _nStacking = value; }
        }

        [Description("The decimation value")]
        [Category("Parameters")]
        public int Decimation
        {
            get { return _nDecimation; }
            set { _nDecimation = value; }
        }

        [TypeConverter(typeof(BooleanConverter))]
        [Description("Whether or not to use doppler during the scan")]
        [Category("Parameters")]
        public bool Doppler
        {
            get { return _bDoppler; }
            set { _bDoppler = value; }
        }

        #endregion

        #region Action overrides

        /// <summary>
        /// Runs the scan: subscribes the handlers, opens a group, sends one line per entry from
        /// CalcScanLines, closes the group, and reports failure at once if any id comes back
        /// non-positive.
        /// </summary>
        public override void Execute(ClrController controller)
        {
            _controller = controller;

            // The handlers are attached before StartGroup so that events raised once the group
            // starts reach this action.
            controller.OnScanData += new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredUserScan);
            controller.OnGroupDone += new EventHandler<ClrEventArgs>(controller_OnGroupDone);
            controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);

            _tid = controller.StartGroup();
            if (_tid > 0)
            {
                _actionPoints = new MList<AzElRangeQuality>();

                MList<UserScanLine> uslines = CalcScanLines();
                
                foreach (UserScanLine uscanline in uslines)
                {
                    // Each call overwrites _tid, and the first non-positive id stops the remaining
                    // lines from being sent.
                    _tid = _controller.ScanLine(uscanline.ConvertTo(false));
                    if (_tid <= 0) break;
                }

                // EndGroup is called even when a line failed. Its id replaces _tid only if every
                // line succeeded, so a line's failure code is kept. On success,
                // controller_OnGroupDone later matches this id.
                int nEndTid = _controller.EndGroup();
                if (_tid > 0) _tid = nEndTid;
            }

            // A zero or negative id, from StartGroup or from a scan line that failed, is reported
            // as the completion here.
            if (_tid <= 0)
            {
                // Removing with a new delegate works because delegates compare equal when target
                // and method match.
                controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredUserScan);
                controller.OnGroupDone -= new EventHandler<ClrEventArgs>(controller_OnGroupDone);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);

                // For example, a _tid of 0 from StartGroup becomes (ClrError)0 in the done data.
                ClrError err = (ClrError)_tid;
                ScanActionData data = new ScanActionData(Label, _actionPoints, err, ClrController.ErrorLookup(err));

                FireEventDone(data);
            }
        }

        /// <summary>
        /// Reacts to any stop event without checking a transaction id, and ends the action with
        /// whatever points were gathered so far.
        /// </summary>
        private void controller_OnStop(object sender, ClrEventArgs e)
        {
            if (_controller != null)
            {
                _controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredUserScan);
                _controller.OnGroupDone -= new EventHandler<ClrEventArgs>(controller_OnGroupDone);
                _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }

            _tid = 0;  // Transaction terminated

            // A stop is always reported as a scan-cancel failure, whatever error the event
            // carried.
            ScanActionData data = new ScanActionData(Label, _actionPoints, ClrError.ERR_SCAN_CANCEL_FAIL, ClrController.ErrorLookup(ClrError.ERR_SCAN_CANCEL_FAIL));
            FireEventDone(data);
        }

        /// <summary>
        /// Handles one batch of scan data: it filters it by quality, adds the kept points to the
        /// running total and reports only this batch as progress.
        /// </summary>
        private void controller_OnMeasuredUserScan(object sender, ClrEventArgsTxn<TxnClrScanData> e)
        {
            // check for validity

            if (e.Success == false || e.Txn == null || e.Txn.ScanData == null) return;

            // Holds just this event's accepted points; the same objects also go into _actionPoints
            // for the final result.
            MList<AzElRangeQuality> batchPoints = new MList<AzElRangeQuality>();

            foreach (AzElRangeVectorQuality arvq in e.Txn.ScanData)
            {
                // With the default threshold of 30.0, a point of quality 30.0 is dropped and 30.1
                // is kept.
                if (arvq.Quality > _rRequiredQuality)
                {
                    // Only the point and its quality are carried over; the vector part of the
                    // measurement is not kept.
                    AzElRangeQuality arq = new AzElRangeQuality(arvq.Point, arvq.Quality);

                    _actionPoints.Add(arq);

                    batchPoints.Add(arq);
                }
            }

            // Progress is fired even when no point in the batch passed the threshold.
            ScanActionData data = new ScanActionData(Label, batchPoints, e.Error.ErrorCode, e.Error.ErrorString);

            FireEventProgress(data);
        }

        void controller_OnGroupDone(object sender, ClrEventArgs e)
        {
            // Group-done events for other transactions are ignored; a match ends the action and
            // reports the controller's error for the group.
            if (_tid == e.TransID)
            {
                _tid = 0; // Transaction terminated

                if (_controller != null)
                {
                    _controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredUserScan);
                    _controller.OnGroupDone -= new EventHandler<ClrEventArgs>(controller_OnGroupDone);
                    _controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                }

                ScanActionData data = new ScanActionData(Label, _actionPoints, e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(data);
            }
        }

        #endregion

        #region configuration support

        /// <summary>
        /// Parses a whitespace-split configuration line. Index 0 is the name and is not read. It
        /// returns false when there are fewer than 16 tokens or any conversion throws.
        /// </summary>
        public override bool SetParameters(string[] substrs)
        {
            bool bRet = false;

            // expected parameters:
            // <nuggetname> <label> <X> <Y> <Z> <I> <J> <K> <radius> <linecount> <coverage> <pointspacing> <stack> <decimation> <doppler> <minquality>

            if (substrs.Length < 16)
            {
                return bRet;
            }
           
            bRet = true;

            // Every number is parsed into locals before any field is assigned, so a bad token
            // leaves all settings unchanged.
            try
            {
                double rX = Convert.ToDouble(substrs[2]);
                double rY = Convert.ToDouble(substrs[3]);
                double rZ = Convert.ToDouble(substrs[4]);
                double rI = Convert.ToDouble(substrs[5]);
                double rJ = Convert.ToDouble(substrs[6]);
                double rK = Convert.ToDouble(substrs[7]);
                double rRadius = Convert.ToDouble(substrs[8]);
                double rPointSpacing = Convert.ToDouble(substrs[11]);
                // Coverage is token 10 and point spacing is token 11, matching the layout comment
                // above despite the order of these lines.
                double rCoverage = Convert.ToDouble(substrs[10]);
                double rMinQuality = Convert.ToDouble(substrs[15]);

                int nLineCount = Convert.ToInt32(substrs[9]);
                int nStacking = Convert.ToInt32(substrs[12]);
                int nDecimation = Convert.ToInt32(substrs[13]);

                bool bDoppler = Convert.ToBoolean(substrs[14]);

                // parse out the remaining fields
                _sLabel = substrs[1];

                AsiPoint3D pt = new AsiPoint3D(rX, rY, rZ);
                // Converts from the user's display units into the internal units used for
                // scanning.
                pt = DisplayFormat.TheInstance.UserUnitsToPointUnits(pt);

                _rX = pt.X;
                _rY = pt.Y;
                _rZ = pt.Z;

                AsiVector3D vec = new AsiVector3D(rI, rJ, rK);
                vec = DisplayFormat.TheInstance.UserUnitsToVectorUnits(vec);

                _rI = vec.I;
                _rJ = vec.J;
                _rK = vec.K;

                // The radius and coverage are linear lengths, while point spacing is converted as
                // an angle.
                _rR = DisplayFormat.TheInstance.UserUnitsToLinearUnits(rRadius);

                _rCoverage = DisplayFormat.TheInstance.UserUnitsToLinearUnits(rCoverage);
                _rPointSpacing = DisplayFormat.TheInstance.UserUnitsToAngularUnits(rPointSpacing);

                _nLineCount = nLineCount;

                _nStacking = nStacking;
                _nDecimation = nDecimation;

                _rRequiredQuality = rMinQuality;

                _bDoppler = bDoppler;
            }
            catch (Exception)
            {
                bRet = false;
            }

            return bRet;
        }

        #endregion

        #region Private methods

        private MList<UserScanLine> CalcScanLines()
        {    
            MList<UserScanLine> lines = new MList<UserScanLine>();

            AsiTransformationMatrix mat = new AsiTransformationMatrix();

            // Axis is determined from (I,J,K)

            AsiVector3D axis = new AsiVector3D(_rI, _rJ, _rK);

            axis.UnitizeThis();

            AsiVector3D x = axis.PerpendicularVector();

            x.UnitizeThis();

            AsiVector3D y = axis.Cross(x);

            y.UnitizeThis();

            mat.SetTransform(new AsiPoint3D(_rX, _rY, _rZ), x, y);

            // With a line count of zero the loop does not run and no lines are returned.
            double angStep = Math.PI / _nLineCount;

            for (int i = 0; i < _nLineCount; i++)
            {
                double xx = Math.Cos(i * angStep) * _rR;
                double yy = Math.Sin(i * angStep) * _rR;

                AsiPoint3D pt = new AsiPoint3D(xx, yy, 0.0);

                pt = mat.Multiply(pt);

                UserScanLine uline = new UserScanLine();

                AzElRange azRange = new AzElRange();
                // Set fills azimuth, elevation and range from the transformed point, giving the
                // line's start.
                azRange.Set(pt);

                uline.Azimuth1 = azRange.Az;
                uline.Elevation1 = azRange.El;
                uline.Range1 = azRange.Range;

                // The same object is reused for the opposite point on the circle, which becomes
                // the line's end.
                pt.XYZ(-xx, -yy, 0.0);

                pt = mat.Multiply(pt);

                azRange.Set(pt);

                uline.Azimuth2 = azRange.Az;
                uline.Elevation2 = azRange.El;
                uline.Range2 = azRange.Range;

                // Every line gets the same decimation, doppler, spacing and stacking settings.
                uline.Decimation = _nDecimation;
                uline.Doppler = _bDoppler;
                uline.PointSpacing = _rPointSpacing;
                uline.Stacking = _nStacking;

                lines.Add(uline);
            }

            return lines;
        }
        #endregion

        #region IPointConverter Members
        [Browsable(false)]
        public AsiPoint3D ConverterPoint
        {
            get
            {
                // Exposes the centre as a point; the setter copies components directly, with none
                // of the unit conversion SetParameters applies.
                return new AsiPoint3D(_rX, _rY, _rZ);
            }
            set
            {
                _rX = value.X; _rY = value.Y; _rZ = value.Z;
            }
        }
        #endregion

        #region IVectorConverter Members
        [Browsable(false)]
        public AsiVector3D ConverterVector
        {
            get
            {
                // Exposes the axis as a vector; values are stored as given and only unitized later
                // in CalcScanLines.
                return new AsiVector3D(_rI, _rJ, _rK);
            }
            set
            {
                _rI = value.I; _rJ = value.J; _rK = value.K;
            }
        }
        #endregion
    }
}
