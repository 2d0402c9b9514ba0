/*
 * Event data carrying the download task that an event concerns.
 */
namespace ZALRELIN.Tasks.Download
{
    public interface IDownloadFileTaskEventArgs
    {
        IDownloadFileTask Task { get; }
    }
}
