using System;
using System.Text;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Reads values one after another from a byte buffer in the layout BytePacker writes. Reading
    /// past the end of the buffer throws.
    /// </summary>
    public class ByteUnpacker
    {
        private byte[] _buffer;
        private int _nLocation = 0;

        public ByteUnpacker(byte[] arr)
        {
            _buffer = arr;
        }

        /// <summary>
        /// Offset of the next byte to be read.
        /// </summary>
        public int Location
        {
            get { return _nLocation; }
        }

        public double UnpackDouble()
        {
            return BitConverter.ToDouble(NextLittleEndian(8), 0);
        }
        public float UnpackFloat()
        {
            return BitConverter.ToSingle(NextLittleEndian(4), 0);
        }
        public int UnpackInt()
        {
            return BitConverter.ToInt32(NextLittleEndian(4), 0);
        }
        public uint UnpackUInt()
        {
            return BitConverter.ToUInt32(NextLittleEndian(4), 0);
        }
        public int UnpackEnum()
        {
            return UnpackInt();
        }
        /// <summary>
        /// A 4-byte Win32 BOOL; any non-zero value is true.
        /// </summary>
        public bool UnpackBOOL()
        {
            return UnpackInt() != 0;
        }
        /// <summary>
        /// A 1-byte bool; any non-zero value is true.
        /// </summary>
        public bool UnpackBool()
        {
            return UnpackBytes(1)[0] != 0;
        }
        /// <summary>
        /// A fixed char[nLength] field: the text ends at the first NUL, and the whole field is
        /// consumed either way.
        /// </summary>
        public string UnpackString(int nLength)
        {
            byte[] arr = UnpackBytes(nLength);
            int nEnd = Array.IndexOf(arr, (byte)0);
            if (nEnd < 0)
            {
                nEnd = nLength;
            }
            return Encoding.ASCII.GetString(arr, 0, nEnd);
        }
        public byte[] UnpackBytes(int nCount)
        {
            byte[] arr = new byte[nCount];
            Array.Copy(_buffer, _nLocation, arr, 0, nCount);
            _nLocation += nCount;
            return arr;
        }
        /// <summary>
        /// Skips nCount bytes of padding; a count of 0 or less skips nothing.
        /// </summary>
        public void UnpackZeros(int nCount)
        {
            if (nCount > 0)
            {
                UnpackBytes(nCount);
            }
        }

        private byte[] NextLittleEndian(int nCount)
        {
            byte[] arr = UnpackBytes(nCount);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(arr);
            }
            return arr;
        }
    }
}
