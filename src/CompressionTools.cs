/*
 * Builds a zip archive from a list of files wholly in memory and writes it to disk only if the
 * optional progress object never reports cancellation. Each file becomes one entry named by its
 * file name alone and is copied in 16 KiB chunks, with a pulse after each file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.IO;

namespace Solrovia.Utilities
{
    public static class CompressionTools
    {
        private const int READ_CHUNK_LENGTH = 1024 * 16;


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public static void CreateZipArchive(string archivePath, string[] filesToCompress, IProgressMessage progressMessage = null)
        {
            using (MemoryStream outerStream = new MemoryStream())
            {
                bool canceled = false;
                // leaveOpen is true so outerStream stays usable after the archive is disposed;
                // disposing the archive writes the zip directory, so the copy to disk has to come
                // after this block.
                using (ZipArchive archive = new ZipArchive(outerStream, ZipArchiveMode.Create, true))
                {
                    int filesProcessed = 0;
                    foreach (string file in filesToCompress)
                    {
                        if (progressMessage?.Canceled == true)
                        {
                            canceled = true;
                            break;
                        }

                        // Only the file name is kept, so two inputs with the same name in
                        // different folders become two entries with the same name.
                        var entry = archive.CreateEntry(Path.GetFileName(file));

                        // The loop copies up to this length: a 40 KiB file goes in reads of 16,
                        // 16 and 8 KiB, an empty file writes nothing and leaves on the first pass,
                        // and a file that yields fewer bytes stops at its end.
                        long bytesLeftToCopy = new FileInfo(file).Length;

                        using (FileStream fileToBeZippedStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (Stream zipStream = entry.Open())
                        using (BinaryWriter writer = new BinaryWriter(zipStream))
                        {
                            byte[] buffer = new byte[READ_CHUNK_LENGTH];

                            while (true)
                            {
                                int readSize = (int)Math.Min(bytesLeftToCopy, READ_CHUNK_LENGTH);
                                readSize = fileToBeZippedStream.Read(buffer, 0, readSize);
                                bytesLeftToCopy -= readSize;
                                writer.Write(buffer, 0, readSize);

                                if (bytesLeftToCopy == 0 || readSize == 0)
                                    break;
                            }
                        }

                        // The counter advances only when Pulse invokes the delegate.
                        progressMessage?.Pulse(() => ++filesProcessed);
                    }
                }

                // On cancel nothing is written and an existing file at archivePath stays as it
                // was; otherwise FileMode.Create replaces it.
                if (!canceled)
                {
                    using (var fileStream = new FileStream(archivePath, FileMode.Create))
                    {
                        outerStream.Seek(0, SeekOrigin.Begin);
                        outerStream.CopyTo(fileStream);
                    }
                }
            }
        }
    }
}
