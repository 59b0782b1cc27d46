using System.Text;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// A configuration group, requested (get) or sent (set).
	/// Main block, 8 bytes: Type i (ConfigType), File B (true = read from the instrument's file,
	/// false = its cache).
	/// Aux block: the configuration text of ConfigData (CfgObj.ToString form), ASCII; none when
	/// ConfigData is null.
	/// </summary>
	public class TxnClrConfiguration : Txn
	{
		private ConfigType _type = ConfigType.CFG_UNKNOWN;
		private bool _bFile = false;
		private CfgObj _cfgData = null;

		public TxnClrConfiguration()
		{
		}

		public ConfigType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public bool File
		{
			get { return _bFile; }
			set { _bFile = value; }
		}

		public CfgObj ConfigData
		{
			get { return _cfgData; }
			set { _cfgData = value; }
		}

		/// <summary>
		/// Builds a configuration transaction from a received frame.
		/// </summary>
		public static ClrTransaction CreateTxn(byte[] frameBuffer)
		{
			return new ClrTransaction<TxnClrConfiguration>(frameBuffer);
		}

		/// <summary>
		/// An empty configuration object of the class that holds the given type.
		/// </summary>
		public static CfgObj CreateCfgObj(ConfigType type)
		{
			switch (type)
			{
				case ConfigType.CFG_COMPENSATION:
					return new CfgCompensation();
				case ConfigType.Linearization:
					return new CfgLinearization();
				default:
					return new CfgGeneric(type);
			}
		}

		public override void PackMainData(BytePacker bp)
		{
			bp.PackEnum((int)Type);
			bp.PackBOOL(File);
		}

		public override void UnpackMainData(ByteUnpacker bu)
		{
			Type = (ConfigType)bu.UnpackEnum();
			File = bu.UnpackBOOL();
		}

		public override int AuxDataSize
		{
			get { return ConfigText().Length; }
		}

		public override void PackAuxData(BytePacker bp)
		{
			bp.PackBytes(ConfigText());
		}

		public override void UnpackAuxData(ByteUnpacker bu, int nAuxSize)
		{
			CfgObj cfg = CreateCfgObj(Type);
			cfg.FromString(Encoding.ASCII.GetString(bu.UnpackBytes(nAuxSize)));
			ConfigData = cfg;
		}

		private byte[] ConfigText()
		{
			if (_cfgData == null)
				return new byte[0];
			return Encoding.ASCII.GetBytes(_cfgData.ToString());
		}
	}
}
