/*
 * Carries one scan line between two range, azimuth and elevation points, together with its scan
 * settings. The main block holds ten doubles followed by ten 4-byte values, and the auxiliary
 * block comes entirely from the PVIParams object. PackMainData and UnpackMainData must walk the
 * fields in the same order, and AuxDataSize must agree with what PackAuxData writes.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// Scan line from point 1 to point 2 (scan and radial scan, request and completion).
	/// Main block, 120 bytes:
	///   0 Range1 d, 8 Az1 d, 16 El1 d, 24 Range2 d, 32 Az2 d, 40 El2 d,
	///   48 ScanRate d, 56 Freq d, 64 TrackingValue d, 72 FocusValue d,
	///   80 Compensation i, 84 Decimation i, 88 Doppler B, 92 FilterType i, 96 FilterValue i,
	///   100 Stacking i, 104 ScanType i, 108 Tracking i, 112 TargetType i, 116 Focus i.
	/// Aux block, 16 bytes: PVIParams (MeasureInputParmsPatternMetrology).
	/// </summary>
	public class TxnClrScan : Txn
	{
		/// <summary>
		/// Points per second the instrument takes along a scan line.
		/// </summary>
		private const double c_rDataRate = 1000.0;

		private double _rRange1, _rAz1, _rEl1;
		private double _rRange2, _rAz2, _rEl2;
		private double _rScanRate = 0;
		private double _rFreq = 0;
		private double _rTrackingValue = 0;
		private double _rFocusValue = 0;
		private Compensation _compensation = Compensation.Ambient;
		private int _nDecimation = 0;
		private bool _bDoppler = false;
		/// <summary>
		/// Filter type and scan type start as the raw value 0, whether or not 0 is a named member.
		/// </summary>
		private FilterType _filterType = (FilterType)0;
		private int _nFilterValue = 0;
		private int _nStacking = 0;
		private ScanDataModel _scanType = (ScanDataModel)0;
		private int _nTracking = 0;
		/// <summary>
		/// TargetType starts as the raw value -1, so a scan whose target is never set packs -1 at
		/// offset 112.
		/// </summary>
		private TargetType _tgtType = (TargetType)(-1);
		private int _nFocus = 0;
		private MeasureInputParmsPatternMetrology _pviParams = new MeasureInputParmsPatternMetrology();

		public TxnClrScan()
		{
		}

		public double Range1 { get { return _rRange1; } set { _rRange1 = value; } }
		public double Az1 { get { return _rAz1; } set { _rAz1 = value; } }
		public double El1 { get { return _rEl1; } set { _rEl1 = value; } }
		public double Range2 { get { return _rRange2; } set { _rRange2 = value; } }
		public double Az2 { get { return _rAz2; } set { _rAz2 = value; } }
		public double El2 { get { return _rEl2; } set { _rEl2 = value; } }
		/// <summary>
		/// Angular speed of the beam along the line, rad/s.
		/// </summary>
		public double ScanRate { get { return _rScanRate; } set { _rScanRate = value; } }
		/// <summary>
		/// Fixed at 1000 points per second and independent of ScanRate; it is never packed, so it
		/// does not travel with this transaction.
		/// </summary>
		public double DataRate { get { return c_rDataRate; } }
		public double Freq { get { return _rFreq; } set { _rFreq = value; } }
		public double TrackingValue { get { return _rTrackingValue; } set { _rTrackingValue = value; } }
		public double FocusValue { get { return _rFocusValue; } set { _rFocusValue = value; } }
		public Compensation Compensation { get { return _compensation; } set { _compensation = value; } }
		public int Decimation { get { return _nDecimation; } set { _nDecimation = value; } }
		public bool Doppler { get { return _bDoppler; } set { _bDoppler = value; } }
		public FilterType FilterType { get { return _filterType; } set { _filterType = value; } }
		public int FilterValue { get { return _nFilterValue; } set { _nFilterValue = value; } }
		public int Stacking { get { return _nStacking; } set { _nStacking = value; } }
		public ScanDataModel ScanType { get { return _scanType; } set { _scanType = value; } }
		public int Tracking { get { return _nTracking; } set { _nTracking = value; } }
		public TargetType TargetType { get { return _tgtType; } set { _tgtType = value; } }
		public int Focus { get { return _nFocus; } set { _nFocus = value; } }
		/// <summary>
		/// Read-only reference: callers change the existing params object in place, and the
		/// aux-block methods always pack and unpack that same object.
		/// </summary>
		public MeasureInputParmsPatternMetrology PVIParams { get { return _pviParams; } }

		/// <summary>
		/// Ten doubles fill bytes 0 to 79 and ten 4-byte values fill 80 to 119. The sequence must
		/// stay in step with UnpackMainData, or every later field shifts.
		/// </summary>
		public override void PackMainData(BytePacker bp)
		{
			bp.PackDouble(Range1);
			bp.PackDouble(Az1);
			bp.PackDouble(El1);
			bp.PackDouble(Range2);
			bp.PackDouble(Az2);
			bp.PackDouble(El2);
			bp.PackDouble(ScanRate);
			bp.PackDouble(Freq);
			bp.PackDouble(TrackingValue);
			bp.PackDouble(FocusValue);
			bp.PackEnum((int)Compensation);
			bp.PackInt(Decimation);
			// Doppler uses the 4-byte BOOL rather than the 1-byte bool, so FilterType lands at
			// offset 92. True packs as 1, and on reading any non-zero value is true.
			bp.PackBOOL(Doppler);
			bp.PackEnum((int)FilterType);
			bp.PackInt(FilterValue);
			bp.PackInt(Stacking);
			bp.PackEnum((int)ScanType);
			bp.PackInt(Tracking);
			bp.PackEnum((int)TargetType);
			bp.PackInt(Focus);
		}

		public override void UnpackMainData(ByteUnpacker bu)
		{
			Range1 = bu.UnpackDouble();
			Az1 = bu.UnpackDouble();
			El1 = bu.UnpackDouble();
			Range2 = bu.UnpackDouble();
			Az2 = bu.UnpackDouble();
			El2 = bu.UnpackDouble();
			ScanRate = bu.UnpackDouble();
			Freq = bu.UnpackDouble();
			TrackingValue = bu.UnpackDouble();
			FocusValue = bu.UnpackDouble();
			// Enums are cast back without a range check, so an unknown number survives as an
			// unnamed enum value.
			Compensation = (Compensation)bu.UnpackEnum();
			Decimation = bu.UnpackInt();
			Doppler = bu.UnpackBOOL();
			FilterType = (FilterType)bu.UnpackEnum();
			FilterValue = bu.UnpackInt();
			Stacking = bu.UnpackInt();
			ScanType = (ScanDataModel)bu.UnpackEnum();
			Tracking = bu.UnpackInt();
			TargetType = (TargetType)bu.UnpackEnum();
			Focus = bu.UnpackInt();
		}

		/// <summary>
		/// Taken from the params object's own ByteSize, so the declared aux length matches what its
		/// Pack writes.
		/// </summary>
		public override int AuxDataSize
		{
			get { return _pviParams.ByteSize; }
		}

		public override void PackAuxData(BytePacker bp)
		{
			_pviParams.Pack(bp);
		}

		public override void UnpackAuxData(ByteUnpacker bu, int nAuxSize)
		{
			_pviParams.Unpack(bu);
		}
	}
}
