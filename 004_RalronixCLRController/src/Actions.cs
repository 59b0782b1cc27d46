 /*
  * Defines script-configurable actions that run measurements through a ClrController and report
  * results as ActionData. Each Execute attaches handlers to controller events and then issues a
  * request that returns a transaction id. A negative id, or for line scans a non-positive one,
  * detaches the handlers and raises OnActionComplete immediately with the matching error.
  * Otherwise a later controller event with the same TransID builds the result, detaches the
  * handlers and raises completion, while a stop event ends trihedral and surface actions as
  * canceled. Line scans queue several lines inside a group, send quality-filtered points through
  * OnActionProgress as they arrive, and deliver the accumulated points when the group finishes.
  */
 using System;
using System.ComponentModel;

using ArcSecond.Gemini.MathLibCS;

using Ralronix.CLR.Core;
using Ralronix.CLR.Comm;

namespace Ralronix.CLR.Controller
{
    #region Actions

    public abstract class Action
    {
        /// <summary>
        /// The add and remove accessors are marked Synchronized, so subscribing and unsubscribing
        /// on one action take the instance lock and do not overlap.
        /// </summary>
        private EventHandler<ActionDataEventArgs> m_progressEvent;
        public event EventHandler<ActionDataEventArgs> OnActionProgress
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_progressEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_progressEvent -= value;
            }
        }

        private EventHandler<ActionDataEventArgs> m_actionDoneEvent;
        public event EventHandler<ActionDataEventArgs> OnActionComplete
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_actionDoneEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_actionDoneEvent -= value;
            }
        }

        public Action()
        {
        }

        /// <summary>
        /// Each implementation here starts the work and returns. Completion comes through
        /// OnActionComplete, raised from inside Execute when the request fails at once, or later
        /// from a controller event handler.
        /// </summary>
        public abstract void Execute(ClrController controller);

        /// <summary>
        /// Both helpers invoke subscribers on the calling thread, which for the handlers below is
        /// whichever thread raises the controller event; with no subscribers nothing happens.
        /// </summary>
        protected void FireEventProgress(ActionData result)
        {
            if (m_progressEvent != null)
            {
                m_progressEvent(this, new ActionDataEventArgs(result));
            }
        }
        protected void FireEventDone(ActionData result)
        {
            if (m_actionDoneEvent != null)
            {
                m_actionDoneEvent(this, new ActionDataEventArgs(result));
            }
        }

        // set action's properties from the string pieces parsed from a line of 
        // the script file.
        public abstract bool SetParameters(string[] substrs);
    }
   
    //------------------------------------------------------------------------

    public class TrihedralAction : Action
    {
        /// <summary>
        /// Holds the id returned by MeasureTrihedral, where a negative value is an error code. It
        /// is cleared to 0 once the action finishes.
        /// </summary>
        private int _tid;
        private ClrController _controller;
        /// <summary>
        /// This default label names the results until a script or the Label property replaces it.
        /// </summary>
        private string _sLabel = "Trihedral";

        public TrihedralAction()
        {
        }

        [System.ComponentModel.Category("Parameters")]
        [System.ComponentModel.Description("The name for the results")]
        public string Label
        {
            get
            {
                return this._sLabel;
            }
            set
            {
                this._sLabel = value;
            }
        }

        public override void Execute(ClrController controller)
        {
            this._controller = controller;
            // Both handlers stay attached until a matching measurement arrives, a stop occurs, or
            // the request fails below. Each exit path detaches both of them.
            this._controller.OnMeasuredTrihedral += new EventHandler<ClrEventArgsTxn<TxnClrMeasureTrihedral>>(controller_OnMeasuredTrihedral);
            this._controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);

            this._tid = controller.MeasureTrihedral();
            if (this._tid < 0)
            {
                // Removing with a fresh delegate works because delegate equality compares the
                // target object and the method, not the instance.
                controller.OnMeasuredTrihedral -= new EventHandler<ClrEventArgsTxn<TxnClrMeasureTrihedral>>(controller_OnMeasuredTrihedral);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                // The negative id is itself the error: a return of -5 becomes (ClrError)(-5), and
                // ErrorLookup supplies the text that goes with it.
                ClrError eError = (ClrError)this._tid;
                // A failed request still produces a result object, carrying a default-constructed
                // transform and zero quality.
                TrihedralActionData td = new TrihedralActionData(this.Label, new AsiABGTransformationMatrix(), 0.0, eError, ClrController.ErrorLookup(eError));
                FireEventDone(td);
                return;
            }
        }

        void controller_OnMeasuredTrihedral(object sender, ClrEventArgsTxn<TxnClrMeasureTrihedral> e)
        {
            // Measurement events for other transactions pass through untouched, so several
            // trihedral actions can listen to the same controller.
            if (this._tid == e.TransID)
            {
                this._tid = 0;
                if (this._controller != null)
                {
                    this._controller.OnMeasuredTrihedral -= new EventHandler<ClrEventArgsTxn<TxnClrMeasureTrihedral>>(controller_OnMeasuredTrihedral);
                    this._controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                }
                // The spherical reading becomes a Cartesian origin here. The result's X, Y and Z
                // then read Cartesian values, and its Azimuth, Elevation and Range are recomputed
                // from that point.
                AzElRange azel = new AzElRange(e.Txn.Az, e.Txn.El, e.Txn.Range);
                AsiPoint3D origin = azel.ToAsiPoint3D();

                //fix for explicit gamma [ABG] rotation.
                AsiABGTransformationMatrix trans = new AsiABGTransformationMatrix(origin.X, origin.Y, origin.Z, e.Txn.Alpha, e.Txn.Beta, e.Txn.Gamma);
                TrihedralActionData td = new TrihedralActionData(this.Label, trans, e.Txn.Quality, e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(td);
            }
        }

        /// <summary>
        /// Any stop event cancels this action, whatever its transaction, and completion is reported
        /// with clrTrackingCanceled and an empty transform.
        /// </summary>
        void controller_OnStop(object sender, ClrEventArgs e)
        {
            if (this._controller != null)
            {
                this._controller.OnMeasuredTrihedral -= new EventHandler<ClrEventArgsTxn<TxnClrMeasureTrihedral>>(controller_OnMeasuredTrihedral);
                this._controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }
            this._tid = 0;
            TrihedralActionData td = new TrihedralActionData(this.Label, new AsiABGTransformationMatrix(), 0.0, ClrError.clrTrackingCanceled, ClrController.ErrorLookup(ClrError.clrTrackingCanceled));
            FireEventDone(td);
        }

        /// <summary>
        /// Only token 1, the label, is read, and token 0 is ignored. With fewer than two tokens the
        /// method returns false and the label keeps its previous value.
        /// </summary>
        public override bool SetParameters(string[] substrs)
        {
            bool bSuccess = false;
            if (substrs.Length < 2)
            {
                return bSuccess;
            }

            bSuccess = true;
            try
            {
                this._sLabel = substrs[1];
            }
            catch (Exception)
            {
                bSuccess = false;
            }

            return bSuccess;
        }
    }

    //------------------------------------------------------------------------
    
    public class SurfaceAction : Action
    {
        private int _tid;
        private ClrController _controller;
        private string _sLabel = "Surface";

        public SurfaceAction()
        {
        }

        [System.ComponentModel.Description("The name for the results")]
        [System.ComponentModel.Category("Parameters")]
        public string Label
        {
            get
            {
                return this._sLabel;
            }
            set
            {
                this._sLabel = value;
            }
        }

        /// <summary>
        /// Follows the same pattern as the trihedral action, but starts MeasureSurface and reports
        /// a PointActionData wrapping an AzElRangeQuality.
        /// </summary>
        public override void Execute(ClrController controller)
        {
            this._controller = controller;

            this._controller.OnMeasuredSurface += new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSurface);
            this._controller.OnStop += new EventHandler<ClrEventArgs>(controller_OnStop);

            this._tid = controller.MeasureSurface();
            if (this._tid < 0)
            {
                controller.OnMeasuredSurface -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSurface);
                controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                ClrError eError = (ClrError)this._tid;
                // The failure result wraps a default AzElRangeQuality, and the error is the
                // negative id cast to ClrError, as in the trihedral case.
                PointActionData pad = new PointActionData(this.Label, new AzElRangeQuality(), eError, ClrController.ErrorLookup(eError));
                FireEventDone(pad);
                return;
            }
        }

        void controller_OnStop(object sender, ClrEventArgs e)
        {
            if (this._controller != null)
            {
                this._controller.OnMeasuredSurface -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSurface);
                this._controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
            }
            // The canceled result carries a default AzElRangeQuality, so consumers must check
            // ErrorCode rather than rely on the coordinates.
            this._tid = 0;
            AzElRangeQuality aerq = new AzElRangeQuality();
            PointActionData pad = new PointActionData(this.Label, aerq, ClrError.clrTrackingCanceled, ClrController.ErrorLookup(ClrError.clrTrackingCanceled));
            FireEventDone(pad);
        }

        void controller_OnMeasuredSurface(object sender, ClrEventArgsTxn<TxnClrMeasure> e)
        {
            // Only the transaction started by Execute completes this action; events carrying other
            // ids are ignored.
            if (this._tid == e.TransID)
            {
                this._tid = 0;
                if (this._controller != null)
                {
                    this._controller.OnMeasuredSurface -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure>>(controller_OnMeasuredSurface);
                    this._controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
                }
                // Only the first point of the transaction, from Az1, El1 and Range1, is copied,
                // together with the transaction's quality.
                AzElRangeQuality aerq = new AzElRangeQuality();
                aerq.Az = e.Txn.Az1;
                aerq.El = e.Txn.El1;
                aerq.Range = e.Txn.Range1;
                aerq.Quality = e.Txn.Quality;
                PointActionData pad = new PointActionData(this.Label, aerq, e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(pad);
            }
        }

        /// <summary>
        /// The token layout is the same as for the trihedral action: token 1 is the label, and
        /// fewer than two tokens returns false.
        /// </summary>
        public override bool SetParameters(string[] substrs)
        {
            bool bSuccess = false;
            if (substrs.Length < 2)
            {
                return bSuccess;
            }

            bSuccess = true;
            try
            {
                this._sLabel = substrs[1];
            }
            catch (Exception)
            {
                bSuccess = false;
            }

            return bSuccess;
        }
    }

    //------------------------------------------------------------------------

    public class SNREventArgs : EventArgs
    {
        /// <summary>
        /// The difference between the highest and lowest bin peaks, in the data's own units.
        /// </summary>
        public float SNR;
        public float PeakValue;
        /// <summary>
        /// The position of PeakValue in the input array, not in any bin.
        /// </summary>
        public int PeakValueIndex;
        public int DataCount;
        /// <summary>
        /// This is parsed from the chart axis label and stays 0 when the label has no recognised
        /// range.
        /// </summary>
        public double MeasuredRange;
    }

    internal class SNRCalculator
    {
        public const string CHART_NAME_FFT = @"IR Power (P-U)";

        /// <summary>
        /// These are static scratch buffers reused by every call and replaced only when the
        /// requested bin count differs from their length. After a call they hold the sorted bin
        /// maxima.
        /// </summary>
        private static float[] _arrMaxs = new float[4];
        private static int[] _arrMaxNdx = new int[4];

        /// <summary>
        /// The data is split into nBins bins, the maximum of each is found, and the maxima are
        /// sorted. The highest becomes the peak, and SNR is the highest minus the lowest. Null
        /// data, fewer samples than bins, or fewer than two bins return an all-zero result.
        /// </summary>
        public static SNREventArgs CalcSNR(float[] data, string strChartXAxisLabel, int nBins)
        {
            SNREventArgs snrActionData = new SNREventArgs();
            if (data == null || data.Length < nBins)
            {
                return snrActionData;
            }

            if (nBins < 2)
            {
                return snrActionData;
            }

            snrActionData.DataCount = data.Length;
            // Integer division sets the bin size, and the last bin takes the remainder. For
            // example, 10 samples in 3 bins gives a size of 3 and bins of [0,3), [3,6) and [6,10).
            int nBinSize = data.Length / nBins;

            if (_arrMaxs.Length != nBins)
            {
                _arrMaxs = new float[nBins];
                _arrMaxNdx = new int[nBins];
            }

            for (int nMaxNdx = 0; nMaxNdx < nBins; nMaxNdx++)
            {
                int nStartNdx = nMaxNdx * nBinSize;
                int nEndNdx = nMaxNdx == nBins - 1 ? data.Length : (nMaxNdx + 1) * nBinSize;

                // Each bin's maximum starts at its first sample. The strict comparison below keeps
                // the earliest index when values tie.
                _arrMaxs[nMaxNdx] = data[nStartNdx];
                _arrMaxNdx[nMaxNdx] = nStartNdx;
                for (int nDataNdx = nStartNdx + 1; nDataNdx < nEndNdx; ++nDataNdx)
				{
                    if (data[nDataNdx] > _arrMaxs[nMaxNdx])
                    {
                        _arrMaxs[nMaxNdx] = data[nDataNdx];
                        _arrMaxNdx[nMaxNdx] = nDataNdx;
                    }
				}
            }

            // The indices are sorted as items keyed by the maxima, so each index stays paired with
            // its value. For example, bin maxima of 5, 12 and 7 sort to 5, 7 and 12, giving
            // PeakValue 12 and SNR 7.
            Array.Sort<float, int>(_arrMaxs, _arrMaxNdx);

            snrActionData.PeakValue = _arrMaxs[nBins - 1];
            snrActionData.PeakValueIndex = _arrMaxNdx[nBins - 1];
            snrActionData.SNR = _arrMaxs[nBins - 1] - _arrMaxs[0];

            //Grab the Range off the x-axis title (ine title)
            if (strChartXAxisLabel != null)
            {
                // The range is the text between "kHz (" and " m)". For example, "... kHz (12.5 m)"
                // moves the start past the five characters of "kHz (" and parses "12.5". If that
                // text does not parse, TryParse leaves MeasuredRange at 0.
                int ndxStart = strChartXAxisLabel.IndexOf(@"kHz (");
                int ndxEnd = strChartXAxisLabel.IndexOf(@" m)");
                if (ndxStart >= 0 && ndxEnd >= 0)
                {
                    ndxStart = ndxStart + 5;
                    string strLen = strChartXAxisLabel.Substring(ndxStart, ndxEnd - ndxStart);
                    double.TryParse(strLen, out snrActionData.MeasuredRange);
                }
            }
            return snrActionData;
        }
    }

    //------------------------------------------------------------------------

    public class LineScanAction : Action
    {
        private int _tid;
        /// <summary>
        /// Half-width of the zigzag: successive line endpoints alternate between +Coverage and
        /// -Coverage along the frame's y axis.
        /// </summary>
        private double _rCoverage;
        private double _rPointSpacing;
        private ClrController _controller;
        /// <summary>
        /// Points that pass the quality filter build up here across every scan data event of one
        /// group. The completion result carries this whole list.
        /// </summary>
        private MList<AzElRangeQuality> _actionPoints;
        private string _sLabel = "LineScan";
        private PropertyGridPoint _Start = new PropertyGridPoint();
        private PropertyGridPoint _End = new PropertyGridPoint();
        private PropertyGridVector _Normal = new PropertyGridVector();
        /// <summary>
        /// These defaults apply until a script or property grid changes them; RequiredQuality is
        /// compared strictly, so a point with quality exactly 30 is dropped.
        /// </summary>
        private double _rRequiredQuality = 30;
        private int _nStacking = 1;
        private int _nLineCount = 10;
        private int _nDecimation = 96;
        private bool _bDoppler = true;

        public LineScanAction()
        {
        }

        [System.ComponentModel.Description("The required quality for returned points")]
        [System.ComponentModel.Category("Parameters")]
        public double RequiredQuality
        {
            get { return this._rRequiredQuality; }
            set { this._rRequiredQuality = value; }
        }

        [System.ComponentModel.Category("Parameters")]
        [System.ComponentModel.Description("The name for the results")]
        public string Label
        {
            get
            {
                return this._sLabel;
            }
            set
            {
                this._sLabel = value;
            }
        }

        [System.ComponentModel.Category("Line Location")]
        [System.ComponentModel.Description("The start position")]
        [System.ComponentModel.TypeConverter(typeof(ExpandableObjectConverter))]
        public PropertyGridPoint Start
        {
            get
            {
                return _Start;
            }
        }

        [System.ComponentModel.Category("Line Location")]
        [System.ComponentModel.Description("The end position")]
        [System.ComponentModel.TypeConverter(typeof(ExpandableObjectConverter))]
        public PropertyGridPoint End
        {
            get
            {
                return _End;
            }
        }

        [System.ComponentModel.Category("Line Orientation")]
        [System.ComponentModel.Description("The normal vector")]
        [System.ComponentModel.TypeConverter(typeof(ExpandableObjectConverter))]
        public PropertyGridVector Normal
        {
            get
            {
                return _Normal;
            }
        }

        [System.ComponentModel.Category("Parameters")]
        [System.ComponentModel.Description("The angular point spacing requested")]
        [System.ComponentModel.TypeConverter(typeof(AngleConverter))]
        public double PointSpacing
        {
            get
            {
                return this._rPointSpacing;
            }
            set
            {
                this._rPointSpacing = value;
            }
        }

        [System.ComponentModel.Category("Parameters")]
        [System.ComponentModel.Description("The distance on other side of the Line to scan")]
        [System.ComponentModel.TypeConverter(typeof(LinearConverter))]
        public double Coverage
        {
            get
            {
                return this._rCoverage;
            }
            set
            {
                this._rCoverage = value;
            }
        }

        [System.ComponentModel.Category("Parameters")]
        [System.ComponentModel.Description("The stacking value")]
        public int LineCount
        {
            get
            {
                return this._nLineCount;
            }
            set
            {
                this._nLineCount = value;
            }
        }

        [System.ComponentModel.Category("Parameters")]
        [System.ComponentModel.Description("The stacking value")]
        public int Stacking
        {
            get
            {
                return this._nStacking;
            }
            set
            {
                this._nStacking = value;
            }
        }

        [System.ComponentModel.Category("Parameters")]
        [System.ComponentModel.Description("The decimation value")]
        public int Decimation
        {
            get
            {
                return this._nDecimation;
            }
            set
            {
                this._nDecimation = value;
            }
        }

        [System.ComponentModel.Category("Parameters")]
        [System.ComponentModel.Description("Whether or not to use doppler during the scan")]
        [System.ComponentModel.TypeConverter(typeof(BooleanConverter))]
        public bool Doppler
        {
            get { return _bDoppler; }
            set { _bDoppler = value; }
        }

        public override void Execute(ClrController controller)
        {
            this._controller = controller;
            // The group is opened before handlers are attached and before any line is queued; when
            // it succeeds, the tid ends up holding the EndGroup transaction, which is what
            // OnGroupDone compares against.
            this._tid = this._controller.StartGroup();
            // The handlers are attached even if StartGroup failed; the non-positive branch below
            // removes them again.
            controller.OnScanData += new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredUserScan);
            controller.OnGroupDone += new EventHandler<ClrEventArgs>(controller_OnGroupDone);

            if (this._tid > 0)
            {
                // A new list is created each time the group opens successfully, so points from an
                // earlier run do not carry over.
                this._actionPoints = new MList<AzElRangeQuality>();
                MList<UserScanLine> uscanlines = CalcScanLines();
                foreach (UserScanLine uscanline in uscanlines)
                {
                    // Each queued line overwrites the tid. The first non-positive result stops
                    // queuing, and any remaining lines are not sent.
                    this._tid = this._controller.ScanLine(uscanline.ConvertTo(false));
                    if (this._tid <= 0)
                    {
                        break;
                    }
                }

                // EndGroup is always called once the group has opened, even after a line failed.
                // The tid only takes the end id when every line was queued; otherwise it keeps the
                // failing value. A non-positive EndGroup result also lands in the failure branch.
                int nEndTid = this._controller.EndGroup();
                if (this._tid > 0) this._tid = nEndTid;
            }
            // A zero or negative tid is reported as the completion here, after the handlers are
            // detached.
            if (this._tid <= 0)
            {
                controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredUserScan);
                controller.OnGroupDone -= new EventHandler<ClrEventArgs>(controller_OnGroupDone);
                // A tid of 0 is cast to ClrError 0 here, the same way a negative tid is.
                ClrError eError = (ClrError)this._tid;
                ScanActionData sad = new ScanActionData(this.Label, this._actionPoints, eError, ClrController.ErrorLookup(eError));
                FireEventDone(sad);
                return;
            }
        }

        void controller_OnMeasuredUserScan(object sender, ClrEventArgsTxn<TxnClrScanData> e)
        {
            // Failed or empty scan data events are dropped without a progress report. There is no
            // transaction check, so any scan data raised while subscribed is counted.
            if (e.Success != true || e.Txn == null || e.Txn.ScanData == null)
            {
                return;
            }

            MList<AzElRangeQuality> newActionPoints = new MList<AzElRangeQuality>();
            foreach (AzElRangeVectorQuality aervq in e.Txn.ScanData)
            {
                // filter on quality
                if (aervq.Quality > this._rRequiredQuality)
                {
                    AzElRangeQuality e1data = new AzElRangeQuality(aervq.Point, aervq.Quality);
                    this._actionPoints.Add(e1data);
                    newActionPoints.Add(e1data);
                }
            }

            // Progress carries only this batch's accepted points, while completion later carries
            // the full accumulated list.
            ScanActionData sad = new ScanActionData(this.Label, newActionPoints, e.Error.ErrorCode, e.Error.ErrorString);
            FireEventProgress(sad);
        }

        void controller_OnGroupDone(object sender, ClrEventArgs e)
        {
            // The tid here is the EndGroup transaction set by Execute, so only the end of this
            // action's group completes it.
            if (this._tid == e.TransID)
            {
                this._tid = 0;
                if (this._controller != null)
                {
                    this._controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnMeasuredUserScan);
                    this._controller.OnGroupDone -= new EventHandler<ClrEventArgs>(controller_OnGroupDone);
                }
                ScanActionData sad = new ScanActionData(this.Label, this._actionPoints, e.Error.ErrorCode, e.Error.ErrorString);
                FireEventDone(sad);
            }
        }

        /// <summary>
        /// At least 18 tokens are required. Token 1 is the label, 2–4 the start point, 5–7 the end
        /// point, 8–10 the normal, 11 the line count, 12 the coverage, 13 the point spacing, 14 the
        /// stacking, 15 the decimation, 16 the doppler flag and 17 the required quality.
        /// </summary>
        public override bool SetParameters(string[] substrs)
        {
            bool bSuccess = false;
            if (substrs.Length < 18)
            {
                return bSuccess;
            }

            bSuccess = true;
            try
            {
                // Every token is converted before any field is assigned, so a malformed number or
                // boolean throws into the catch and leaves the action's settings unchanged.
                double startX = Convert.ToDouble(substrs[2]);
                double startY = Convert.ToDouble(substrs[3]);
                double startZ = Convert.ToDouble(substrs[4]);
                double endX = Convert.ToDouble(substrs[5]);
                double endY = Convert.ToDouble(substrs[6]);
                double endZ = Convert.ToDouble(substrs[7]);
                double normI = Convert.ToDouble(substrs[8]);
                double normJ = Convert.ToDouble(substrs[9]);
                double normK = Convert.ToDouble(substrs[10]);
                double rCoverage = Convert.ToDouble(substrs[12]);
                double rPointSpacing = Convert.ToDouble(substrs[13]);
                double rRequiredQuality = Convert.ToDouble(substrs[17]);

                int nLineCount = Convert.ToInt32(substrs[11]);
                int nStacking = Convert.ToInt32(substrs[14]);
                int nDecimation = Convert.ToInt32(substrs[15]);
                bool bDoppler = Convert.ToBoolean(substrs[16]);
                _sLabel = substrs[1];

                AsiPoint3D pnt3 = new AsiPoint3D(startX, startY, startZ);
                // Points, the normal, the coverage and the spacing are converted from user units
                // through DisplayFormat before they are stored. Counts, quality and the doppler
                // flag are stored exactly as parsed.
                pnt3 = DisplayFormat.TheInstance.UserUnitsToPointUnits(pnt3);
                _Start.X = pnt3.X;
                _Start.Y = pnt3.Y;
                _Start.Z = pnt3.Z;
                pnt3 = new AsiPoint3D(endX, endY, endZ);
                pnt3 = DisplayFormat.TheInstance.UserUnitsToPointUnits(pnt3);
                _End.X = pnt3.X;
                _End.Y = pnt3.Y;
                _End.Z = pnt3.Z;

                AsiVector3D vec3 = new AsiVector3D(normI, normJ, normK);
                vec3 = DisplayFormat.TheInstance.UserUnitsToVectorUnits(vec3);
                _Normal.I = vec3.I;
                _Normal.J = vec3.J;
                _Normal.K = vec3.K;

                _rCoverage = DisplayFormat.TheInstance.UserUnitsToLinearUnits(rCoverage);
                _rPointSpacing = DisplayFormat.TheInstance.UserUnitsToAngularUnits(rPointSpacing);
                _nLineCount = nLineCount;
                _nStacking = nStacking;
                _nDecimation = nDecimation;
                _rRequiredQuality = rRequiredQuality;
                _bDoppler = bDoppler;
            }
            catch (Exception)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// A local frame is built with its origin at Start, x along Start to End, and y as the
        /// normal crossed with x. LineCount+1 points are then placed zigzagging across the line,
        /// and each consecutive pair becomes one scan line described in azimuth, elevation and
        /// range.
        /// </summary>
        private MList<UserScanLine> CalcScanLines()
        {
            MList<UserScanLine> scanLines = new MList<UserScanLine>();

            // create the tmat
            AsiTransformationMatrix tmat = new AsiTransformationMatrix();
            // The normal is only unitized and is not made perpendicular to the line; it enters the
            // frame through the cross product that forms y.
            AsiVector3D zVect = new AsiVector3D(this._Normal.I, this._Normal.J, this._Normal.K);
            zVect.UnitizeThis();
            AsiPoint3D startPnt = new AsiPoint3D(this._Start.X, this._Start.Y, this._Start.Z);
            AsiPoint3D endPnt = new AsiPoint3D(this._End.X, this._End.Y, this._End.Z);
            AsiVector3D xVect = new AsiVector3D(startPnt, endPnt);
            xVect.UnitizeThis();
            AsiVector3D yVect = zVect.Cross(xVect);
            yVect.UnitizeThis();
            // The transform is set from the origin and the x and y axes only, and it maps local
            // frame points into the coordinates used for the azimuth, elevation and range
            // conversion.
            tmat.SetTransform(startPnt, xVect, yVect);

            // create the start points (x-axis using tmat)
            double rSpacing = startPnt.Distance(endPnt) / _nLineCount;
            AsiPoint3DCollection startPoints = new AsiPoint3DCollection();
            for (int i = 0; i < _nLineCount + 1; i++)
            {
                // Odd-indexed points sit at -Coverage and even ones at +Coverage. With coverage
                // 0.5 the points alternate at y = 0.5, -0.5, 0.5, -0.5, 0.5, so each scan line
                // crosses the reference line diagonally.
                bool bFlip = i % 2 != 0;
                double xVal = i * rSpacing;

                double yVal = _rCoverage;
                if (bFlip)
                {
                    yVal = -_rCoverage;
                }

                AsiPoint3D startPoint = new AsiPoint3D(xVal, yVal, 0);
                startPoint = tmat.Multiply(startPoint);
                startPoints.Add(startPoint);
            }

            // create the user scan lines
            for (int i = 0; i < startPoints.Count - 1; i++)
            {
                UserScanLine line = new UserScanLine();

                // One AzElRange is reused for both ends; the second Set overwrites the first after
                // its values have been copied.
                AzElRange azel = new AzElRange();
                azel.Set(startPoints[i]);
                line.Azimuth1 = azel.Az;
                line.Elevation1 = azel.El;
                line.Range1 = azel.Range;

                azel.Set(startPoints[i + 1]);
                line.Azimuth2 = azel.Az;
                line.Elevation2 = azel.El;
                line.Range2 = azel.Range;

                // Every line gets the same decimation, doppler, point spacing and stacking
                // settings from the action.
                line.Decimation = _nDecimation;
                line.Doppler = _bDoppler;
                line.PointSpacing = _rPointSpacing;
                line.Stacking = _nStacking;

                scanLines.Add(line);
            }

            return scanLines;
        }
    }
    
    #endregion

}
