using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// The configurations the instrument holds: a count, then that many ConfigType values
	/// (4 bytes each, at most 31 so the block stays within 128 bytes).
	/// </summary>
	public class TxnConfigIds : Txn
	{
		private const int c_nMaxIds = 31;

		private ConfigType[] _arrIds = new ConfigType[0];

		public TxnConfigIds()
		{
		}

		public ConfigType[] Ids
		{
			get { return _arrIds; }
			set { _arrIds = value; }
		}

		public override void PackMainData(BytePacker bp)
		{
			int nCount = System.Math.Min(_arrIds.Length, c_nMaxIds);
			bp.PackInt(nCount);
			for (int i = 0; i < nCount; i++)
				bp.PackEnum((int)_arrIds[i]);
		}

		public override void UnpackMainData(ByteUnpacker bu)
		{
			int nCount = bu.UnpackInt();
			if (nCount < 0 || nCount > c_nMaxIds)
				nCount = 0;
			_arrIds = new ConfigType[nCount];
			for (int i = 0; i < nCount; i++)
				_arrIds[i] = (ConfigType)bu.UnpackEnum();
		}
	}
}
