using Ralronix.CLR.Core;

namespace Ralronix.CLR.Comm
{
	/// <summary>
	/// Aux block of a measure transaction; ByteSize is what Pack writes.
	/// </summary>
	public abstract class MeasureAuxData
	{
		public abstract void Init();
		public abstract int ByteSize { get; }
		public abstract void Pack(BytePacker bp);
		public abstract void Unpack(ByteUnpacker bu, int nSize);
	}
}
