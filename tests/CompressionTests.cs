/*
 * Exercises the zip archiver and the GZip packet helpers on files in a temporary folder, which
 * each test instance creates and Dispose deletes. A Progress stub records the last count passed to
 * Pulse and reports cancellation once that count reaches CancelAfter, which lets one test stop the
 * archiver after the first file. The tests check entry names and contents, the final reported
 * count, and that a file shorter than its reported length is stored as read. They also check that
 * canceling leaves an existing zip file untouched and that a GZip packet round-trips with its
 * uncompressed size.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Solrovia.Utilities;
using Xunit;

namespace Solrovia.Utilities.Tests
{
    public class CompressionTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("solrovia-tests").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        private class Progress : IProgressMessage
        {
            public int LastCount;
            /// <summary>
            /// int.MaxValue means the stub never cancels unless a test lowers it.
            /// </summary>
            public int CancelAfter = int.MaxValue;
            /// <summary>
            /// Pulse receives a getter, so the count is read only when the stub calls it.
            /// </summary>
            public void Pulse(Func<int> valueGetter) => LastCount = valueGetter();
            public bool Canceled => LastCount >= CancelAfter;
            public void ShowProgress() { }
            public void CloseProgress() { }
        }

        private string[] writeFiles()
        {
            var big = Path.Combine(folder, "big.bin");
            // The file is 40 KiB plus 3 bytes, so it does not end on a kilobyte boundary. Each
            // byte is its index modulo 256.
            File.WriteAllBytes(big, Enumerable.Range(0, 40 * 1024 + 3).Select(i => (byte)i).ToArray());
            var empty = Path.Combine(folder, "empty.txt");
            // An empty file checks that a zero-length entry is still written.
            File.WriteAllText(empty, "");
            return new[] { big, empty };
        }

        [Fact]
        public void CreateZipArchiveWritesEachFileAndPulses()
        {
            var files = writeFiles();
            var zipPath = Path.Combine(folder, "out.zip");
            var progress = new Progress();

            CompressionTools.CreateZipArchive(zipPath, files, progress);

            // The last pulse reports 2 for the two files.
            Assert.Equal(2, progress.LastCount);
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                // Entries are named by file name alone and appear in input order.
                Assert.Equal(new[] { "big.bin", "empty.txt" }, zip.Entries.Select(e => e.FullName));
                using (var entry = zip.GetEntry("big.bin").Open())
                using (var copy = new MemoryStream())
                {
                    entry.CopyTo(copy);
                    Assert.Equal(File.ReadAllBytes(files[0]), copy.ToArray());
                }
                Assert.Equal(0, zip.GetEntry("empty.txt").Length);
            }
        }

        [Fact]
        public void ZipEntryHoldsOnlyTheBytesReadWhenTheFileIsShorterThanItsLength()
        {
            // A symbolic link reports its own length, here longer than the three bytes read through it.
            var target = Path.Combine(folder, "target-with-a-name-longer-than-its-content.txt");
            File.WriteAllText(target, "abc");
            var link = Path.Combine(folder, "link.txt");
            File.CreateSymbolicLink(link, target);
            var zipPath = Path.Combine(folder, "out.zip");

            CompressionTools.CreateZipArchive(zipPath, new[] { link });

            // The entry is named after the link, not its target.
            using (var zip = ZipFile.OpenRead(zipPath))
            using (var reader = new StreamReader(zip.GetEntry("link.txt").Open()))
                Assert.Equal("abc", reader.ReadToEnd());
        }

        [Fact]
        public void CanceledZipWritesNothingAndKeepsAnExistingFile()
        {
            var files = writeFiles();
            var zipPath = Path.Combine(folder, "out.zip");
            File.WriteAllText(zipPath, "old");

            // CancelAfter 1 makes Canceled true once a pulse has reported one file.
            CompressionTools.CreateZipArchive(zipPath, files, new Progress { CancelAfter = 1 });

            // The prior contents survive, so a canceled run does not replace the target file.
            Assert.Equal("old", File.ReadAllText(zipPath));
        }

        [Fact]
        public void GZipPacketRoundTrips()
        {
            // The values repeat with period 7, so the data compresses to well below its 1000
            // bytes.
            var data = Enumerable.Range(0, 1000).Select(i => (byte)(i % 7)).ToArray();
            var packet = GZipCompressor.Compress(data);
            // The packet carries the uncompressed length beside the compressed Data.
            Assert.Equal(1000, packet.SizeUncompressed);
            Assert.True(packet.Data.Length < data.Length);
            Assert.Equal(data, GZipCompressor.Decompress(packet));
        }
    }
}
