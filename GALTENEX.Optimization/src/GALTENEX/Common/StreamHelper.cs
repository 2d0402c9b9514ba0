/*
 * Copies every byte from a source stream to a destination stream or file, either at once on the
 * calling thread or through task objects derived from SEAsyncTask. The static helpers check buffer
 * size, null arguments and stream readability or writability, then either run a plain read/write
 * loop or build a task object. AsyncCopyStreamTask holds the copy loop, progress reporting and
 * byte counts. Its three subclasses open the file side only inside OnWork, assign it to the shared
 * protected stream field and dispose of it once the base loop returns.
 */
using System;
using System.IO;
using GALTENEX.Optimization;
using GALTENEX.Optimization.Tasks;

namespace GALTENEX.Common
{
    /// <summary>
    /// 提供对流进行操作的静态辅助方法。
    /// </summary> 
    public static class StreamHelper
    {
        #region 默认配置


        /// <summary>
        /// 用于存储从源流读取或向目标流写入的字节的缓冲区大小，默认为 81920。
        /// </summary>
        public const int DefaultBufferSize = 81920;

        #endregion

        #region CopyTo

        #region Stream


        /// <summary>
        /// 以<see cref="StreamHelper.DefaultBufferSize"/>为缓冲区大小，从当前流中提取所有字节并写入到指定的流对象中。
        /// </summary>
        /// <param name="This">源流。</param>
        /// <param name="destination">要向其中写入数据的流。</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="destination"/>为null 。		</exception>
        public static void CopyTo(Stream This,Stream destination)
        {
            // Calls the three-argument overload with the 81920-byte default, so both overloads get
            // the same checks.
            CopyTo(This, destination, DefaultBufferSize);
        }

        /// <summary>
        /// Skips the argument checks of the stream overload; the stream overload it calls checks
        /// the source and the new file stream.
        /// </summary>
        public static void CopyTo(Stream This, string destinationPath, int bufferSize)
        {
            // File.Create replaces any existing file at the path, and the using block closes the
            // file even if the copy throws.
            using (var destination = File.Create(destinationPath))
            {
                CopyTo(This, destination, bufferSize);
            }
        }

        /// <summary>
        /// 使用指定的缓冲区大小，从当前流中提取所有字节并写入到指定的流对象中
        /// </summary>
        /// <param name="This"></param>
        /// <param name="bufferSize"></param>
        /// <param name="destination"></param>
        public static void CopyTo(Stream This, Stream destination, int bufferSize)
        {
            // The checks run in a fixed order, so a bad buffer size is reported before a null
            // destination, and a closed stream before an unsupported direction.
            if (bufferSize <= 0) throw new ArgumentOutOfRangeException("bufferSize", "Argument Out Of Range NeedPosNum");
            if (destination == null) throw new ArgumentNullException("destination");
            // A stream that can neither read nor write is treated as disposed and reported as
            // such, rather than as merely unsupported.
            if (!This.CanRead && !This.CanWrite) throw new ObjectDisposedException("Source", "Stream Closed");
            if (!destination.CanRead && !destination.CanWrite) throw new ObjectDisposedException("destination", "Stream Closed");
            if (!This.CanRead) throw new NotSupportedException("Not Supported Unreadable Stream");
            if (!destination.CanWrite) throw new NotSupportedException("Not Supported Unwritable Stream");
            InternalCopyTo(This, destination, bufferSize);
        }

        /// <summary>
        /// Copies until Read returns 0, with no length known ahead of time; for example, a
        /// 200000-byte source with an 81920-byte buffer takes reads of 81920, 81920 and 38160
        /// bytes, then 0.
        /// </summary>
        private static void InternalCopyTo(Stream sourceStream, Stream destStream, int bufferSize)
        {
            int bytesRead;
            var buffer = new byte[bufferSize];
            while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                // Writes only bytesRead bytes, because the last read usually fills only part of
                // the buffer.
                destStream.Write(buffer, 0, bytesRead);
            }
        }

        public static SEAsyncTask CopyToAsync(Stream This,Stream destination)
        {
            return CopyToAsync(This,destination, DefaultBufferSize);
        }


