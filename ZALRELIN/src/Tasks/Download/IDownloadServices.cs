/*
 * Download service: a task collection, a settable parallel-task limit, and events for tasks added
 * or removed.
 */
namespace ZALRELIN.Tasks.Download
{
    public interface IDownloadServices
    {
        IDownloadFileTaskCollection Tasks { get; }
        int MaxParallelTaskCount { get; set; }

        event DownloadFileTaskEventHandler TaskAdded;
        event DownloadFileTaskEventHandler TaskRemoved;
    }
}
