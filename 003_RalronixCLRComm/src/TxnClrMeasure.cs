/*
 * Holds one measurement result: two azimuth, elevation and range triples plus radius, quality,
 * frequency, target type and compensation details, serialized in a fixed order into the
 * transaction's main data. Subclasses reuse that layout and only rename or hide the virtual point
 * properties.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary> Measurement </summary>
	public class TxnClrMeasure : Txn
	{
		/// <summary>
		/// In packed order, 9 doubles (72) + LO (4) + target type (4) + mix frequency (8) +
		/// compensation (4) + time stamp (4) = 96 bytes.
		/// </summary>
		internal const int c_nBinarySize = 96;
		/// <summary>
		/// Nine doubles take 72 bytes and LO another 4, so the target type begins at byte 76;
		/// moving any field ahead of it changes this offset.
		/// </summary>
		public const int c_nOffsetTargetType = 76;				// offset for target type
        public const int c_nMaxBinarySize = 128;

		double _rRange1, _rAz1, _rEl1;
		double _rRange2, _rAz2, _rEl2;
		double _rRadius = 0.0;
		double _rQuality = 0.0;
		double _rFrequency = 0.0;
		int _nLO = -1;
		/// <summary>
		/// Starts at -1, the same starting value LO uses, and Init sets both back to it.
		/// </summary>
		TargetType _tgtType = (TargetType) (-1);
		double _rRefArmMixFreq = 0;
		Compensation _compensation = Compensation.Ambient;
		float _fTimeStamp = 0;


		public TxnClrMeasure()
		{Init();}

		/// <summary>
		/// Resets every field except the time stamp, which keeps its value across calls.
		/// </summary>
		public virtual void Init(){
			
			_rRange1 = _rAz1 = _rEl1 = 0.0;
			_rRange2 = _rAz2 = _rEl2 = 0.0;
			_rRadius = 0.0;
			_rQuality = 0.0;
			_rFrequency = 0.0;
			_nLO = -1;
			_tgtType = (TargetType) (-1);
			_rRefArmMixFreq = 0;
			_compensation = Compensation.Ambient;
		}

		public virtual double Range1 { get { return(_rRange1); } set { _rRange1 = value;} }
		public virtual double Az1 { get { return(_rAz1); } set { _rAz1 = value;} }
		public virtual double El1 { get { return(_rEl1); } set { _rEl1 = value;} }
		public virtual double Range2 { get { return(_rRange2); } set { _rRange2 = value;} }
		public virtual double Az2 { get { return(_rAz2); } set { _rAz2 = value;} }
		public virtual double El2 { get { return(_rEl2); } set { _rEl2 = value;} }
		public double Radius { get { return(_rRadius); } set { _rRadius = value;} }
		public double Quality { get { return(_rQuality); } set { _rQuality = value;} }
		public double Frequency { get { return(_rFrequency); } set { _rFrequency = value;} }
		public Compensation Compensation { get { return(_compensation); } set { _compensation = value;} }
		public int LO { get { return(_nLO); } set { _nLO = value;} }
		public TargetType TargetType { get { return(_tgtType); } set { _tgtType = value;} }
		public double RefArmMixFreq { get { return(_rRefArmMixFreq); } set { _rRefArmMixFreq = value;} }
		public float TimeStamp { get { return (_fTimeStamp); } set { _fTimeStamp = value;} }

		public override void PackMainData(BytePacker bp)
		{
			bp.PackDouble(Range1);
			bp.PackDouble(Az1);
			bp.PackDouble(El1);
			bp.PackDouble(Range2);
			bp.PackDouble(Az2);
			bp.PackDouble(El2);
			bp.PackDouble(Radius);
			bp.PackDouble(Quality);
			bp.PackDouble(Frequency);
			bp.PackInt(LO);
			bp.PackEnum((int) TargetType);
			bp.PackDouble(RefArmMixFreq);
			bp.PackEnum((int) Compensation);
			bp.PackFloat(TimeStamp);
		}

		/// <summary>
		/// Reads fields in exactly the order PackMainData writes them; each read goes through the
		/// virtual property setters, so subclass overrides apply.
		/// </summary>
		public override void UnpackMainData(ByteUnpacker bu)
		{
			Range1 = bu.UnpackDouble();
			Az1 = bu.UnpackDouble();
			El1 = bu.UnpackDouble();
			Range2 = bu.UnpackDouble();
			Az2 = bu.UnpackDouble();
			El2 = bu.UnpackDouble();
			Radius = bu.UnpackDouble();
			Quality = bu.UnpackDouble();
			Frequency = bu.UnpackDouble();
			LO = bu.UnpackInt();
			TargetType = (TargetType) bu.UnpackEnum();
			RefArmMixFreq = bu.UnpackDouble();
			Compensation = (Compensation) bu.UnpackEnum();
			TimeStamp = bu.UnpackFloat();

		}
	}

}
