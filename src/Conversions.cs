/*
 * Reads and writes bit fields of up to 32 bits that may cross byte boundaries, and formats bytes
 * as hex or binary text. Bits are counted from the most significant bit of each byte and fields
 * run big-endian across bytes, so BitsToUint and UintToBits undo each other at the same position.
 * HexBinFormatter uses BinConverter for exact-width binary output.
 */
using System;
using System.Linq;
using System.Text;

namespace Solrovia.Utilities
{
    public static class BinConverter
    {
        /// <summary>
        /// Each pass takes the bits left in the current byte, moves them to the bottom and shifts
        /// them above the bits still to come. Example: bytes {0xB3, 0x40}, index 0, offset 4, 6
        /// bits: the first pass gives 0011 shifted left 2 = 12, the second takes the top two bits
        /// 01 of 0x40, result 13.
        /// </summary>
        public static uint BitsToUint(byte[] bytes, int byteIndex, int offsetInByte, int numBits)
        {
            validateParameters(bytes, byteIndex, offsetInByte, numBits);

            uint result = 0;
            while (numBits != 0)
            {
                int moveBits = Math.Min(8 - offsetInByte, numBits);
                byte tempByte = bytes[byteIndex];
                // Compound shifts on a byte truncate back to 8 bits, which is what drops the bits
                // before the offset.
                tempByte <<= offsetInByte;
                tempByte >>= 8 - moveBits;
                uint tempResult = tempByte;
                tempResult <<= numBits - moveBits;
                result += tempResult;
                numBits -= moveBits;
                byteIndex++;
                offsetInByte = 0;
            }
            return result;
        }
        /// <summary>
        /// Writes the low numBits bits of uintValue and keeps the other bits of each touched byte
        /// with a mask. Shifting left by numBitsOffset drops the unused high bits, then shifting
        /// right by 32 - moveBits takes the next moveBits bits of the field. Example: 13 as 6 bits
        /// at byte 0, offset 4 sets byte 0's low nibble to 0011 (mask 0xF0) and byte 1's top two
        /// bits to 01 (mask 0x3F).
        /// </summary>
        public static void UintToBits(uint uintValue, byte[] bytes, int byteIndex, int offsetInByte, int numBits)
        {
            validateParameters(bytes, byteIndex, offsetInByte, numBits);

            int numBitsOffset = 32 - numBits;
            while (numBits != 0)
            {
                int moveBits;
                uint tempValue = uintValue;
                byte mask = 255;
                if (offsetInByte == 0)
                {
                    moveBits = Math.Min(numBits, 8);
                    mask <<= offsetInByte;
                    mask >>= (8 - moveBits);
                    mask <<= (8 - offsetInByte - moveBits);
                    mask = (byte)(255 - mask);
                    tempValue <<= numBitsOffset;
                    tempValue >>= (32 - moveBits);
                    tempValue <<= (8 - moveBits);
                    bytes[byteIndex] &= mask;
                    bytes[byteIndex] |= (byte)tempValue;
                    if (moveBits == 8)
                        byteIndex++;
                    else
                        offsetInByte += moveBits;
                }
                else
                {
                    moveBits = Math.Min(numBits, 8 - offsetInByte);
                    mask <<= offsetInByte;
                    mask >>= (8 - moveBits);
                    mask <<= (8 - offsetInByte - moveBits);
                    mask = (byte)(255 - mask);
                    tempValue <<= numBitsOffset;
                    tempValue >>= (32 - moveBits);
                    tempValue <<= (8 - offsetInByte - moveBits);
                    bytes[byteIndex] &= mask;
                    bytes[byteIndex] |= (byte)tempValue;

                    if (offsetInByte + moveBits == 8)
                    {
                        byteIndex++;
                        offsetInByte = 0;
                    }
                }

                numBits -= moveBits;
                numBitsOffset += moveBits;
            }

        }

        /// <summary>
        /// Throws for an index past the array, an offset outside 0..7, a width outside 1..32 or a
        /// field running past the end; 2 bytes, index 1, offset 4, 5 bits would need 17 bits of 16.
        /// </summary>
        private static void validateParameters(byte[] bytes, int byteIndex, int offsetInByte, int numBits)
        {
            if (byteIndex >= bytes.Length || offsetInByte < 0 || offsetInByte >= 8 || ((byteIndex * 8 + offsetInByte + numBits) > bytes.Length * 8) || numBits <= 0 || numBits > 32)
                throw new ArgumentException();
        }
    }

    public static class HexBinFormatter
    {
        public class HexBinFormatterException : Exception
        {
            public HexBinFormatterException(string message)
                : base(message)
            { }
        }


        private delegate string ByteConverter(byte b);


        public static string ToHex(byte b)
        {
            // Two uppercase digits, e.g. 10 gives "0A".
            return string.Format("{0:X2}", b) ;
        }

        /// <summary>
        /// Padded with zeros to eight digits, e.g. 5 gives "00000101".
        /// </summary>
        public static string ToBin(byte b)
        {
            return Convert.ToString(b, 2).PadLeft(8, '0');
        }

        public static string ToHex(byte[] bytes, int offset = 0, int len = -1)
        {
            return convert(ToHex, bytes, offset, len);
        }

        public static string ToBin(byte[] bytes, int offset = 0, int len = -1)
        {
            return convert(ToBin, bytes, offset, len);
        }

        public static string ToBinExact(byte[] bytes, int elementIndex, int offsetInElement, int numBits)
        {
            uint valueExact = BinConverter.BitsToUint(bytes, elementIndex, offsetInElement, numBits);
            // Padding to numBits keeps leading zeros, so a 6-bit field holding 13 prints as
            // "001101".
            return Convert.ToString(valueExact, 2).PadLeft(numBits, '0');
        }

        /// <summary>
        /// A len of -1 means up to the end; otherwise offset through offset + len - 1 are
        /// converted, e.g. offset 1, len 2 on four bytes converts bytes 1 and 2.
        /// </summary>
        private static string convert(ByteConverter converter, byte[] bytes, int offset = 0, int len = -1)
        {
            if ((offset < 0) || (len != -1 && offset + len > bytes.Length))
                throw new HexBinFormatterException("offset and len must lie within the array");
            if ((len == 0) || (bytes == null))
                return String.Empty;

            int end = (len == -1) ? bytes.Length : (offset + len);

            var sb = new StringBuilder();
            for (int i = offset; i < end; i++)
            {
                sb.Append(converter(bytes[i]));
            }
            return sb.ToString();
        }

    }
}
