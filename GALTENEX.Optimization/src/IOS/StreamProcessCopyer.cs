/*
 * Copies one stream into another chunk by chunk and reports progress through an ISEProgress
 * object. Before writing each chunk, it checks whether the user has asked to abort. It stores the
 * outcome as SyncResult and ErrorText on that same progress object. Unless invokeComplete is
 * false, it then reports 100%, fires the progress object's completion, and calls the optional
 * completion handler.
 */
using System;
using System.IO;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    ///  用户主动取消流的复制
    /// </summary>
    public class WirteProcessStreamUserAbortException : Exception
    {
        public WirteProcessStreamUserAbortException()
            : base("UserAbort")
        {
        }
    }

    /// <summary>
    /// 流复制
    /// </summary>
    public class StreamProcessCopyer
    {
        private Stream srcStream;
        private Stream destStream;
        private ISEProgress progress;
        private SESyncCompletedHandler complete;
        private int bufferSize;
        private bool invokeComplete = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        public StreamProcessCopyer(Stream srcStream, Stream destStream, ISEProgress progress, SESyncCompletedHandler complete, int bufferSize, bool invokeComplete)
        {
            if (srcStream == null)
                throw new ArgumentNullException("srcStream");

            if (destStream == null)
                throw new ArgumentNullException("destStream");

            if (progress == null)
                throw new ArgumentNullException("controller");

            if (bufferSize <= 0)
                throw new ArgumentNullException("bufferSize");

            this.srcStream = srcStream;
            this.destStream = destStream;
            this.progress = progress;
            this.complete = complete;
            this.bufferSize = bufferSize;
            this.invokeComplete = invokeComplete;
        }

        public StreamProcessCopyer(Stream srcStream, Stream destStream, ISEProgress progress, SESyncCompletedHandler complete, int bufferSize)
            : this(srcStream, destStream, progress, complete, bufferSize, true)
        {
        }

        public void Excute()
        {
            // The result is reset at the start, so a reused progress object carries no outcome
            // from an earlier copy.
            progress.SyncResult = SESyncResult.Success;
            progress.ErrorText = string.Empty;

            byte[] buffer = new byte[bufferSize];
            int readLength;
            long readPosition = 0;
            try
            {
                long total = this.srcStream.Length;
                while ((readLength = this.srcStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    readPosition += readLength;

                    // UserAbort is read under progress.SyncRoot so that code holding the same lock
                    // can set it without racing this check. On abort, the chunk just read is
                    // dropped unwritten.
                    lock (progress.SyncRoot)
                    {
                        if (progress.UserAbort)
                        {
                            progress.SyncResult = SESyncResult.Cancelled;
                            break;
                        }
                    }
                    this.destStream.Write(buffer, 0, readLength);
                    this.destStream.Flush();
                    // The percentage comes from bytes copied over the source length. For example,
                    // 512 of 2048 bytes gives 25. Math.Min keeps the reported value at 100 or
                    // below.
                    progress.OnProgress(Math.Min((int)(((double)readPosition / (double)total) * 100), 100));
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Stream Copy Exception:{0}", ex.Message), LogerLevel.Debug);
                progress.SyncResult = SESyncResult.Failed;
                progress.ErrorText = "Read Stream or Write Error";
            }
            // With invokeComplete false, neither the final progress nor the callbacks fire, so the
            // caller must read progress.SyncResult itself.
            if (invokeComplete)
            {
                progress.OnProgress(100);
                progress.FireComplete();
                if (this.complete != null)
                    this.complete(this, new SESyncCompletedEventArgs(null, progress.SyncResult, 0, progress.ErrorText));
            }
      }
    }
}
