/*
 * Runs a tape-tracking measurement on a ClrController and turns its events into progress and
 * completion results. The four az/el/range positions and the tape and spacing limits come from the
 * property grid or from a split command line through SetParameters. Execute subscribes to the
 * controller's scan-data, stop and track-tape-done events, starts the transaction and keeps its id
 * in _tid. Scan batches build up in _actionPoints and are reported one batch at a time. Completion
 * or stop detaches all three handlers and reports the whole list. MetrologyScanActionData is a
 * separate result type holding vector-quality points that it can flatten into measurement points.
 */
namespace Ralronix.CLR.Controller
{
	using System;
	using System.ComponentModel;
	using Microsoft.Win32;		
	using ArcSecond.Gemini.MathLibCS;
	using Ralronix.CLR.Core;
	using Ralronix.CLR.Comm;

	public class TrackTapeAction : Action
	{
		/// <summary>
		/// Holds the transaction id returned by TrackTape; completion events are matched against
		/// it, and it is reset to 0 once the action finishes or stops.
		/// </summary>
		private int _tid;
		private ClrController _controller ;
		private string _sLabel = "TrackTape";
		/// <summary>
		/// Collects every scan point received since the last Execute and is sent whole with the
		/// done event.
		/// </summary>
		private MList<AzElRangeQuality> _actionPoints;
		/// <summary>
		/// The four positions are changed in place by the property setters and SetParameters, and
		/// these same objects are passed to TrackTape in Execute.
		/// </summary>
		private ArcSecond.Gemini.MathLibCS.AzElRange _aerOffTape = new ArcSecond.Gemini.MathLibCS.AzElRange();
		private ArcSecond.Gemini.MathLibCS.AzElRange _aerOnTape = new ArcSecond.Gemini.MathLibCS.AzElRange();
		private ArcSecond.Gemini.MathLibCS.AzElRange _aerStart = new ArcSecond.Gemini.MathLibCS.AzElRange();
		private ArcSecond.Gemini.MathLibCS.AzElRange _aerEnd = new ArcSecond.Gemini.MathLibCS.AzElRange();
		private double _rTolerance = .0002;
		private int _nStacking = 2;
		private double _rTapeWidth = .010;
		private double _rTapeThickness = .0001;
		private double _rMaxSpacing = .02;
		private double _rMinSpacing = .002;
		private double _rMaxChordHeight = .001;
		/// <summary>
		/// Starts at the int default of 0 unless set by the property or SetParameters.
		/// </summary>
		private int _nNumBsplinePoint;
		/// <summary>
		/// Default minimum intersection angle is pi/4 radians, 45 degrees.
		/// </summary>
		private double _rMinIntersectionAngle = Math.PI*.25;

		public TrackTapeAction()
		{
		}

		#region propeties

		[Category("Parameters"),Description("The name for the results")]
		public string Label
		{
			get {return _sLabel;}
			set{_sLabel = value;}	
		}//Label