        /// <summary>
        /// Passes null for both the completion handler and the user state.
        /// </summary>
        public static SEAsyncTask CopyToAsync(Stream This,string destinationPath, int bufferSize)
        {
            return CopyToAsync(This,destinationPath,bufferSize,null,null);
        }

        public static SEAsyncTask CopyToAsync(Stream This, string destinationPath, int bufferSize,
SESyncCompletedHandler complted, object userState)
        {
            // Checks only the source stream; the destination file is created later, inside the
            // task's OnWork.
            if (bufferSize <= 0) throw new ArgumentOutOfRangeException("bufferSize", "Argument Out Of Range NeedPosNum");
            if (destinationPath == null) throw new ArgumentNullException("destinationPath");
            if (!This.CanRead && !This.CanWrite) throw new ObjectDisposedException("Source", "Stream Closed");
            if (!This.CanRead) throw new NotSupportedException("Not Supported Unreadable Stream");

            // Returns the task object without running the copy here.
            return new AsyncCopyStreamToFile(This, destinationPath, bufferSize, complted, userState);
        }

        public static SEAsyncTask CopyToAsync(Stream This, Stream destination,SESyncCompletedHandler complted,object userState)
        {
            return CopyToAsync(This,destination, DefaultBufferSize,complted,userState);
        }
        public static SEAsyncTask CopyToAsync(Stream This, Stream destination, int bufferSize)
        {
            return CopyToAsync(This, destination, bufferSize, null, null);
        }

        /// <summary>
        /// 以异步的方式从当前流中提取所有字节并写入到指定的流对象中。
        /// </summary>
        /// <param name="This"></param>
        /// <param name="destination"></param>
        /// <param name="bufferSize"></param>
        public static SEAsyncTask CopyToAsync(Stream This, Stream destination, int bufferSize,
            SESyncCompletedHandler complted, object userState)
        {

            if (bufferSize <= 0) throw new ArgumentOutOfRangeException("bufferSize", "Argument Out Of Range NeedPosNum");
            if (destination == null) throw new ArgumentNullException("destination");
            if (!This.CanRead && !This.CanWrite) throw new ObjectDisposedException("Source", "Stream Closed");
            if (!destination.CanRead && !destination.CanWrite) throw new ObjectDisposedException("destination", "Stream Closed");
            if (!This.CanRead) throw new NotSupportedException("Not Supported Unreadable Stream");
            if (!destination.CanWrite) throw new NotSupportedException("Not Supported Unwritable Stream");
            // Returns the task object; the copy itself runs in OnWork.
            return new AsyncCopyStreamTask(This, destination, bufferSize, complted, userState);
        }

        #endregion

