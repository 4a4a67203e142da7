/*
 * Checks the byte and bit helpers against fixed bytes: hex text to bytes and back, byte-wise
 * comparison and subsequence search, reading and writing bit fields that straddle byte boundaries,
 * and hex and binary formatting of whole arrays, ranges and exact bit spans. A bit field is given
 * as a byte index, a bit offset inside that byte counted from the most significant bit, and a bit
 * count. The rejection theory feeds the same bad triples to both BitsToUint and UintToBits.
 */
using System;
using Solrovia.Utilities;
using Xunit;

namespace Solrovia.Utilities.Tests
{
    public class BytesAndBitsTests
    {
        [Fact]
        public void HexTextAndBytesConvertAndCompare()
        {
            // Hex input ignores case: lower-case 1b reads as 0x1B, while ToHexString writes upper
            // case.
            byte[] bytes = ByteArrayExtensions.ToByteArray("0A1bFF");
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF }, bytes);
            Assert.Equal("0A1BFF", bytes.ToHexString());
            // An odd digit count drops the trailing nibble, so ABC gives the single byte 0xAB.
            Assert.Equal(new byte[] { 0xAB }, ByteArrayExtensions.ToByteArray("ABC"));
            Assert.True(bytes.AreContentsEqual(new byte[] { 0x0A, 0x1B, 0xFF }));
            Assert.False(bytes.AreContentsEqual(new byte[] { 0x0A, 0x1B, 0xFE }));
            // Arrays of different length are unequal, even when one is a prefix of the other.
            Assert.False(bytes.AreContentsEqual(new byte[] { 0x0A, 0x1B }));
        }

        [Fact]
        public void FindReturnsLowestMatchOrMinusOne()
        {
            // In 1 1 2 the pattern 1 2 first fits at index 1, after a false start at index 0.
            Assert.Equal(1, new byte[] { 1, 1, 2 }.Find(new byte[] { 1, 2 }));
            Assert.Equal(-1, new byte[] { 1, 2, 1 }.Find(new byte[] { 2, 1, 1 }));
            // An empty pattern is reported as not found, -1.
            Assert.Equal(-1, new byte[] { 1 }.Find(new byte[0]));
            Assert.Throws<ArgumentNullException>(() => ((byte[])null).Find(new byte[] { 1 }));
        }

        [Fact]
        public void BitFieldsRoundTripAcrossBytesAndKeepOtherBits()
        {
            var bytes = new byte[] { 0xB3, 0x40 };
            // 0xB3 0x40 is 1011 0011 0100 0000, and bits 4 to 9 are 001101, which is 13.
            Assert.Equal(13u, BinConverter.BitsToUint(bytes, 0, 4, 6));

            var written = new byte[] { 0xFF, 0xFF };
            // Writing 13 into all-ones bytes changes only bits 4 to 9, giving 1111 0011 and 0111
            // 1111. So 0xF3 0x7F shows that the other bits stay set.
            BinConverter.UintToBits(13, written, 0, 4, 6);
            Assert.Equal(new byte[] { 0xF3, 0x7F }, written);

            var whole = new byte[5];
            // A 32-bit field at offset 0 fills bytes 0 to 3 exactly and comes back unchanged.
            BinConverter.UintToBits(0xDEADBEEF, whole, 0, 0, 32);
            Assert.Equal(0xDEADBEEF, BinConverter.BitsToUint(whole, 0, 0, 32));
            // Offset 5 with 3 bits covers the low three bits of byte 4, so 101 makes that byte
            // 0x05.
            BinConverter.UintToBits(0x5, whole, 4, 5, 3);
            Assert.Equal(0x05, whole[4]);
        }

        /// <summary>
        /// The cases are a byte index past the end, offsets -1 and 8 outside a byte, bit counts 0
        /// and 33 outside 1 to 32, and bits 12 to 16, which run one bit past a two-byte array.
        /// </summary>
        [Theory]
        [InlineData(2, 0, 1)]
        [InlineData(0, -1, 1)]
        [InlineData(0, 8, 1)]
        [InlineData(0, 0, 0)]
        [InlineData(0, 0, 33)]
        [InlineData(1, 4, 5)]
        public void BitFieldOutsideTheArrayOrRangeIsRejected(int byteIndex, int offsetInByte, int numBits)
        {
            var bytes = new byte[2];
            Assert.Throws<ArgumentException>(() => BinConverter.BitsToUint(bytes, byteIndex, offsetInByte, numBits));
            Assert.Throws<ArgumentException>(() => BinConverter.UintToBits(1, bytes, byteIndex, offsetInByte, numBits));
        }

        [Fact]
        public void FormatterWritesHexAndBinary()
        {
            var bytes = new byte[] { 0x0A, 0x05, 0xB3, 0x40 };
            Assert.Equal("0A", HexBinFormatter.ToHex(10));
            Assert.Equal("00000101", HexBinFormatter.ToBin(5));
            Assert.Equal("0A05B340", HexBinFormatter.ToHex(bytes));
            Assert.Equal("05B3", HexBinFormatter.ToHex(bytes, 1, 2));
            // With a single index argument the range runs from that index to the end, here 0xB3
            // 0x40.
            Assert.Equal("1011001101000000", HexBinFormatter.ToBin(bytes, 2));
            // A zero count gives an empty string rather than an error.
            Assert.Equal(string.Empty, HexBinFormatter.ToBin(bytes, 1, 0));
            Assert.Equal("001101", HexBinFormatter.ToBinExact(bytes, 2, 4, 6));
        }

        [Fact]
        public void FormatterRejectsRangesOutsideTheArray()
        {
            var bytes = new byte[4];
            // Ranges are checked against the array. A start of -1, or two bytes from index 3 of
            // four, raise the formatter's own exception type, while ToBinExact raises
            // ArgumentException.
            Assert.Throws<HexBinFormatter.HexBinFormatterException>(() => HexBinFormatter.ToHex(bytes, -1));
            Assert.Throws<HexBinFormatter.HexBinFormatterException>(() => HexBinFormatter.ToBin(bytes, 3, 2));
            Assert.Throws<ArgumentException>(() => HexBinFormatter.ToBinExact(bytes, 3, 4, 5));
        }
    }
}
