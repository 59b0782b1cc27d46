using Ralronix.CLR.Core;
using AzElRange = ArcSecond.Gemini.MathLibCS.AzElRange;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// Aux block of a tape track: start and end point, each range, az, el (48 bytes).
	/// </summary>
	public class MeasureAuxTapeData : MeasureAuxData
	{
		private AzElRange _aerStart;
		private AzElRange _aerEnd;

		public MeasureAuxTapeData()
		{
			Init();
		}

		public override void Init()
		{
			_aerStart = new AzElRange();
			_aerEnd = new AzElRange();
		}

		public AzElRange Start
		{
			get { return _aerStart; }
			set { _aerStart = value; }
		}

		public AzElRange End
		{
			get { return _aerEnd; }
			set { _aerEnd = value; }
		}

		public override int ByteSize
		{
			get { return 6 * sizeof(double); }
		}

		public override void Pack(BytePacker bp)
		{
			PackPoint(bp, _aerStart);
			PackPoint(bp, _aerEnd);
		}

		public override void Unpack(ByteUnpacker bu, int nSize)
		{
			_aerStart = UnpackPoint(bu);
			_aerEnd = UnpackPoint(bu);
		}

		private static void PackPoint(BytePacker bp, AzElRange aer)
		{
			// A null point goes as zeros so the block keeps its size.
			bp.PackDouble(aer != null ? aer.Range : 0);
			bp.PackDouble(aer != null ? aer.Az : 0);
			bp.PackDouble(aer != null ? aer.El : 0);
		}

		private static AzElRange UnpackPoint(ByteUnpacker bu)
		{
			AzElRange aer = new AzElRange();
			aer.Range = bu.UnpackDouble();
			aer.Az = bu.UnpackDouble();
			aer.El = bu.UnpackDouble();
			return aer;
		}
	}
}