        #endregion
    }
    /// <summary>
    /// 提供对流进行操作的异步任务。
    /// </summary>
    public class AsyncCopyStreamTask : SEAsyncTask
    {
        /// <summary>
        /// 源流。
        /// </summary>
        protected Stream source;

        /// <summary>
        /// 目标流。
        /// </summary>
        protected Stream destination;

        /// <summary>
        /// 用于存储从源流读取或向目标流写入的字节的缓冲区大小。
        /// </summary>
        private int bufferSize;

        /// <summary>
        /// 源流总长度。
        /// </summary>
        private long total;

        /// <summary>
        /// 已拷贝的字节数。
        /// </summary>
        private long copiedLength;

        /// <summary>
        /// 使用指定的源流、目标流和缓冲区大小初始化一个异步流操作工作对象。
        /// </summary>
        /// <param name="source">源流对象。</param>
        /// <param name="destination">目标流对象。</param>
        public AsyncCopyStreamTask(Stream source, Stream destination, int bufferSize)
            : this(source, destination, bufferSize, null, null)
        { }

        /// <summary>
        /// 使用指定的源流、目标流和缓冲区大小初始化一个异步流操作工作对象。
        /// </summary>
        /// <param name="source">源流对象。</param>
        /// <param name="destination">目标流对象。</param>
        public AsyncCopyStreamTask(Stream source, Stream destination, int bufferSize,
            SESyncCompletedHandler complted, object userState)
            : base(complted, userState)
        {
            // Subclasses may pass null here and set the field in their own OnWork before the base
            // loop reads it.
            this.source = source;
            this.destination = destination;
            this.bufferSize = bufferSize;
        }

        /// <summary>
        /// 执行指定的任务。
        /// </summary>
        /// <param name="workUserState">任务的状态信息。</param>
        /// <returns>是否已复制全部数据的结果。</returns>
        protected override bool OnWork(object workUserState)
        {
            try
            {
                // Set when the source length cannot be read; progress then uses a total that grows
                // as data arrives.
                bool isUnknown = false;
                // Initial guess of 5242880 bytes, kept as the total only when reading the length
                // throws.
                total = 5242880L;
                try
                {
                    if (source.CanSeek)
                    {
                        // For a seekable source, only the bytes from the current position onward
                        // are counted.
                        total = source.Length - source.Position;
                    }
                    else
                    {
                        total = source.Length;
                    }
                }
                catch (Exception)
                {
                    // Any exception from Length or Position lands here, leaving total at its
                    // 5242880 guess.
                    isUnknown = true;
                }

                copiedLength = 0;
                // A zero or negative total skips the loop entirely; for an empty source,
                // copiedLength and total are both 0, so the method returns true.
                if (total > 0)
                {
                    int bytesRead;
                    int progress = 0;
                    // Shrinks the buffer for short sources, but never below 4096 bytes: total 1000
                    // with bufferSize 81920 gives 4096. The smaller value is stored in the field.
                    if (bufferSize > total)
                    {
                        bufferSize = Math.Max(4096, (int)total);
                    }

                    var buffer = new byte[bufferSize];
                    // Cancellation is checked before each read, so a cancel stops the copy at the
                    // next buffer boundary.
                    while (!IsCancelled && (bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        destination.Write(buffer, 0, bytesRead);
                        copiedLength += bytesRead;
                        // Percent of bytes copied, worked out in long before the cast to int;
                        // 40960 of 81920 bytes gives 50.
                        int pg = (int)((copiedLength * 100) / total);
                        // With an unknown length, the total grows by 5242880 each time progress
                        // reaches 90 percent. For example, 4718592 of 5242880 is 90, so total
                        // becomes 10485760 and pg drops to 45.
                        if (isUnknown && pg >= 90)
                        {
                            total += 5242880L;
                            pg = (int)((copiedLength * 100) / total);
                        }

                        // Progress is reported only when it rises, so the drop after total grows
                        // is never reported; reporting resumes once pg passes the last value.
                        if (pg > progress)
                        {
                            if (!IsCancelled)
                            {
                                OnProgress(pg, source);
                            }
                            progress = pg;
                        }

                        // With a known length, copying stops once total bytes are copied, even if
                        // the stream could give more.
                        if (!isUnknown && copiedLength >= total)
                            break;
                    }

                    // After an unknown-length copy that was not cancelled, the actual byte count
                    // becomes the total and a final 100 is reported if it was not reached.
                    if (isUnknown && !IsCancelled && IsSuccess)
                    {
                        total = copiedLength;
                        if (progress < 100)
                        {
                            progress = 100;
                            OnProgress(progress, source);
                        }
                    }
                }

                // With a known length, true only when exactly total bytes were copied; a source
                // that ends early gives false.
                return copiedLength == total;
            }
            catch (Exception)
            {
                // Any exception during reading or writing makes the task report false rather than
                // throw.
                return false;
            }
        }

        /// <summary>
        /// 复制的流总长度。
        /// </summary>
        public long TotalLength
        {
            get { return total; }
        }

        /// <summary>
        /// 已复制的长度。
        /// </summary>
        public long CopiedLength
        {
            get { return copiedLength; }
        }
    }

    /// <summary>
    /// 提供复制文件流到流的异步任务。
    /// </summary>
    public class AsyncCopyFileToStream : AsyncCopyStreamTask
    {
        /// <summary>
        /// The source is opened from this path only when OnWork runs, not in the constructor.
        /// </summary>
        private string sourcePath;

        /// <summary>
        /// 使用指定的源文件路径和目标流对象初始化一个异步文件复制工作对象。
        /// </summary>
        /// <param name="sourcePath">源文件路径。</param>
        /// <param name="destination">目标流对象。</param>
        public AsyncCopyFileToStream(string sourcePath, Stream destination, int bufferSize,
             SESyncCompletedHandler complted,object userState)
            : base(null, destination, bufferSize, complted, userState)
        {
            this.sourcePath = sourcePath;
        }

        /// <summary>
        /// 打开要复制的源文件以进行读取，并在任务完成操作之后关闭源对象；再调用基类进行复制操作。
        /// </summary>
        /// <param name="workUserState">任务的状态信息。</param>
        /// <returns>是否已复制全部数据的结果。</returns>
        protected override bool OnWork(object workUserState)
        {
            // Assigns the opened file to the inherited source field so the base loop reads from
            // it; the file is closed after the base method returns or throws.
            using (source = File.OpenRead(sourcePath))
            {
                return base.OnWork(workUserState);
            }
        }
    }

    /// <summary>
    /// 提供复制流到文件流的异步任务。
    /// </summary>
    public class AsyncCopyStreamToFile : AsyncCopyStreamTask
    {
        /// <summary>
        /// The file is created at this path only when OnWork runs.
        /// </summary>
        private string destPath;

        /// <summary>
        /// 使用指定的源流对象和目标路径初始化一个异步文件复制工作对象。
        /// </summary>
        /// <param name="source">源流对象。</param>
        /// <param name="destPath">目标文件路径。</param>
        public AsyncCopyStreamToFile(Stream source, string destPath,int bufferSize,
             SESyncCompletedHandler complted, object userState)
            : base(source, null, bufferSize, complted, userState)
        {
            this.destPath = destPath;
        }

        /// <summary>
        /// 创建目标文件以进行写入，并在任务完成操作之后关闭目标对象；再调用基类进行复制操作。
        /// </summary>
        /// <param name="workUserState">任务的状态信息。</param>
        /// <returns>是否已复制全部数据的结果。</returns>
        protected override bool OnWork(object workUserState)
        {
            // Creates any missing parent directory first, so file.Create does not fail on a new
            // folder.
            FileInfo file = new FileInfo(destPath);
            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }

            // file.Create overwrites an existing file; the inherited destination field points at
            // it only for the duration of the base copy.
            using (destination = file.Create())
            {
                return base.OnWork(workUserState);
            }
        }
    }

    /// <summary>
    /// 提供复制文件到文件的异步任务。
    /// </summary>
    public class AsyncCopyFileToFile : AsyncCopyStreamTask
    {
        /// <summary>
        /// Both files are opened only inside OnWork, so constructing the task touches no file.
        /// </summary>
        private string sourcePath;
        private string destPath;

        /// <summary>
        /// 使用指定的源文件路径和目标文件路径初始化一个异步文件复制工作对象。
        /// </summary>
        /// <param name="sourcePath">源文件路径。</param>
        /// <param name="destPath">目标文件路径。</param>
        public AsyncCopyFileToFile(string sourcePath, string destPath, int bufferSize,
             SESyncCompletedHandler complted, object userState)
            : base(null, null, bufferSize, complted, userState)
        {
            this.sourcePath = sourcePath;
            this.destPath = destPath;
        }

        /// <summary>
        /// 打开要复制的源和目标文件以进行读取和写入，
        /// 并在任务完成操作之后关闭源和目标对象；再调用基类进行复制操作。
        /// </summary>
        /// <param name="workUserState">任务的状态信息。</param>
        /// <returns>是否已复制全部数据的结果。</returns>
        protected override bool OnWork(object workUserState)
        {
            // The source is opened before the destination is created, so a missing source file
            // throws before any destination file or folder is made.
            using (source = File.OpenRead(sourcePath))
            {
                FileInfo file = new FileInfo(destPath);
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }

                // The nested using blocks close the destination first, then the source.
                using (destination = file.Create())
                {
                    return base.OnWork(workUserState);
                }
            }
        }
    }

}
