/*
 * Decompresses GZip data from a file or stream into one output file, with optional percentage
 * progress callbacks. Every overload ends in the four-argument UnZipStream, which reads the
 * decompressor in fixed-size chunks and writes each chunk straight to the target file.
 */
using System.IO;
using System.IO.Compression;
using System.ComponentModel;

namespace GALTENEX.Optimization.IOS
{
    public static class GZipHelper
    {
        /// <summary>
        /// Chunk size of 64 KiB, used by every overload that takes no bufferSize.
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 65536;

        public static bool UnZipFile(string sourceZipFile, string unZipFile, ProgressChangedEventHandler progressEvent)
        {
            // The file stream opened here is disposed when the call returns.
            using (Stream sourceStream = File.OpenRead(sourceZipFile))
                return GZipHelper.UnZipStream(sourceStream, unZipFile, progressEvent);
        }

        public static bool UnZipFile(Stream sourceStream, string unZipFile, ProgressChangedEventHandler progressEvent)
        {
            return GZipHelper.UnZipStream(sourceStream, unZipFile, GZipHelper.DEFAULT_BUFFER_SIZE, progressEvent);
        }

        public static bool UnZipFile(Stream sourceStream, string unZipFile, int bufferSize, ProgressChangedEventHandler progressEvent)
        {
            return GZipHelper.UnZipStream(sourceStream, unZipFile, bufferSize, progressEvent);
        }

        public static bool UnZipStream(Stream inStream, string UnZipPath, ProgressChangedEventHandler progressEvent)
        {
            return GZipHelper.UnZipStream(inStream, UnZipPath, GZipHelper.DEFAULT_BUFFER_SIZE, progressEvent);
        }

        public static bool UnZipStream(Stream inStream, string UnZipPath, int bufferSize, ProgressChangedEventHandler progressEvent)
        {
            // A null stream or an empty path returns false before any directory or file is
            // created.
            if (inStream == null || string.IsNullOrEmpty(UnZipPath))
                return false;
            bool bResult = false;
            // Disposing this GZipStream also closes inStream, so a caller's stream is closed on
            // return.
            using (GZipStream unPackerStream = new GZipStream(inStream, CompressionMode.Decompress))
            {
                byte[] buffer = new byte[bufferSize];
                string fullDirPath = Path.GetDirectoryName(UnZipPath);
                // A bare file name gives an empty directory name, so no directory is created and
                // the file goes to the current directory.
                if (!string.IsNullOrEmpty(fullDirPath) && !Directory.Exists(fullDirPath))
                    Directory.CreateDirectory(fullDirPath);
                if (!string.IsNullOrEmpty(UnZipPath))
                {
                    // FileMode.Create overwrites any existing file at this path.
                    using (FileStream fileWriter = new FileStream(UnZipPath, FileMode.Create))
                    {
                        int readLength;
                        long totalLength = 0;
                        long currLength = 0;
                        try
                        {
                            if (unPackerStream.CanSeek)
                                totalLength = unPackerStream.Length;
                        }
                        catch { }
                        while ((readLength = unPackerStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            currLength = currLength + readLength;
                            fileWriter.Write(buffer, 0, readLength);
                            if (progressEvent != null)
                            {
                                // Progress is reported only when a length is known, e.g. 32768 of
                                // 131072 bytes gives 25.
                                if (totalLength > 0)
                                {
                                    ProgressChangedEventArgs progressArgs = new ProgressChangedEventArgs((int)(((double)currLength / (double)totalLength) * 100.0), null);
                                    progressEvent(null, progressArgs);
                                }
                            }
                        }
                        // With totalLength 0, this is true for any completed read loop, including
                        // empty input.
                        bResult = currLength >= totalLength;
                    }
                }
            }
            return bResult;
        }

    }
}
