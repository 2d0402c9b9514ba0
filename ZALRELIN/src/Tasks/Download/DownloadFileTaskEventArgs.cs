/*
 * Event data that only hands a download file task to handlers, set once at construction.
 */
namespace ZALRELIN.Tasks.Download
{
	using ZALRELIN.Device;

	public class DownloadFileTaskEventArgs : IDownloadFileTaskEventArgs
	{
		public DownloadFileTaskEventArgs( IDownloadFileTask task)
		{
			this.task = task;
		}

		private IDownloadFileTask task;

		public IDownloadFileTask Task
		{
			get { return task; }
		}

	}
}
