using System;
using System.Text;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Packs values one after another into a byte buffer in the instrument's wire layout:
    /// little-endian numbers, 4-byte BOOL and enums, 1-byte bool, fixed-length NUL-padded ASCII
    /// strings. The buffer grows when more is packed than the size given at construction.
    /// </summary>
    public class BytePacker
    {
        private byte[] _buffer;
        private int _nLocation = 0;

        public BytePacker(int nSize)
        {
            _buffer = new byte[Math.Max(nSize, 0)];
        }

        /// <summary>
        /// Offset of the next byte to be written, which is also the count of bytes packed so far.
        /// </summary>
        public int Location
        {
            get { return _nLocation; }
        }

        /// <summary>
        /// A copy of the bytes packed so far (Location bytes).
        /// </summary>
        public byte[] Bytes()
        {
            byte[] arr = new byte[_nLocation];
            Array.Copy(_buffer, arr, _nLocation);
            return arr;
        }

        public void PackDouble(double rVal)
        {
            PackLittleEndian(BitConverter.GetBytes(rVal));
        }
        public void PackFloat(float fVal)
        {
            PackLittleEndian(BitConverter.GetBytes(fVal));
        }
        public void PackInt(int nVal)
        {
            PackLittleEndian(BitConverter.GetBytes(nVal));
        }
        public void PackUInt(uint nVal)
        {
            PackLittleEndian(BitConverter.GetBytes(nVal));
        }
        /// <summary>
        /// Enums travel as 4-byte ints.
        /// </summary>
        public void PackEnum(int nVal)
        {
            PackInt(nVal);
        }
        /// <summary>
        /// A Win32 BOOL: 4 bytes, 1 for true and 0 for false.
        /// </summary>
        public void PackBOOL(bool bVal)
        {
            PackInt(bVal ? 1 : 0);
        }
        /// <summary>
        /// A C++ bool: 1 byte.
        /// </summary>
        public void PackBool(bool bVal)
        {
            EnsureRoom(1);
            _buffer[_nLocation++] = (byte)(bVal ? 1 : 0);
        }
        /// <summary>
        /// A fixed char[nLength] field: ASCII, cut to nLength characters, padded with NULs. A null
        /// string packs as an empty one.
        /// </summary>
        public void PackString(string str, int nLength)
        {
            byte[] arr = new byte[nLength];
            if (str != null)
            {
                Encoding.ASCII.GetBytes(str, 0, Math.Min(str.Length, nLength), arr, 0);
            }
            PackBytes(arr);
        }
        public void PackBytes(byte[] arr)
        {
            EnsureRoom(arr.Length);
            Array.Copy(arr, 0, _buffer, _nLocation, arr.Length);
            _nLocation += arr.Length;
        }
        /// <summary>
        /// Packs nCount zero bytes; a count of 0 or less packs nothing.
        /// </summary>
        public void PackZeros(int nCount)
        {
            if (nCount > 0)
            {
                PackBytes(new byte[nCount]);
            }
        }

        private void PackLittleEndian(byte[] arr)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(arr);
            }
            PackBytes(arr);
        }

        private void EnsureRoom(int nCount)
        {
            if (_nLocation + nCount > _buffer.Length)
            {
                byte[] arrNew = new byte[Math.Max(_buffer.Length * 2, _nLocation + nCount)];
                Array.Copy(_buffer, arrNew, _nLocation);
                _buffer = arrNew;
            }
        }
    }
}
