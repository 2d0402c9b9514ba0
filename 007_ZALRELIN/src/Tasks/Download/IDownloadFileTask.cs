using System;
using System.Runtime.InteropServices;
using ZALRELIN.Device;

namespace ZALRELIN.Tasks.Download
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("5E676E08-F5B0-4C6A-96CA-14C547F7AF49")]
    public interface IDownloadFileTask : ISchedulableAsyncTask
    {
        string SourceUrl { get; }
        string DestFileName { get; }
        long TotalLength { get; }
        long DownloadedLength { get; }
        int Speed { get; }
        DateTime StartTime { get; }
        TimeSpan ElapsedTime { get; }
        TimeSpan RemainingTime { get; }
    }
}