		[Category("OffTape"),Description("The azimuth off tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double AzOffTape
		{
			set{_aerOffTape.Az = value;}
			get{return _aerOffTape.Az;}
		}//AzOffTape

		[Category("OffTape"),Description("The elevation off tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double ElOffTape
		{
			set{_aerOffTape.El = value;}
			get{return _aerOffTape.El;}
		}//ElOffTape

		[Category("OffTape"),Description("The range off tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double RangeOffTape
		{
			set{_aerOffTape.Range = value;}
			get{return _aerOffTape.Range;}
		}//RangeOffTape

		[Category("OnTape"),Description("The azimuth on tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double AzOnTape
		{
			set{_aerOnTape.Az = value;}
			get{return _aerOnTape.Az;}
		}//AzOnTape

		[Category("OnTape"),Description("The elevation on tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double ElOnTape
		{
			set{_aerOnTape.El = value;}
			get{return _aerOnTape.El;}
		}//ElOnTape

		[Category("OnTape"),Description("The range on tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double RangeOnTape
		{
			set{_aerOnTape.Range = value;}
			get{return _aerOnTape.Range;}
		}//RangeOnTape

		[Category("StartTape"),Description("The azimuth start tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double AzStartTape
		{
			set{_aerStart.Az = value;}
			get{return _aerStart.Az;}
		}//AzStartTape

		[Category("StartTape"),Description("The elevation start tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double ElStartTape
		{
			set{_aerStart.El = value;}
			get{return _aerStart.El;}
		}//ElStartTape

		[Category("StartTape"),Description("The range start tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double RangeStartTape
		{
			set{_aerStart.Range = value;}
			get{return _aerStart.Range;}
		}//RangeStartTape

		[Category("EndTape"),Description("The azimuth start tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double AzEndTape
		{
			set{_aerEnd.Az = value;}
			get{return _aerEnd.Az;}
		}//AzEndTape

		[Category("EndTape"),Description("The elevation start tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double ElEndTape
		{
			set{_aerEnd.El = value;}
			get{return _aerEnd.El;}
		}//ElEndTape

		[Category("EndTape"),Description("The range start tape value"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double RangeEndTape
		{
			set{_aerEnd.Range = value;}
			get{return _aerEnd.Range;}
		}//RangeEndTape

		[Category("Parameters"),Description("Tolerance"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double Tolerance
		{
			set{_rTolerance = value;}
			get{return _rTolerance;}
		}//Tolerance

		[Category("Parameters"),Description("Tape width"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double TapeWidth
		{
			set{_rTapeWidth = value;}
			get{return _rTapeWidth;}
		}//TapeWidth

		[Category("Parameters"),Description("Tape thickness"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double TapeThickness
		{
			set{_rTapeThickness = value;}
			get{return _rTapeThickness;}
		}//TapeThickness

		[Category("Parameters"),Description("Maximum spacing"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double MaxSpacing
		{
			set{_rMaxSpacing = value;}
			get{return _rMaxSpacing;}
		}//MaxSpacing

		[Category("Parameters"),Description("Minimum spacing"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double MinSpacing
		{
			set{_rMinSpacing = value;}
			get{return _rMinSpacing;}
		}//MinSpacing

		[Category("Parameters"),Description("Maximum chord height"),
		TypeConverter(typeof(Ralronix.CLR.Controller.LinearConverter))]
		public double MaxChordHeight
		{
			set{_rMaxChordHeight = value;}
			get{return _rMaxChordHeight;}
		}//MaxChordHeight

		[Category("Parameters"),Description("Minimum intersection angle"),
		TypeConverter(typeof(Ralronix.CLR.Controller.AngleConverter))]
		public double MinIntersectionAngle
		{
			set{_rMinIntersectionAngle = value;}
			get{return _rMinIntersectionAngle;}
		}//MinIntersectionAngle

		[Category("Parameters"),Description("Number of B spline point")]
		public int NumBsplinePoint
		{
			set{_nNumBsplinePoint = value;}
			get{return _nNumBsplinePoint;}
		}//NumBsplinePoint

		[Category("Parameters"),Description("The stacking value")]
		public int Stacking
		{
			set{_nStacking = value;}
			get{return _nStacking;}
		}//Stacking

		#endregion properties//******

		/// <summary>
		/// Subscribes before calling TrackTape so the handlers are attached when the transaction
		/// starts. A negative return is not a transaction id but a ClrError code. In that case the
		/// handlers are removed again and the done event fires at once with the empty point list
		/// and that error's text.
		/// </summary>
		public override void Execute(ClrController controller)
		{
			_controller = controller;

			// A fresh list for each run, so points from an earlier run are not reported again.
			this._actionPoints = new MList<AzElRangeQuality>();
			controller.OnScanData += new EventHandler <ClrEventArgsTxn<TxnClrScanData>> (controller_OnScanData);
			controller.OnStop += new EventHandler <ClrEventArgs> (controller_OnStop);
			controller.OnTrackTapeDone += new EventHandler <ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>>> (controller_OnTrackTapeDone);
			this._tid = _controller.TrackTape(_aerOffTape,_aerOnTape,_aerStart,_aerEnd,_rTolerance,_nStacking,_rTapeWidth,_rTapeThickness,_rMaxSpacing,_rMinSpacing,_rMaxChordHeight,_nNumBsplinePoint,_rMinIntersectionAngle); 
			if (this._tid < 0)
			{
				// Removing with a new delegate works because delegate equality compares target and
				// method, so this detaches the handlers added above.
				controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
				controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
				controller.OnTrackTapeDone -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>>>(controller_OnTrackTapeDone);
				ClrError error = (ClrError)this._tid;
				ScanActionData scanActionData = new ScanActionData(this.Label, this._actionPoints, error, ClrController.ErrorLookup(error));
				this.FireEventDone(scanActionData);
			}	
		}
		
		/// <summary>
		/// Only the completion whose TransID equals _tid ends this action; completions for other
		/// transactions are ignored. The result carries every point gathered during the run plus
		/// the controller's error code and text.
		/// </summary>
		private void controller_OnTrackTapeDone(object sender, ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>> e)
		{
			if (this._tid == e.TransID)
			{
				// Cleared before detaching and firing done, so the id no longer marks a running
				// transaction.
				this._tid = 0;
				if (_controller != null)
				{
					_controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
					_controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
					_controller.OnTrackTapeDone -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>>>(controller_OnTrackTapeDone);
				}
				ScanActionData scanActionData = new ScanActionData(this.Label, this._actionPoints, e.Error.ErrorCode, e.Error.ErrorString);
				this.FireEventDone(scanActionData);
			}
		}
		

		/// <summary>
		/// Any stop from the controller ends the action, with no transaction check. The handlers
		/// are detached and done fires with ERROR_CONTROLLER_OP_STOPPED and the points collected so
		/// far.
		/// </summary>
		private void controller_OnStop(object sender, ClrEventArgs e)
		{
			this._tid = 0;

			if (_controller != null)
			{
				_controller.OnScanData -= new EventHandler<ClrEventArgsTxn<TxnClrScanData>>(controller_OnScanData);
				_controller.OnStop -= new EventHandler<ClrEventArgs>(controller_OnStop);
				_controller.OnTrackTapeDone -= new EventHandler<ClrEventArgsTxn<TxnClrMeasure<MeasureInputParmsTape, MeasureAuxTapeData>>>(controller_OnTrackTapeDone);
			}
			ClrError error = ClrError.ERROR_CONTROLLER_OP_STOPPED;

			ScanActionData scanActionData = new ScanActionData(this.Label, this._actionPoints, error, ClrController.ErrorLookup(error));
			this.FireEventDone(scanActionData);
		}
		
		/// <summary>
		/// Failed events, and events without a transaction or scan data, are dropped without a
		/// progress report.
		/// </summary>
		private void controller_OnScanData(object sender, ClrEventArgsTxn<TxnClrScanData> e)
		{
			if (!e.Success || e.Txn == null || e.Txn.ScanData == null)
				return;
			
			// Each point, rebuilt from its Point and Quality, goes both into the run-wide list and
			// into this batch's list. The progress event carries only the batch, so each report
			// holds only points not sent in an earlier progress report.
			MList<AzElRangeQuality> actionPoints = new MList<AzElRangeQuality>();
			foreach (AzElRangeVectorQuality point in e.Txn.ScanData)
			{
				AzElRangeQuality p = new AzElRangeQuality(point.Point, point.Quality);
				this._actionPoints.Add(p);
				actionPoints.Add(p);
			}
			
			ScanActionData scanActionData = new ScanActionData(this.Label, actionPoints, e.Error.ErrorCode, e.Error.ErrorString);
			this.FireEventProgress(scanActionData);
		}
	
		
		/// <summary>
		/// Expects at least 23 entries; index 0 is not read and 1 is the label. Entries 2 to 13 are
		/// az, el and range for the off-tape, on-tape, start and end positions. Entries 14 to 22
		/// are tolerance, stacking, width, thickness, max and min spacing, max chord height,
		/// B-spline count and minimum intersection angle. Angles and lengths are converted from
		/// user units by DisplayFormat; the two counts are read as plain integers.
		/// </summary>
		public override bool SetParameters(string[] substrs)
		{
			bool bRet = false;
			if (substrs.Length >= 23)
			{
				bRet = true;
				// Any conversion failure returns false, but fields assigned before the failing
				// entry keep their new values, so a partial update is possible.
				try
				{
					_sLabel = substrs[1];
					double az = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[2]));
					double el = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[3]));
					double rng = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[4]));					
					this._aerOffTape.Az = az;
					this._aerOffTape.El = el;
					this._aerOffTape.Range = rng;
					az = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[5]));
					el = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[6]));
					rng = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[7]));					
					this._aerOnTape.Az = az;
					this._aerOnTape.El = el;
					this._aerOnTape.Range = rng;
					az = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[8]));
					el = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[9]));
					rng = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[10]));					
					this._aerStart.Az = az;
					this._aerStart.El = el;
					this._aerStart.Range = rng;
					az = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[11]));
					el = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[12]));
					rng = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[13]));					
					this._aerEnd.Az = az;
					this._aerEnd.El = el;
					this._aerEnd.Range = rng;
					this._rTolerance = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[14]));
					this._nStacking = Convert.ToInt32(substrs[15]);
					this._rTapeWidth = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[16]));
					this._rTapeThickness = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[17]));
					this._rMaxSpacing = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[18]));
					this._rMinSpacing = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[19]));
					this._rMaxChordHeight = DisplayFormat.TheInstance.UserUnitsToLinearUnits(Convert.ToDouble(substrs[20]));
					this._nNumBsplinePoint = Convert.ToInt32(substrs[21]);
					this._rMinIntersectionAngle = DisplayFormat.TheInstance.UserUnitsToAngularUnits(Convert.ToDouble(substrs[22]));
				}
				catch(Exception)
				{
					bRet=false;
				}
			}
			return bRet;
		}
	}

	/// <summary>
	/// Result type whose points keep the vector-quality form rather than being reduced to
	/// AzElRangeQuality.
	/// </summary>
	public class MetrologyScanActionData : ActionData
	{
		private MList<AzElRangeVectorQuality> _actionPoints;
		
		public MetrologyScanActionData(string label, MList<AzElRangeVectorQuality> ap, ClrError errorCode, string errorString)
			: base(label, errorCode, errorString)
		{
			this._actionPoints = ap;
		}

		[System.ComponentModel.Browsable(true)]
		public MList<AzElRangeVectorQuality> ScanData 
		{
			get{return this._actionPoints;}
			set
			{
				this._actionPoints = value;
			}
		}

		/// <summary>
		/// Starts from the base class's collection and appends each scan point converted to
		/// AsiPoint3D. _actionPoints must be non-null here or the foreach throws.
		/// </summary>
		public override  AsiPoint3DCollection GetMeasurementPoints()
		{
			AsiPoint3DCollection measurmentPoints = base.GetMeasurementPoints();
			foreach (AzElRangeVectorQuality p in this._actionPoints)
			{
				measurmentPoints.Add(p.Point.ToAsiPoint3D());
			}
			return measurmentPoints;
		}
	}
}//namespace
