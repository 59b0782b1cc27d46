/*
 * Holds fifteen environment readings in a fixed array, reached by ClrEnvironment value through the
 * indexer, and packs or unpacks all of them as consecutive doubles in array order.
 */
using System;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// Environment readings: 15 doubles (120 bytes) in the order of ClrEnvironment, AirPressure
	/// first. Temperatures are in degrees Celsius.
	/// </summary>
	public class TxnClrEnvironment : Txn
	{
		private const int c_nNumValues = 15;

		private double[] _arrVals = new double[c_nNumValues];

		public TxnClrEnvironment()
		{
		}

		/// <summary>
		/// The enum value is used directly as the array index, so any value outside 0 to 14 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public double this[ClrEnvironment which]
		{
			get { return _arrVals[(int)which]; }
			set { _arrVals[(int)which] = value; }
		}

		public double TemperatureAir
		{
			get { return this[ClrEnvironment.TemperatureAir]; }
		}

		public double TemperatureHead
		{
			get { return this[ClrEnvironment.TemperatureHead]; }
		}

		public override void PackMainData(BytePacker bp)
		{
			for (int i = 0; i < c_nNumValues; i++)
				bp.PackDouble(_arrVals[i]);
		}

		public override void UnpackMainData(ByteUnpacker bu)
		{
			for (int i = 0; i < c_nNumValues; i++)
				_arrVals[i] = bu.UnpackDouble();
		}
	}
}
