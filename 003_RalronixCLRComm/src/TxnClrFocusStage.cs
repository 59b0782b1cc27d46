using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// Focus stage of one laser: LaserType as a 4-byte enum.
	/// </summary>
	public class TxnClrFocusStage : Txn
	{
		private LaserType _laserType;

		public TxnClrFocusStage()
		{
		}

		public LaserType LaserType
		{
			get { return _laserType; }
			set { _laserType = value; }
		}

		public override void PackMainData(BytePacker bp)
		{
			bp.PackEnum((int)LaserType);
		}

		public override void UnpackMainData(ByteUnpacker bu)
		{
			LaserType = (LaserType)bu.UnpackEnum();
		}
	}
}
