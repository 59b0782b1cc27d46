using System;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary> Used to inform TCC of an error </summary>
	public class TxnError : Txn
	{
		private const int MAX_STRING_LEN = 100;

		/// <summary>
		/// The error string goes into a fixed field of 100 bytes, so the message is 104 bytes long.
		/// </summary>
		private const int c_nBinarySize = sizeof(int) + MAX_STRING_LEN;

		public ClrError ErrorCode = ClrError.None;
		public string ErrorString = "";

		/// <summary> Default constructor </summary>
		public TxnError()
		{}

		/// <summary> Overload all paramters </summary>
        /// <param name="clrErrCode">Error code</param>
        /// <param name="p_StrError">String associated with the error (used mostly for logging purposes)</param>
		public TxnError(ClrError clrErrCode, string p_StrError)
		{
			ErrorCode = clrErrCode;
            ErrorString = p_StrError;
		}

		public override void PackMainData(BytePacker bp)
		{
			// The code travels negated and UnpackMainData negates it back, so a round trip keeps
			// the value.
			bp.PackEnum(-((int) ErrorCode));
            bp.PackString(ErrorString, MAX_STRING_LEN);
        }

		public override void UnpackMainData(ByteUnpacker bu)
		{
			ErrorCode  =  (ClrError) (-bu.UnpackInt());
            ErrorString = bu.UnpackString(MAX_STRING_LEN);
		}
	}
}
