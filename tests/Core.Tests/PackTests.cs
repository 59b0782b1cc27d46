/*
 * Checks the byte layout of BytePacker and ByteUnpacker. AzElRangeQuality writes a fixed-size
 * little-endian record, and each kind of field takes a fixed width whatever its content. Values go
 * in through the packer and come back out, in the same order, through an unpacker or a peeker. The
 * last test checks the order and arguments of MList's add, remove and clear events.
 */
using System;
using Ralronix.CLR.Core;
using Xunit;

namespace Core.Tests
{
    public class PackTests
    {
        [Fact]
        public void AzElRangeQualityPacksLittleEndianAndUnpacksTheSameValues()
        {
            AzElRangeQuality aerq = new AzElRangeQuality(12.5, -0.75, 0.125, 93.0);
            BytePacker bp = new BytePacker(AzElRangeQuality.c_nBinarySize);
            aerq.Pack(bp);
            byte[] arr = bp.Bytes();

            Assert.Equal(AzElRangeQuality.c_nBinarySize, arr.Length);
            // Range first, least significant byte first
            long bits = BitConverter.DoubleToInt64Bits(12.5);
            for (int i = 0; i < 8; i++)
            {
                // Byte i is the IEEE bit pattern of 12.5 shifted right by 8i, so arr[0] holds the
                // lowest byte.
                Assert.Equal((byte)(bits >> (8 * i)), arr[i]);
            }

            AzElRangeQuality back = new AzElRangeQuality();
            back.Unpack(new ByteUnpacker(arr));
            Assert.Equal(aerq.ToString(), back.ToString());
        }

        [Fact]
        public void FieldsKeepTheirWireWidths()
        {
            BytePacker bp = new BytePacker(4);
            bp.PackBOOL(true);
            bp.PackBool(true);
            bp.PackString("ABCDEFGHIJ", 8);
            bp.PackString(null, 4);
            bp.PackZeros(3);
            bp.PackZeros(-2);
            bp.PackEnum(-7);
            // BOOL takes 4 bytes and Bool 1; each string is cut or padded to its width;
            // PackZeros(-2) adds nothing; an enum takes 4. In total 4 + 1 + 8 + 4 + 3 + 4 = 24.
            Assert.Equal(4 + 1 + 8 + 4 + 3 + 4, bp.Location);

            byte[] arr = bp.Bytes();
            // The enum starts at 4 + 1 + 8 + 4 + 3 = 20, and peeking reads it without moving any
            // position.
            Assert.Equal(-7, new BytePeeker(arr).PeekEnum(20));

            ByteUnpacker bu = new ByteUnpacker(arr);
            Assert.True(bu.UnpackBOOL());
            Assert.True(bu.UnpackBool());
            // Only the first 8 characters were packed, and the null string's 4 bytes read back as
            // an empty string.
            Assert.Equal("ABCDEFGH", bu.UnpackString(8));
            Assert.Equal("", bu.UnpackString(4));
            bu.UnpackZeros(3);
            Assert.Equal(-7, bu.UnpackEnum());
            Assert.Equal(arr.Length, bu.Location);
        }

        [Fact]
        public void MListRaisesItsEvents()
        {
            MList<string> list = new MList<string>();
            string strLog = "";
            list.OnItemAdded += delegate(string item, int nIndex) { strLog += "+" + item + nIndex; };
            list.OnItemRemoved += delegate(string item) { strLog += "-" + item; };
            list.OnListCleared += delegate() { strLog += "!"; };

            list.Add("a");
            list.Add("b");
            list.Insert(0, "c");
            list.RemoveAt(1);
            list.Remove("x");
            list.Remove("b");
            list.Clear();

            // Insert(0, "c") pushed "a" to index 1, so RemoveAt(1) removes "a". Remove("x") raises
            // nothing because "x" is not in the list.
            Assert.Equal("+a0+b1+c0-a-b!", strLog);
            Assert.Empty(list);
        }
    }
}
