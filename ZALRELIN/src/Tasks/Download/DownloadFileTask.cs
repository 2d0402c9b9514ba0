/*
 * Downloads one file from a URL into a folder as a background task, keeping partial data in a
 * temporary file so a later run can resume, and reports progress, speed and estimated remaining
 * time. OnWork calls HttpDownload. For HTTP URLs, HttpDownload first calls SendRequest, which sets
 * headers, asks for the remaining byte range and handles the status codes. It then picks the final
 * path with GenerateDestFileName and streams the body through the two Download overloads, moving
 * the temporary file onto the destination at the end. The fields downloadedLength and totalLength
 * persist between runs and drive the Range header, the skip checks and the percentages. Failures
 * are reported by calling Failed, which completes the task unsuccessfully.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Common;
using System.Diagnostics;

namespace ZALRELIN.Tasks.Download
{
    /// <summary>
    /// Contract for a download task that a scheduler can run, exposing where the file goes, where
    /// it comes from and live progress figures.
    /// </summary>
    public interface IDownloadFileTask : ISchedulableAsyncTask
    {
        string Folder { get; }

        string InputFileName { get; }

        string SourceUrl { get; }

        string DestFileName { get; }

        /// <summary>
        /// Expected size in bytes; the implementation treats zero or less as not yet known.
        /// </summary>
        long TotalLength { get; }

        long DownloadedLength { get; }

        /// <summary>
        /// Bytes per second, measured between the last two progress reports.
        /// </summary>
        int Speed { get; }

        DateTime StartTime { get; }

        /// <summary>
        /// Download time summed over finished runs; a run still in progress is added only when it
        /// ends.
        /// </summary>
        TimeSpan ElapsedTime { get; }

        TimeSpan RemainingTime { get; }

        void Failed();

        void Failed(Exception ex);

        /// <summary>
        /// Resets the task and runs it again.
        /// </summary>
        void Restart();
    }

    public class DownloadFileTask : AsyncTask, IDownloadFileTask
    {
        #region Variable

        private const string HttpContentDisposition = "Content-Disposition";
        /// <summary>
        /// Prefix looked for, ignoring case, in each semicolon-separated part of a
        /// Content-Disposition header.
        /// </summary>
        private const string ContentDispositionFileName = "filename=";
        /// <summary>
        /// Suffix added to the destination path to name the temporary file that receives the body
        /// until the download finishes.
        /// </summary>
        private const string DownloadTempExtension = ".wafdl";

        private string sourceUrl;

        /// <summary>
        /// Sent as the Referer header; when empty, the request URL without its query is sent
        /// instead.
        /// </summary>
        private string pageUrl;
        private string userAgent;

        private string cookie = string.Empty;

        /// <summary>
        /// Name passed by the caller, possibly empty; it is part of the key that the collection
        /// uses to find duplicate tasks, and it is reused when a redirect changes the URL.
        /// </summary>
        private string inputFileName;

        /// <summary>
        /// Name before it is cleaned up for the file system, taken from the input name, the last
        /// URL segment or Content-Disposition, in rising priority; GenerateDestFileName builds the
        /// path from it.
        /// </summary>
        private string originFileName;

        /// <summary>
        /// Extension without its leading dot; when set, it wins over whatever extension the name
        /// carries.
        /// </summary>
        private string fileExtension;

        private string destFileName;

        private string tempDestFileName;

        private string folderPath;

        private long totalLength;

        /// <summary>
        /// Bytes already written to the temporary file; kept between runs so that the next request
        /// can ask only for the rest.
        /// </summary>
        private long downloadedLength;

        private DownloadFileExistBehavior existBehavior;

        private DateTime startTime;

        /// <summary>
        /// 本次开始下载的时间
        /// </summary>
        private DateTime downloadStartTime;

        /// <summary>
        /// 总的下载所傍时间，退出下载时除外
        /// </summary>
        private TimeSpan elapseTime;

        /// <summary>
        /// Minimum number of milliseconds between progress reports, compared against
        /// Environment.TickCount differences.
        /// </summary>
        private int reportProgressInterval = 200;

        private int downloadspeed;

        /// <summary>
        /// Kept so that OnCanceling can abort a request still waiting for its response; cleared
        /// once SendRequest is done with it.
        /// </summary>
        private WebRequest downloadRequest;
        private WebResponse downloadResponse;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Splits a full file path into a folder and a name, then defers to the main constructor.
        /// </summary>
        public DownloadFileTask(string filePath,
            string sourceUrl,
            string pageUrl,
            DownloadFileExistBehavior existBehavior,
            object userState) :
            this(
            Path.GetDirectoryName(filePath),
            Path.GetFileName(filePath),
            sourceUrl,
            pageUrl,
            existBehavior,
            userState)
        {
        }



        /// <summary>
        /// sourceUrl must be an absolute URI because it is parsed with new Uri here, before any
        /// download starts.
        /// </summary>
        public DownloadFileTask(string folderPath,
            string fileName,
            string sourceUrl,
            string pageUrl,
            DownloadFileExistBehavior existBehavior,
            object userState)
        {
            this.folderPath = folderPath;
            this.inputFileName = fileName;
            this.sourceUrl = sourceUrl;
            this.pageUrl = pageUrl;
            this.existBehavior = existBehavior;
            this.userState = userState;

            startTime = DateTime.Now;
            // Works out DestFileName, and with it the temporary path, so that both exist before
            // the first request.
            InitDestFileName(new Uri(sourceUrl), fileName);

            userAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0;)";

            elapseTime = TimeSpan.Zero;
        }

        public void Restart()
        {
            Reset();
            Start();
        }

        #endregion

        #region AsyncTask Members

        /// <summary>
        /// Runs one download attempt on the worker, then adds that attempt's transfer time to
        /// elapseTime, so ElapsedTime accumulates across restarts.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            if (startTime == DateTime.MinValue)
            {
                startTime = DateTime.Now;
            }

            HttpDownload(sourceUrl);

            // No response this run leaves the time unchanged; resetting to MinValue keeps
            // RemainingTime from counting this run twice.
            if (downloadStartTime != DateTime.MinValue)
            {
                elapseTime = elapseTime + (DateTime.Now - downloadStartTime);
                downloadStartTime = DateTime.MinValue;
            }

            return base.OnWork(workUserState);
        }

        /// <summary>
        /// Aborting the pending request and closing the open response interrupt network calls that
        /// may still be running on the worker when the task is cancelled.
        /// </summary>
        protected override void OnCanceling(EventArgs e)
        {
            if (downloadRequest != null)
            {
                downloadRequest.Abort();
            }

            if (downloadResponse != null)
            {
                downloadResponse.Close();
            }

            base.OnCanceling(e);
        }

        #endregion

        #region ISchedulableAsyncTask Members

        /// <summary>
        /// A task that has reached End is reset first, so Start can run a finished task again.
        /// </summary>
        public void Start()
        {
            if (State == AsyncTaskState.End)
            {
                Reset();
            }

            base.Start();
        }
        #endregion

        #region IDownloadFileTask Members

        public string Folder
        {
            get { return folderPath; }
        }

        public string InputFileName
        {
            get { return inputFileName; }
        }

        public string SourceUrl
        {
            get { return sourceUrl; }
        }

        public string DestFileName
        {
            get { return destFileName; }
            // Keeps the temporary path in step with the destination, for example "C:\d\a.zip"
            // gives "C:\d\a.zip.wafdl".
            set
            {
                destFileName = value;
                tempDestFileName = destFileName + DownloadTempExtension;
            }
        }

        public long TotalLength
        {
            get
            {
                return totalLength;
            }
            private set
            {
                if (value != totalLength)
                {
                    totalLength = value;
                }
            }
        }

        public long DownloadedLength
        {
            get { return downloadedLength; }
        }

        public int Speed
        {
            get { return downloadspeed; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
        }

        public TimeSpan ElapsedTime
        {
            get { return elapseTime; }
        }

        /// <summary>
        /// 大概剩余时间
        /// </summary>
        public TimeSpan RemainingTime
        {
            get
            {
                // An estimate needs both a byte count and a known size; otherwise zero is
                // returned.
                if (downloadedLength > 0 && totalLength > 0)
                {
                    TimeSpan totalTime = elapseTime;
                    // Includes the current run's time when a transfer is active.
                    if (downloadStartTime != DateTime.MinValue)
                    {
                        totalTime = totalTime + DateTime.Now.Subtract(downloadStartTime);
                    }

                    double totalSeconds = totalTime.TotalSeconds;
                    // Remaining bytes divided by the average rate: 2,000,000 of 10,000,000 bytes
                    // in 10 s is 200,000 B/s, so 8,000,000 bytes left gives 40 s.
                    double unDownloadSecond = (totalLength - downloadedLength) / (downloadedLength / totalSeconds);

                    // An estimate too large for a TimeSpan is reported as zero instead of
                    // throwing.
                    try
                    {
                        return TimeSpan.FromSeconds(unDownloadSecond);
                    }
                    catch (OverflowException)
                    {
                        return TimeSpan.Zero;
                    }
                }

                return TimeSpan.Zero;
            }
        }

        public void Failed()
        {
            DoComplete(false);
        }

        public void Failed(Exception ex)
        {
            DoComplete(false, ex);
        }
        #endregion

        /// <summary>
        /// Hook called when SimpleSkip finds that the destination already exists and no request is
        /// made; it does nothing here.
        /// </summary>
        protected virtual void OnGotFile()
        {

        }

        #region HttpDownload Methods

        /// <summary>
        /// Chooses between skipping, an HTTP download that can resume and check for existing files,
        /// and a plain download for other URL schemes.
        /// </summary>
        private void HttpDownload(string sourceUrl)
        {
            // SimpleSkip with an existing destination skips the network entirely.
            bool skip = (existBehavior == DownloadFileExistBehavior.SimpleSkip)
                     && File.Exists(destFileName);

            if (skip)
            {
                OnGotFile();
                return;
            }

            // An empty URL, for example one cleared after a 404 in SendRequest, makes the run do
            // nothing.
            if (!string.IsNullOrEmpty(sourceUrl))
            {
                WebRequest request = WebRequest.Create(sourceUrl);
                if (request is System.Net.HttpWebRequest)
                {
                    HttpWebResponse response = SendRequest((HttpWebRequest)request);

                    // A null response means SendRequest had nothing left to fetch or has already
                    // handled a failure.
                    if (response != null)
                    {
                        downloadResponse = response;
                        try
                        {
                            downloadStartTime = DateTime.Now;

                            Uri responseUri = downloadResponse.ResponseUri;
                            // After a redirect, the name is taken again from the final URL (unless
                            // the caller supplied one), and then Content-Disposition may replace
                            // it.
                            if (responseUri != null && !string.IsNullOrEmpty(responseUri.ToString())
                                && string.Compare(responseUri.ToString(), sourceUrl, true) != 0)
                            {
                                InitDestFileName(responseUri, inputFileName);
                                GetDispostionAttachmentFileName(response);
                            }

                            string exactFileName = GenerateDestFileName();

                            // Both skip behaviours leave an existing file alone when it was
                            // created no earlier than the server's Last-Modified and has the same
                            // length. Download stamps finished files with Last-Modified, so a
                            // completed earlier download matches.
                            if (existBehavior == DownloadFileExistBehavior.TimeSizeMatchSkip
                                || existBehavior == DownloadFileExistBehavior.SimpleSkip)
                            {
                                if (!string.IsNullOrEmpty(exactFileName)
                                    && File.Exists(exactFileName))
                                {
                                    FileInfo fi = new FileInfo(exactFileName);
                                    DateTime fileCreateTime = fi.CreationTime;
                                    if (fileCreateTime >= response.LastModified && response.ContentLength == fi.Length)
                                    {
                                        return;
                                    }
                                }
                            }

                            if (CheckAndCreateFileDirectory(exactFileName))
                            {
                                // 206 Partial Content means the server honoured the Range header,
                                // so the body is appended to the temporary file.
                                bool isResume = response.StatusCode == HttpStatusCode.PartialContent;
                                Download(response, exactFileName, isResume);
                            }
                        }
                        finally
                        {
                            response.Close();
                            downloadResponse = null;
                        }
                    }
                    else
                    {
                        // A null response counts as a failure only when nothing usable exists: no
                        // destination file, and either bytes are still missing or the size is
                        // unknown. A null response caused by an already complete download
                        // therefore does not fail.
                        if (!File.Exists(destFileName))
                        {
                            if (downloadedLength < totalLength || totalLength <= 0)
                            {
                                this.Failed();
                            }
                        }
                        
                    }
                }
                else
                {
                    // Non-HTTP requests get no headers, resume or skip checks; exceptions from
                    // GetResponse here are not caught in this method.
                    WebResponse response = GetResponse(request);

                    try
                    {
                        string exactFileName = GenerateDestFileName();

                        if (CheckAndCreateFileDirectory(exactFileName))
                        {
                            Download(response, exactFileName, false);
                        }
                    }
                    finally
                    {
                        downloadResponse = null;
                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }
            }
        }

        private string InitDestFileName(Uri sourceUrl, string fileName)
        {
            fileName = PathUtils.ReplaceFileNameInvalidChars(fileName, '_');

            if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(sourceUrl.ToString()))
            {
                if (sourceUrl.Segments.Length > 0)
                {
                    fileName = Uri.UnescapeDataString(sourceUrl.Segments[sourceUrl.Segments.Length - 1]);
                }
                else
                {
                    fileName = sourceUrl.GetComponents(UriComponents.Path, UriFormat.Unescaped);
                }
            }

            this.originFileName = fileName;
            if (!string.IsNullOrEmpty(originFileName))
            {
                fileExtension = Path.GetExtension(originFileName).TrimStart(new char[] { '.' });
                DestFileName = Path.Combine(folderPath, originFileName);
            }

            return fileName;
        }

        /// <summary>
        /// Used to follow a 302 Location header with a fresh request.
        /// </summary>
        protected HttpWebResponse SendRequest(string url)
        {
            return SendRequest((HttpWebRequest)WebRequest.Create(url));
        }

        /// <summary>
        /// Prepares and sends the HTTP request and sorts the response. It returns null when the
        /// file is already complete or on failure, and in that case it has usually called Failed
        /// already.
        /// </summary>
        protected HttpWebResponse SendRequest(System.Net.HttpWebRequest request)
        {
            HttpWebResponse response = null;

            // A full download needs no request; a counter beyond the known size is stale, so the
            // download starts again from zero.
            if (downloadedLength == totalLength
                && totalLength > 0)
            {
                return response;
            }
            else if (downloadedLength > totalLength)
            {
                downloadedLength = 0;
            }

            try
            {
                request.Timeout = 10000;
                request.Method = "GET";
                request.KeepAlive = false;

                if (!string.IsNullOrEmpty(userAgent))
                {
                    request.UserAgent = userAgent;
                }

                if (!string.IsNullOrEmpty(pageUrl))
                {
                    request.Referer = Uri.EscapeUriString(pageUrl);
                }
                else
                {
                    request.Referer = request.RequestUri.GetLeftPart(UriPartial.Path);
                }
                
                if (!string.IsNullOrEmpty(cookie))
                {
                    request.Headers.Add(HttpRequestHeader.Cookie, cookie);
                }

                // Trusts the counter only up to the temporary file's real length: a counter of
                // 5,000 with a 3,000-byte file resumes at 3,000, and a missing file resumes at 0.
                if (downloadedLength > 0)
                {
                    FileInfo tempFile = new FileInfo(tempDestFileName);
                    downloadedLength = tempFile.Exists ? Math.Min(downloadedLength, tempFile.Length) : 0;
                }

                // A range is requested only when both figures are known. AddRange takes ints here,
                // so sizes above int.MaxValue start from zero instead.
                if (downloadedLength > 0 && totalLength > 0)
                {
                    if (totalLength > int.MaxValue)
                    {
                        downloadedLength = 0;
                    }
                    else
                    {
                        request.AddRange((int)downloadedLength, (int)totalLength);
                    }
                }

                downloadRequest = request;

                response = (HttpWebResponse)GetResponse(request);
                // While the task still counts as successful, an HTML body is rejected as a failed
                // download rather than saved as the file.
                if (IsSuccess
                    && response.ContentType != null && response.ContentType.Contains("text/html"))
                {
                    Failed();
                    response.Close();
                    response = null;
                    return null;
                }

                GetDispostionAttachmentFileName(response);
                downloadRequest = null;

                // The total comes from Content-Length only for a fresh download or an unknown
                // size. After resuming 4,000 of 10,000 bytes, a 206 with length 6,000 leaves the
                // total at 10,000.
                long contentLength = response.ContentLength;
                if (contentLength > 0
                    && (downloadedLength == 0 || totalLength == 0))
                {
                    TotalLength = contentLength;
                }

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // A plain 200 means the server ignored the range and is sending the whole
                        // file, so counting restarts at zero.
                        downloadedLength = 0;
                        break;
                    case HttpStatusCode.PartialContent:
                        break;
                    case HttpStatusCode.Found:
                        {
                            // The redirect is followed by recursion with the same counters; each
                            // hop sends a new request.
                            string redirect_url = response.GetResponseHeader("Location");
                            response.Close();

                            return SendRequest(redirect_url);
                        }
                    default:
                        {
                            base.ErrorText = response.StatusDescription;
                            Failed();
                            response.Close();
                            response = null;
                        }
                        break;
                }
            }
            catch (WebException error)
            {
                this.downloadRequest = null;

                response = (HttpWebResponse)error.Response;

                if (response != null)
                {
                    base.ErrorText = error.Message;
                    switch (response.StatusCode)
                    {
                        // These statuses are treated as permanent: progress is dropped, and
                        // clearing the sourceUrl field makes later runs skip the network.
                        case HttpStatusCode.Forbidden:
                        case HttpStatusCode.NotFound:
                        case HttpStatusCode.Gone:
                        case HttpStatusCode.ServiceUnavailable:
                            {
                                downloadedLength = 0;
                                sourceUrl = string.Empty;

                                Failed(error);
                            }
                            break;
                        default:
                            {
                                Failed(error);
                            }
                            break;
                    }

                    response.Close();
                    response = null;
                    return response;
                }
                else
                {
                    // With no response at all (for example a timeout), Failed is not called here;
                    // HttpDownload's null-response branch decides instead.
                    response = null;
                }
            }
            catch (Exception error)
            {
                this.downloadRequest = null;

                Loger.Write("SendRequest Error: ", error);
                Failed(error);
            }
            finally
            {
                this.downloadRequest = null;
            }

            return response;
        }

        /// <summary>
        /// Overridable point where the request is actually sent; both download paths go through it.
        /// </summary>
        protected virtual WebResponse GetResponse(WebRequest request)
        {
            return request.GetResponse();
        }

        /// <summary>
        /// Copies the body into destStream in 4096-byte chunks. It updates the counters, speed and
        /// progress events, and stops on end of stream, on a read error or on cancellation.
        /// </summary>
        private void Download(WebResponse response, Stream destStream, bool isResume)
        {
            using (Stream responseStream = response.GetResponseStream())
            {
                long contentLength = response.ContentLength;
                // For a fresh download with a known size, the response length becomes the total;
                // otherwise percentages are measured against totalLength.
                if (!isResume && totalLength > 0)
                {
                    TotalLength = contentLength;
                }
                else
                {
                    contentLength = totalLength;
                }

                if (contentLength == 0)
                {
                    // An unknown zero length is replaced by 20 MiB so that the percentage below
                    // never divides by zero.
                    contentLength = 20 * 1024 * 1024;
                }

                // A local running count is written back to the field after each chunk, so progress
                // readers see it grow.
                long downloadedLength = this.downloadedLength;

                long lastDownloadedLength = downloadedLength;

                int lastReportTime = Environment.TickCount;
                byte[] readBytes = new byte[4096];
                int readSize;
                do
                {
                    try
                    {
                        readSize = responseStream.Read(readBytes, 0, readBytes.Length);
                    }
                    catch (IOException ex)
                    {
                        // A read error ends the loop and fails the task; it is logged only if the
                        // error was not caused by a cancel.
                        readSize = 0;
                        Failed();

                        if (!IsCancelled)
                        {
                            Loger.Write("Download Error: ", ex);
                        }
                    }
                    if (readSize > 0)
                    {
                        destStream.Write(readBytes, 0, readSize);
                        downloadedLength = downloadedLength + readSize;

                        this.downloadedLength = downloadedLength;

                        int currentTime = Environment.TickCount;

                        // For example, 5,242,880 bytes of 20,971,520 gives 25.
                        int progress = (int)((downloadedLength * 100) / contentLength);
                        if (contentLength <= 0
                            && progress >= 50)
                        {
                            contentLength = contentLength * 2;
                        }

                        // Reports at 100% or when at least reportProgressInterval milliseconds
                        // have passed since the last report.
                        if (progress == 100 || currentTime - lastReportTime >= reportProgressInterval)
                        {
                            if (currentTime - lastReportTime > 0)
                            {
                                // Bytes since the last report scaled to one second: 819,200 bytes
                                // in 400 ms gives 2,048,000 B/s.
                                downloadspeed =
                                    (int)((downloadedLength - lastDownloadedLength)
                                        * 1000 / (currentTime - lastReportTime));
                                lastDownloadedLength = downloadedLength;
                            }

                            CancelableProgressChangedEventArgs pge = new CancelableProgressChangedEventArgs(progress, this);
                            // A listener can cancel through the event args, or hold the download
                            // by setting Pause. The event is raised again after each Sleep until
                            // Pause clears or the task is cancelled.
                            do
                            {
                                OnProgress(pge);
                                if (pge.Cancel)
                                {
                                    this.Cancel();
                                    break;
                                }
                                else
                                {
                                    if (this.IsCancelled)
                                    {
                                        break;
                                    }

                                    if (pge.Pause)
                                    {
                                        Sleep(3);
                                    }
                                }
                            } while (pge.Pause);

                            lastReportTime = currentTime;
                        }

                        currentTime = Environment.TickCount;

                    }

                    if (IsCancelled)
                    {
                        break;
                    }
                }
                while (readSize > 0);

                // When the size was unknown, a successful end fixes the total at the bytes
                // received and sends a final 100% report.
                if (IsSuccess
                    && this.totalLength <= 0)
                {
                    TotalLength = this.downloadedLength;
                    OnProgress(new CancelableProgressChangedEventArgs(100, this));
                }
            }
        }

        /// <summary>
        /// Writes the response into the temporary file, then moves it onto destFileName. Exceptions
        /// are caught, and a failure is reported only when bytes are missing and the task was not
        /// cancelled.
        /// </summary>
        private void Download(WebResponse response, string destFileName, bool isResume)
        {
            try
            {
                long contentLength = response.ContentLength;
                if (!isResume && contentLength > 0)
                {
                    TotalLength = contentLength;
                }

                // Fails before writing anything when the destination drive has less free space
                // than the expected size.
                if (totalLength > 0 && !CheckDiskSpace())
                {
                    Failed();
                    return;
                }

                FileMode mode;
                // Resuming opens the existing temporary file without truncating it; a fresh
                // download creates or truncates it.
                if (isResume)
                {
                    mode = FileMode.OpenOrCreate;
                }
                else
                {
                    mode = FileMode.Create;
                }

                using (FileStream file = new FileStream(this.tempDestFileName, mode))
                {
                    if (isResume)
                    {
                        // If the file is shorter than the counter, writing continues from the
                        // file's end, and the counter is pulled back to match.
                        if (file.Length < downloadedLength)
                        {
                            file.Position = file.Length;
                            this.downloadedLength = file.Position;
                        }

                        file.Position = downloadedLength;
                    }

                    Download(response, file, isResume);

                    HttpWebResponse httpResponse = response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        // Stamping both times with Last-Modified lets the TimeSizeMatchSkip check
                        // recognise this file on a later run.
                        file.SetCreationTime(httpResponse.LastModified);
                        file.SetLastWriteTime(httpResponse.LastModified);
                    }
                }

                // An existing destination is deleted first because File.Move will not overwrite
                // it; if that delete fails, the data stays in the temporary file.
                if (CanContinue)
                {
                    if (!File.Exists(destFileName)
                        || FileUtils.SafeDeleteFile(destFileName))
                    {
                        File.Move(this.tempDestFileName, destFileName);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsCancelled)
                {
                    if (this.downloadedLength != this.totalLength)
                    {
                        Failed();
                    }

                    if (ex is IOException)
                    {
                        CheckDiskSpace();
                    }

                    Loger.Write("Download Error: ", ex);
                }
            }
        }

        /// <summary>
        /// Deletes the temporary and final files; the result reflects only the final file.
        /// </summary>
        private bool DeleteFile()
        {
            FileUtils.SafeDeleteFile(this.tempDestFileName);
            return FileUtils.SafeDeleteFile(this.destFileName);
        }

        /// <summary>
        /// Reports false when the destination drive has less free space than totalLength, and also
        /// when any exception occurs, such as a root that DriveInfo cannot open.
        /// </summary>
        private bool CheckDiskSpace()
        {
            try
            {
                DriveInfo diskDrive = new DriveInfo(Path.GetPathRoot(destFileName));

                if (totalLength > 0 && diskDrive.AvailableFreeSpace < totalLength)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a missing folder when its drive root exists and the folder is not the root
        /// itself; otherwise it records a DriveNotFoundException and fails, for example for a path
        /// on an absent drive.
        /// </summary>
        private bool CheckAndCreateFileDirectory(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            bool exist = fileInfo.Directory.Exists;

            if (!exist)
            {
                if (fileInfo.Directory.Root.Exists
                        && !fileInfo.Directory.Equals(fileInfo.Directory.Root))
                {
                    fileInfo.Directory.Create();
                    exist = true;
                }
                else
                {
                    this.Error = new DriveNotFoundException();
                    Failed();
                }
            }

            return exist;
        }

        /// <summary>
        /// Builds the final path from originFileName and sets DestFileName, which also moves the
        /// temporary path.
        /// </summary>
        private string GenerateDestFileName()
        {
            string usingFileName = originFileName;

            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            // Keeps at most 250 characters and turns characters invalid in file names into spaces.
            int len = Math.Min(250, usingFileName.Length);
            StringBuilder fileNameBuilder = new StringBuilder(len);
            for (int index = 0; index < len; index++)
            {
                Char c = usingFileName[index];
                if (c.CharInArray(invalidFileNameChars))
                {
                    fileNameBuilder.Append(' ');
                }
                else
                {
                    fileNameBuilder.Append(c);
                }
            }
            usingFileName = fileNameBuilder.ToString();

            string usingFileExtension = this.fileExtension;
            if (!string.IsNullOrEmpty(usingFileExtension))
            {
                usingFileExtension = '.' + usingFileExtension;
            }
            else
            {
                usingFileExtension = Path.GetExtension(usingFileName);
            }
            // Drops the extension so that it is added back only once: "a.ZIP" with extension "zip"
            // becomes "a" plus ".zip".
            if (usingFileName.EndsWith(usingFileExtension, StringComparison.CurrentCultureIgnoreCase))
            {
                usingFileName = Path.GetFileNameWithoutExtension(usingFileName);
            }

            string exactFolderPath = this.Folder;
            string destFileName = Path.Combine(exactFolderPath, usingFileName + usingFileExtension);
            if (destFileName.Length > 255)
            {
                // Trims the name so that the combined path is 255 characters: a 100-character
                // folder plus the separator, 150 name characters and ".zip" makes 255.
                int nameLen = 255 - usingFileExtension.Length - 1 - exactFolderPath.Length;

                usingFileName = usingFileName.Substring(0, nameLen);

                destFileName = Path.Combine(exactFolderPath, Path.ChangeExtension(usingFileName, usingFileExtension));
            }

            if (existBehavior == DownloadFileExistBehavior.Rename)
            {
                int index = 1;
                // Numbered names such as "a(1).zip" are chosen only for new downloads, so a
                // resumed download keeps the name that matches its temporary file.
                if (downloadedLength == 0)//新下载任务
                {
                    while (File.Exists(destFileName))
                    {
                        destFileName = Path.Combine(exactFolderPath, string.Format("{0}({1}){2}", usingFileName, index, usingFileExtension));
                        index++;
                    }
                }
            }

            this.DestFileName = destFileName;

            return destFileName;
        }

        /// <summary>
        /// Takes a file name, and its extension if it has one, from the Content-Disposition header
        /// into originFileName, guessing which text encoding the server used.
        /// </summary>
        private void GetDispostionAttachmentFileName(HttpWebResponse response)
        {
            string contentDisposition = response.GetResponseHeader(HttpContentDisposition);
            if (!string.IsNullOrEmpty(contentDisposition))
            {
                #region 编码识别

                Trace.WriteLine("Content-Disposition:" + BitConverter.ToString(Encoding.Unicode.GetBytes(contentDisposition), 0));

                // Characters above 255 mean the header already holds decoded text; otherwise each
                // character is kept as a raw byte so that it can be decoded again.
                bool chineseMode = false;
                byte[] arrRawSource = new byte[contentDisposition.Length];

                for (int i = 0; i < arrRawSource.Length; ++i)
                {
                    char c = contentDisposition[i];
                    if (c < 256)
                    {
                        arrRawSource[i] = (byte)contentDisposition[i];
                    }
                    else
                    {
                        chineseMode = true;
                    }
                }

                string contentDispositionDecode;
                if (chineseMode)
                {
                    contentDispositionDecode = contentDisposition;
                }
                else
                {
                    // First candidate: the bytes decoded with the response charset, or with UTF-8
                    // when the charset is missing or unknown.
                    Encoding responseTextEncoder = Encoding.UTF8;
                    string encodingTextName = string.Empty;
                    if (string.IsNullOrEmpty(encodingTextName) && !string.IsNullOrEmpty(response.CharacterSet))
                    {
                        encodingTextName = response.CharacterSet;
                    }

                    if (!string.IsNullOrEmpty(encodingTextName))
                    {
                        try
                        {
                            responseTextEncoder = Encoding.GetEncoding(encodingTextName);
                        }
                        catch (Exception)
                        { }
                    }

                    string contentDispositionServer = responseTextEncoder.GetString(arrRawSource);

                    // Second candidate: the system default encoding, or UTF-8 when the first
                    // candidate already used the default.
                    Encoding contentDispositionEncoder = Encoding.Default;
                    if (responseTextEncoder.Equals(Encoding.Default))
                    {
                        contentDispositionEncoder = Encoding.UTF8;
                    }

                    string contentDispositionUsing = contentDispositionEncoder.GetString(arrRawSource);

                    // When the second candidate equals the raw header text, GB2312 is tried as
                    // well and kept if it yields no '?'.
                    if (contentDispositionUsing.Equals(contentDisposition))
                    {
                        try
                        {
                            Encoding locale = Encoding.GetEncoding("GB2312");
                            if (!contentDispositionEncoder.Equals(locale))
                            {
                                string correct = locale.GetString(arrRawSource);
                                if (correct.IndexOf('?') < 0)
                                {
                                    contentDispositionUsing = correct;
                                }
                            }
                        }
                        catch
                        { }
                    }

                    Trace.WriteLine(string.Format("Content-Disposition({0}):", responseTextEncoder.WebName) + contentDispositionServer);
                    Trace.WriteLine(string.Format("Content-Disposition({0}):", contentDispositionEncoder.WebName) + contentDispositionUsing);

                    // A server decoding with replacement characters or '?' loses to the second
                    // candidate, unless that one contains '?' too.
                    if (contentDispositionServer.IndexOf('�') >= 0 || contentDispositionServer.IndexOf('?') >= 0)
                    {
                        if (contentDispositionUsing.IndexOf('?') < 0)
                        {
                            contentDispositionDecode = contentDispositionUsing;
                        }
                        else
                        {
                            contentDispositionDecode = contentDispositionServer;
                        }
                    }
                    else
                    {
                        contentDispositionDecode = contentDispositionServer;
                    }
                }
                #endregion

                string[] fileNameInfo = contentDispositionDecode.Split(';');
                foreach (string field in fileNameInfo)
                {
                    if (field.Trim().StartsWith(ContentDispositionFileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // With "attachment; filename=\"a.zip\"", the field is "
                        // filename=\"a.zip\"", so Substring(10) gives "\"a.zip\"", and trimming
                        // the quotes leaves "a.zip".
                        string fileName = field.Substring(ContentDispositionFileName.Length + 1).Trim(new char[] { '\"' }).Trim();
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            // The first non-empty name wins; the extension is replaced only when
                            // the new name has one.
                            string ext = Path.GetExtension(fileName).TrimStart(new char[] { '.' });
                            if (!string.IsNullOrEmpty(ext))
                            {
                                fileExtension = ext;
                            }

                            this.originFileName = fileName;
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// False for the two skip behaviours, which may end without a network transfer; true for
        /// every other behaviour.
        /// </summary>
        public bool IsNetworkDownlad
        {
            get
            {
                return !(existBehavior == DownloadFileExistBehavior.SimpleSkip
                    || existBehavior == DownloadFileExistBehavior.TimeSizeMatchSkip);
            }
        }
    }
}
