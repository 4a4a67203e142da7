/*
 * Converts between byte arrays and hex strings, compares two arrays byte by byte, and finds where
 * one byte sequence first occurs inside another. The members are static and keep no state, and
 * ToHexString and ToByteArray undo each other for hex input of even length.
 */
using System;

namespace Solrovia.Utilities
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// BitConverter.ToString yields pairs like "0A-1B"; removing the dashes leaves uppercase
        /// "0A1B", two characters per byte.
        /// </summary>
        public static string ToHexString(this byte[] value)
        {
            return BitConverter.ToString(value).Replace("-", "");
        }               
        
        /// <summary>
        /// Each pair of characters is parsed as base 16, so "0A1B" gives {0x0A, 0x1B}; for odd
        /// length such as "ABC" only "AB" is read and the last character is ignored.
        /// </summary>
        public static byte[] ToByteArray(string hexCharacters)
        {
			int hexLength = hexCharacters.Length;
            var byteArray = new byte[hexLength / 2];

            for (int i = 0; i < hexLength - 1; i += 2)
            {
                byteArray[i / 2] = Convert.ToByte(hexCharacters.Substring(i, 2), 16);
            }

            return byteArray;
        }
        
        /// <summary>
        /// Lengths are compared first, so arrays of different size are unequal without a scan.
        /// </summary>
        public static bool AreContentsEqual(this byte[] input1, byte[] input2)
		{
			if (input1.Length != input2.Length) return false;
			
			for (int i = 0; i < input1.Length; i++)
			{
				if (input1[i] != input2[i]) return false;
			}
			
			return true;
		}

        /// <summary>
        /// Generic method to find one byte array within another
        /// </summary>
        /// <param name="data">Array to search</param>
        /// <param name="findData">Array to find</param>
        /// <returns>Return the index of the data within the haystack, or -1 if it was not found</returns>
        public static int Find(this byte[] data, byte[] findData)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (findData == null)
                throw new ArgumentNullException("findData");
            if (findData.Length == 0)
                return -1;

            // Example: finding {1,2} in {1,1,2}: IndexOf hits 0, data[1] is 1 so the inner loop
            // breaks, the search resumes at 1 and returns 1. The lowest matching index wins, and
            // an empty findData gives -1 rather than 0.
            int currentIndex = 0;
            while (true)
            {
                // Find the first occurrence of the first byte
                currentIndex = Array.IndexOf(data, findData[0], currentIndex);

                // If we didnt find it OR the amount of bytes after that point is less than the size of the data we want to find then return -1, because we wont find it!
                if (currentIndex < 0 || currentIndex + findData.Length > data.Length)
                    return -1;

                // Check the following bytes
                for (int i = 0; i < findData.Length; i++)
                {
                    // If one of the bytes doesnt match then break out of this inner loop, and continue searching using the outer loop
                    if (data[currentIndex + i] != findData[i])
                        break;

                    // If we have reached the end of findData then we have found a match, so we can return the current index
                    if (i == findData.Length - 1)
                        return currentIndex;
                }

                // Move our current index along so we dont test data that has already been tested
                currentIndex++;
            }
        }
        

        
    }
}
