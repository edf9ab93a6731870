/*
 * Pins ByteArrayUtil's bit, integer and hex helpers with small hand-traced arrays. In its range
 * calls the two numbers are the first and last byte index, both inclusive. For example, (1, 2)
 * covers indexes 1 and 2. Out-of-range indexes raise OverflowException.
 */
using System;
using Xunit;

namespace TcpClientTester.Tests
{
    public class ByteArrayUtilTests
    {
        [Fact]
        public void BitsCountFromTheLeastSignificant()
        {
            // 0x05 is 00000101, so in byte 1 bits 0 and 2 are set and bit 1 is clear, which puts
            // bit 0 at the least significant end.
            byte[] bytes = { 0xff, 0x05 };
            Assert.True(ByteArrayUtil.GetBitByByteArray(bytes, 1, 0));
            Assert.False(ByteArrayUtil.GetBitByByteArray(bytes, 1, 1));
            Assert.True(ByteArrayUtil.GetBitByByteArray(bytes, 1, 2));

            // Setting bit 7 turns 0x05 into 0x85, and clearing bit 0 then gives 0x84.
            ByteArrayUtil.SetBitToByteArray(bytes, 1, 7, true);
            ByteArrayUtil.SetBitToByteArray(bytes, 1, 0, false);
            Assert.Equal(new byte[] { 0xff, 0x84 }, bytes);
        }

        [Fact]
        public void IntsAreStoredHighByteFirst()
        {
            // Indexes 1 to 2 hold 0x01 0x02, read as 0x0102 = 258; the leading 0x09 lies outside
            // the range.
            Assert.Equal(258, ByteArrayUtil.GetIntByByteArray(new byte[] { 0x09, 0x01, 0x02 }, 1, 2));

            byte[] bytes = { 0x09, 0x09, 0x09, 0x09 };
            ByteArrayUtil.SetIntToByteArray(bytes, 1, 2, 258);
            Assert.Equal(new byte[] { 0x09, 0x01, 0x02, 0x09 }, bytes);
            // Higher bytes that do not fit the range are dropped.
            ByteArrayUtil.SetIntToByteArray(bytes, 0, 1, 0x010203);
            // Indexes 0 to 1 are two bytes, so 0x010203 keeps only 0x0203 there.
            Assert.Equal(new byte[] { 0x02, 0x03, 0x02, 0x09 }, bytes);
        }

        [Fact]
        public void HexText()
        {
            Assert.Equal("0a-ff", ByteArrayUtil.GetHexStrByByteArray(new byte[] { 0x01, 0x0a, 0xff }, 1, 2));
            Assert.Equal(0xab, ByteArrayUtil.GetByteByHexStr("AB"));
            // "1FF" keeps only the low byte of 0x1ff, and unparsable text yields 0 rather than an
            // exception.
            Assert.Equal(0xff, ByteArrayUtil.GetByteByHexStr("1FF"));
            Assert.Equal(0, ByteArrayUtil.GetByteByHexStr("zz"));
        }

        [Fact]
        public void OutOfRangeBitsAndRangesThrowOverflow()
        {
            byte[] bytes = new byte[4];
            // Bit 8 is past a byte's 0 to 7, index -1 is before the array, and an end index below
            // its start, as in (2, 1) or (3, 2), is rejected the same way.
            Assert.Throws<OverflowException>(() => ByteArrayUtil.GetBitByByteArray(bytes, 0, 8));
            Assert.Throws<OverflowException>(() => ByteArrayUtil.SetBitToByteArray(bytes, -1, 0, true));
            Assert.Throws<OverflowException>(() => ByteArrayUtil.GetIntByByteArray(bytes, 2, 1));
            Assert.Throws<OverflowException>(() => ByteArrayUtil.SetIntToByteArray(bytes, -1, 0, 1));
            Assert.Throws<OverflowException>(() => ByteArrayUtil.GetHexStrByByteArray(bytes, 3, 2));
        }
    }
}
