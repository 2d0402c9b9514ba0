/*
 * Reports a line read by an AsyncTask; Result throws through the base check whenever an error was
 * given or the read was cancelled.
 */
using System;
using System.ComponentModel;

namespace ZALRELIN.Device
{
	public class AsyncTaskReadLineEventArgs : AsyncCompletedEventArgs
	{
		private AsyncTask task;
		private string result;

		public AsyncTaskReadLineEventArgs(AsyncTask task, Exception error, bool cancelled, object userState, string result)
			: base(error, cancelled, userState)
		{
			this.task = task;
			this.result = result;
		}

		public AsyncTask Task
		{
			get { return task; }
		}

		public string Result
		{
			get
			{
				RaiseExceptionIfNecessary();
				return result;
			}
		}
	}

}
