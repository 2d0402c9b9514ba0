using System.Collections;

namespace ZALRELIN.Tasks.Download
{
    public interface IDownloadFileTaskCollection : ICollection
    {
        IDownloadFileTask Add(string folder, string fileName, string sourceUrl, string pageUrl, DownloadFileExistBehavior existBehavior, object userState);
        void Remove(IDownloadFileTask task);
        void Clear();

        IDownloadFileTask this[int index] { get; }
    }
}
