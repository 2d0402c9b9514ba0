/*
 * Runs as an AsyncTask that waits on a process handle in the way chosen by ExecuteWait, and closes
 * the handle after base disposal.
 */
namespace ZALRELIN.Tasks
{
	using System.ComponentModel;
	using ZALRELIN.Device;
	using ZALRELIN.Common;

	public class ProcessWaitTask : AsyncTask
	{
		public ProcessWaitTask(ProcessWaitHandle process, ExecuteWait wait)
		{
			this.process = process;
			this.wait = wait;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			process.Close();
		}


		protected override bool OnWork(object workUserState)
		{
			switch (this.wait)
			{
				case ExecuteWait.UntilTerminated:
					this.process.WaitForExit();
					int exitCode = this.process.ExitCode;
					// A nonzero exit code counts as failure and is also read as a Win32 error code
					// to get the message text.
					if (exitCode != 0)
					{
						error = new Win32Exception(exitCode);
						ErrorCode = exitCode;
						ErrorText = error.Message;
					}
					return exitCode == 0;
				case ExecuteWait.UntilIdle:
					return this.process.WaitForInputIdle();
				default:
					return this.process != null;
			}
		}

		private ProcessWaitHandle process;
		private ExecuteWait wait;
	}

}
