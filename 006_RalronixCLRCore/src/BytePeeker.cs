using System;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Reads little-endian values at given offsets of a byte buffer without keeping a position,
    /// so a frame header can be inspected before the frame is unpacked.
    /// </summary>
    public class BytePeeker
    {
        private byte[] _buffer;

        public BytePeeker(byte[] arr)
        {
            _buffer = arr;
        }

        public int PeekInt(int nOffset)
        {
            byte[] arr = new byte[4];
            Array.Copy(_buffer, nOffset, arr, 0, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(arr);
            }
            return BitConverter.ToInt32(arr, 0);
        }

        /// <summary>
        /// Enums travel as 4-byte ints.
        /// </summary>
        public int PeekEnum(int nOffset)
        {
            return PeekInt(nOffset);
        }
    }
}
