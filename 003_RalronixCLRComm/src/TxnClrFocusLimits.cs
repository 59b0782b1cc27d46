/*
 * Carries a minimum and maximum focus limit as two doubles, 16 bytes in all; PackMainData and
 * UnpackMainData both put the minimum first, so changing either order would swap the limits on the
 * other side.
 */
using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary> Measurement </summary>
	public class TxnClrFocusLimits : Txn
	{
      private const int c_nBinarySize = sizeof(double) * 2;

      double _rMinLimit;
      double _rMaxLimit;

      public double MinLimit
      {
         get	{	return(_rMinLimit);	}
         set	{	_rMinLimit	=	value;	}
      }

      public double MaxLimit
      {
         get	{	return(_rMaxLimit);	}
         set	{	_rMaxLimit	=	value;	}
      }

      public override void PackMainData(BytePacker bp)
      {
         bp.PackDouble(MinLimit);
         bp.PackDouble(MaxLimit);
      }

      public override void UnpackMainData(ByteUnpacker bu)
      {
         MinLimit = bu.UnpackDouble();
         MaxLimit = bu.UnpackDouble();
      }
   }
}
