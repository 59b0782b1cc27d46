using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// Payload of a transaction: a main block of at most 128 bytes and an optional aux block
	/// whose size travels in the frame header.
	/// </summary>
	public abstract class Txn
	{
		public abstract void PackMainData(BytePacker bp);

		public abstract void UnpackMainData(ByteUnpacker bu);

		/// <summary>
		/// Number of aux bytes PackAuxData writes; 0 when the payload has no aux block.
		/// </summary>
		public virtual int AuxDataSize
		{
			get { return 0; }
		}

		public virtual void PackAuxData(BytePacker bp)
		{
		}

		public virtual void UnpackAuxData(ByteUnpacker bu, int nAuxSize)
		{
		}
	}
}
