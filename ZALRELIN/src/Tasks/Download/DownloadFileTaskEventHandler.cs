/*
 * Handler for download task events, hidden from COM; its arguments expose the affected
 * IDownloadFileTask.
 */
using System.Runtime.InteropServices;
using ZALRELIN.Device;

namespace ZALRELIN.Tasks.Download
{
    [ComVisible(false)]
    public delegate void DownloadFileTaskEventHandler(object sender, IDownloadFileTaskEventArgs e);
}
