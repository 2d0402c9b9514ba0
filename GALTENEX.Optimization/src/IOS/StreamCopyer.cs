/*
 * Copies everything from the source stream's current position to its end into the destination in
 * chunks of bufferSize bytes. Each chunk is flushed as soon as it is written. Neither stream is
 * seeked, closed or disposed, so the caller keeps ownership of both. Any read or write exception
 * reaches the caller.
 */
using System;
using System.IO;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// 流复制
    /// </summary>
    public class StreamCopyer
    {
        private Stream srcStream;

        private Stream destStream;

        private int bufferSize;

        /// <summary>
        /// 构造函数
        /// </summary>
        public StreamCopyer(Stream srcStream, Stream destStream, int bufferSize)
        {
            if (srcStream == null)
                throw new ArgumentNullException("srcStream");

            if (destStream == null)
                throw new ArgumentNullException("destStream");

            if (bufferSize <= 0)
                throw new ArgumentNullException("bufferSize");

            this.srcStream = srcStream;
            this.destStream = destStream;
            this.bufferSize = bufferSize;
        }

        public void Excute()
        {
            byte[] buffer = new byte[bufferSize];
            int readLength;
            long readPosition = 0;

            // Reading Length needs a source that supports seeking. A stream that doesn't throws
            // here, before any bytes are copied.
            long total = this.srcStream.Length;
            // Read returning 0 marks the end of the source. A shorter read is still written in
            // full, using readLength rather than the buffer size.
            while ((readLength = this.srcStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                readPosition += readLength;
                this.destStream.Write(buffer, 0, readLength);
                this.destStream.Flush();
            }
        }
    }

}
