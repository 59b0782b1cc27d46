using System;

using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// One frame on the wire, the same in both directions (little-endian):
	///   0   int  hr: the ClrCode in the low 16 bits, top bit set when the transaction failed
	///   4   int  TransID
	///   8   128  main block (Txn.PackMainData, zero padded)
	///   136 int  aux byte count N
	///   140 4    unused, zero
	///   144 N    aux block (Txn.PackAuxData)
	/// </summary>
	public abstract class ClrTransaction
	{
		public const int c_nOffsetTransID = 4;
		public const int c_nOffsetMain = 8;
		public const int c_nMainSize = 128;
		public const int c_nOffsetAuxSize = 136;
		public const int c_nHeaderSize = 144;

		private const int c_nFailureFlag = unchecked((int)0x80000000);

		private ClrCode _code;
		private int _nTransID = 0;
		private bool _bSuccess = true;

		protected ClrTransaction(ClrCode code)
		{
			_code = code;
		}

		/// <summary>
		/// Reads code, success and TransID from a frame; the payload is read by the subclass.
		/// </summary>
		protected ClrTransaction(byte[] frameBuffer)
		{
			BytePeeker peeker = new BytePeeker(frameBuffer);
			int hr = peeker.PeekInt(0);
			_code = ClrCodeFromHresult(hr);
			_bSuccess = SuccessFromHresult(hr);
			_nTransID = peeker.PeekInt(c_nOffsetTransID);
		}

		public ClrCode ClrCode
		{
			get { return _code; }
		}

		/// <summary>
		/// 0 until the session assigns one.
		/// </summary>
		public int TransID
		{
			get { return _nTransID; }
			set { _nTransID = value; }
		}

		public bool Success
		{
			get { return _bSuccess; }
			set { _bSuccess = value; }
		}

		/// <summary>
		/// The payload as its base type, for packing.
		/// </summary>
		protected abstract Txn Payload { get; }

		public byte[] ToBytes()
		{
			Txn txn = Payload;
			int nAuxSize = txn.AuxDataSize;
			BytePacker bp = new BytePacker(c_nHeaderSize + nAuxSize);
			bp.PackInt(_bSuccess ? (int)_code : ((int)_code | c_nFailureFlag));
			bp.PackInt(_nTransID);
			txn.PackMainData(bp);
			if (bp.Location > c_nOffsetAuxSize)
				throw new InvalidOperationException(string.Format("Main block of {0} is larger than {1} bytes.", txn.GetType().Name, c_nMainSize));
			bp.PackZeros(c_nOffsetAuxSize - bp.Location);
			bp.PackInt(nAuxSize);
			bp.PackZeros(c_nHeaderSize - bp.Location);
			txn.PackAuxData(bp);
			return bp.Bytes();
		}

		public static ClrCode ClrCodeFromHresult(int hr)
		{
			return (ClrCode)(hr & 0xFFFF);
		}

		public static bool SuccessFromHresult(int hr)
		{
			return hr >= 0;
		}
	}

	public class ClrTransaction<T> : ClrTransaction where T : Txn, new()
	{
		private T _txn;

		public ClrTransaction(ClrCode code)
			: base(code)
		{
			_txn = new T();
		}

		public ClrTransaction(ClrCode code, T txn)
			: base(code)
		{
			_txn = txn;
		}

		/// <summary>
		/// Builds the transaction from a received frame. The buffer may be longer than the frame,
		/// so the aux size is taken from the header.
		/// </summary>
		public ClrTransaction(byte[] frameBuffer)
			: base(frameBuffer)
		{
			_txn = new T();
			byte[] arrMain = new byte[c_nMainSize];
			Array.Copy(frameBuffer, c_nOffsetMain, arrMain, 0, c_nMainSize);
			_txn.UnpackMainData(new ByteUnpacker(arrMain));

			// A frame without aux leaves the payload's aux fields as constructed (a request of a
			// "get" carries none, while the reply type may always expect some).
			int nAuxSize = new BytePeeker(frameBuffer).PeekInt(c_nOffsetAuxSize);
			if (nAuxSize > 0)
			{
				byte[] arrAux = new byte[nAuxSize];
				Array.Copy(frameBuffer, c_nHeaderSize, arrAux, 0, nAuxSize);
				_txn.UnpackAuxData(new ByteUnpacker(arrAux), nAuxSize);
			}
		}

		public T Transaction
		{
			get { return _txn; }
		}

		protected override Txn Payload
		{
			get { return _txn; }
		}
	}
}
