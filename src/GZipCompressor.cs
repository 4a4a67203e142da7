/*
 * Compresses a byte array with GZip into a serializable packet that also carries the uncompressed
 * length, and expands such a packet back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;

namespace Solrovia.Utilities
{
    public static class GZipCompressor
    {
	    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static Packet Compress(byte[] inBytes)
        {            
            using (var inStream = new MemoryStream(inBytes))
            using (var outStream = new MemoryStream(inBytes.Length * 10))
            {
                // The GZip stream is disposed before outStream is read, since disposal writes the
                // final block and footer; ToArray still works on a closed MemoryStream.
                using (var gzip = new GZipStream(outStream, CompressionMode.Compress))
                {
                    inStream.CopyTo(gzip);
                }

                return new Packet() {
                    SizeUncompressed = inBytes.Length,
                    Data = outStream.ToArray() };
            }
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static byte[] Decompress(Packet packet)
        {
            // SizeUncompressed only sets the starting capacity; the output length comes from the
            // compressed data.
            using (var inStream = new MemoryStream(packet.Data))
            using (var outStream = new MemoryStream(packet.SizeUncompressed))
            {
                using (var gzip = new GZipStream(inStream, CompressionMode.Decompress))
                {
                    gzip.CopyTo(outStream);
                    return outStream.ToArray();
                }
            }
        }

        /// <summary>
        /// DataContract and DataMember mark both properties for data-contract serialization.
        /// </summary>
        [DataContract]
        public struct Packet
        {
            [DataMember]
            public int SizeUncompressed { get; set; }
            [DataMember]
            public byte[] Data { get; set; }
        }
    }
}
