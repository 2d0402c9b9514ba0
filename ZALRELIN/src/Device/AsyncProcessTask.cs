/*
 * Runs an external program as an asynchronous task and captures what it writes. OnWork starts the
 * process from startInfo unless a Process was supplied. When no shell verb is set, it redirects
 * stdout and stderr and reads each on its own background thread, appending lines to buffers and
 * raising NewOutputLine for non-empty lines. It then waits according to execWait, records the exit
 * code once the process has exited, and turns a nonzero code into a failure with Win32 error
 * details. The captured stdout becomes Result. Cancel and Dispose stop the readers, and Cancel
 * also kills the process.
 */
namespace ZALRELIN.Device
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	using Microsoft.Win32.SafeHandles;
	using ZALRELIN.Common;
	using System.ComponentModel;
	using System.Diagnostics;

	public class AsyncProcessTask : AsyncTask, IAsyncReadLineTask
	{

		#region Construction
		/// <summary>
		/// Uses ExecuteWait.UntilTerminated as the wait mode.
		/// </summary>
		public AsyncProcessTask(ProcessStartInfo startInfo, SyncCompletedHandler completed, object userState)
			: this(startInfo, ExecuteWait.UntilTerminated, completed, userState)
		{
		}

		public AsyncProcessTask(ProcessStartInfo startInfo, ExecuteWait execWait, SyncCompletedHandler completed, object userState)
			: base(completed, userState)
		{
			this.startInfo = startInfo;
			this.execWait = execWait;
		}

		/// <summary>
		/// With a supplied Process, OnWork skips starting and redirection, so redirected stays
		/// false, no reader threads run and Result stays null.
		/// </summary>
		public AsyncProcessTask(Process process, ExecuteWait execWait, SyncCompletedHandler completed, object userState)
			: base(completed, userState)
		{
			this.process = process;
			this.execWait = execWait;
		}
		#endregion

		#region Protected implements

		protected override void Dispose(bool disposing)
		{
			CancelAllRead();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Readers are cancelled first, then the base cancel runs, then CloseProcess(true) kills
		/// the process if it has not exited and disposes it.
		/// </summary>
		public override void Cancel()
		{
			CancelAllRead();
			base.Cancel();

			CloseProcess(true);
		}

		#endregion

		protected ProcessStartInfo startInfo;
		private Process process;
		private string output;
		private bool handledOutput;
		private string processName;

		private bool isExited;
		private bool redirected;
		protected ExecuteWait execWait;
		/// <summary>
		/// Stays -1 until OnWork sees the process exit and reads Process.ExitCode.
		/// </summary>
		private int exitCode = -1;

		private Thread readOutputTask;
		private Thread readErrorTask;
		private System.Text.StringBuilder errorBuffer;
		private System.Text.StringBuilder outputBuffer;

		#region NewOutputLine
		/// <summary>
		/// handledOutput is set only on add, so HandledOutput stays true after every handler has
		/// been removed.
		/// </summary>
		public event AsyncTaskReadLineEventHandler NewOutputLine
		{
			add
			{
				this.newOutputLine += value;
				this.handledOutput = this.newOutputLine != null;
			}
			remove
			{
				this.newOutputLine -= value;
			}
		}

		private AsyncTaskReadLineEventHandler newOutputLine;
		#endregion

		#region Code
		/// <summary>
		/// A Verb such as runas needs UseShellExecute, and .NET redirects streams only when
		/// UseShellExecute is false, so redirection is turned on only when Verb is empty.
		/// </summary>
		private bool RedirectOutput()
		{
			bool redirected = false;
			if (string.IsNullOrEmpty(startInfo.Verb))
			{
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.RedirectStandardError = true;
				redirected = true;
			}
			return redirected;
		}

		/// <summary>
		/// Kills only when asked and the process has not been seen to exit.
		/// InvalidOperationException, raised when the process is already gone, is ignored and other
		/// errors are traced. The Process is disposed in every case.
		/// </summary>
		public void CloseProcess(bool kill)
		{
			if (this.process != null)
			{
				if (kill && !this.isExited)
				{
					try
					{
						this.process.Kill();
					}
					catch (InvalidOperationException)
					{
					}
					catch (Exception error)
					{
						Trace.WriteLine(string.Format("Kill Process {0} Error:", processName) + error.Message);
					}
				}
				this.process.Dispose();
			}
		}

		public bool WaitForInputIdle(int miliseconds)
		{
			Sleep(500);
			return true;
		}

		public bool WaitForExit(int miliseconds)
		{
			return this.process.WaitForExit(miliseconds);
		}

		/// <summary>
		/// Subclasses can override this to change how the process is launched from the prepared
		/// startInfo.
		/// </summary>
		protected virtual Process Start(ProcessStartInfo startInfo)
		{
			return Process.Start(startInfo);
		}

		protected virtual void OnExecuted()
		{
		}

		#region AsyncRead

		[DllImport("kernel32.dll")]
		static extern bool CancelIo([In] SafeFileHandle handle);

		/// <summary>
		/// Reader threads exist only when OnWork redirected the streams.
		/// </summary>
		private void CancelAllRead()
		{
			if (redirected)
			{
				CancelErrorRead();
				CancelOutputRead();
			}
		}

		private void CancelOutputRead()
		{
			// The field is cleared before the stream is touched, so a second cancel or WaitAlRead
			// will not act on the same reader again.
			Thread theThread = readOutputTask;
			if (theThread != null)
			{
				readOutputTask = null;
				FileStream baseStream = this.process.StandardOutput.BaseStream as FileStream;
				if (baseStream != null && baseStream.CanRead)
				{
					if (OSUtils.IsWindows)
					{
						// On Windows, pending I/O on the pipe handle is cancelled first, then the
						// stream is closed; the reader loop catches OperationCanceledException and
						// logs other exceptions.
						CancelIo(baseStream.SafeFileHandle);
					}
					baseStream.Close();
				}
			}
		}

		private void CancelErrorRead()
		{
			Thread theThread = readErrorTask;
			if (theThread != null)
			{
				readErrorTask = null;
				FileStream baseStream = this.process.StandardError.BaseStream as FileStream;
				if (baseStream != null && baseStream.CanRead)
				{
					if (OSUtils.IsWindows)
					{
						CancelIo(baseStream.SafeFileHandle);
					}
					baseStream.Close();
				}
			}
		}

		void BeginOutputReadLine()
		{
			Thread theThread = new Thread(DoAsyncReadOutput);
			// Background threads do not keep the application alive if a read never returns.
			theThread.IsBackground = true;
			readOutputTask = theThread;
			theThread.Start();
		}
		void BeginErrorReadLine()
		{
			Thread theThread = new Thread(DoAsyncReadError);
			theThread.IsBackground = true;
			readErrorTask = theThread;
			theThread.Start();
		}

		/// <summary>
		/// Joins each reader for up to 1000 ms so output written just before exit reaches the
		/// buffers; a reader still blocked after that is left running.
		/// </summary>
		private void WaitAlRead()
		{
			Thread theThread = readOutputTask;
			if (theThread != null)
			{
				readOutputTask = null;
				theThread.Join(1000);
			}
			theThread = readErrorTask;
			if (theThread != null)
			{
				readErrorTask = null;
				theThread.Join(1000);
			}
		}

		private void DoAsyncReadOutput()
		{
			try
			{
				StreamReader sr = this.process.StandardOutput;
				string text;
				// The loop ends when CanContinue turns false or ReadLine returns null at end of
				// stream. Each line is buffered before the event is raised.
				while (this.CanContinue && (text = sr.ReadLine()) != null)
				{
					this.outputBuffer.AppendLine(text);
					this.OnNewOutputLine(text);
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception error)
			{
				Loger.Write(error);
			}
		}
		private void DoAsyncReadError()
		{
			try
			{
				StreamReader sr = this.process.StandardError;
				string text;
				while (this.CanContinue && (text = sr.ReadLine()) != null)
				{
					this.errorBuffer.AppendLine(text);
					// Stderr lines go through the same NewOutputLine event as stdout, so handlers
					// cannot tell the two streams apart from the event alone.
					this.OnNewOutputLine(text);
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception error)
			{
				Loger.Write(error);
			}
		}
		#endregion

		protected override bool OnWork(object workUserState)
		{
			if (this.process == null)
			{
				this.errorBuffer = new System.Text.StringBuilder();
				this.outputBuffer = new System.Text.StringBuilder();
				// Must run before Start because it changes startInfo.
				this.redirected = this.RedirectOutput();
				this.processName = Path.GetFileName(startInfo.FileName);
				this.process = this.Start(startInfo);
				if (redirected)
				{
					BeginOutputReadLine();
					BeginErrorReadLine();
				}
				this.OnExecuted();
			}

			switch (this.execWait)
			{
				case ExecuteWait.UntilTerminated:
					{
						bool exited;
						do
						{
							if (this.IsCancelled || this.IsCompleted)
							{
								break;
							}
							// Polls in 100 ms steps. If the task is cancelled or completed first,
							// the loop breaks and isExited stays false.
							this.isExited = exited = this.process.WaitForExit(100);
						} while (!exited);
					}
					break;
				case ExecuteWait.UntilIdle:
					// UntilIdle waits a fixed 500 ms and does not check for exit, so isExited
					// stays false and the exit code is not read.
					this.Sleep(500);
					break;
			}


			if (this.isExited)
			{
				if (!this.IsCancelled&&!this.IsCompleted )
				{
					switch (this.execWait)
					{
						case ExecuteWait.UntilTerminated:
							// Readers are joined only after a normal exit in UntilTerminated mode;
							// a cancelled run skips the wait.
							WaitAlRead();
							break;
						default:
							break;
					}
				}
				this.exitCode = this.errorCode = this.process.ExitCode;

				// The &= keeps any earlier failure. For example, exit code 2 sets IsSuccess false
				// and makes ErrorText the Win32 message for code 2.
				this.IsSuccess &= (exitCode == 0);

				if (!this.IsSuccess)
				{
					error = new Win32Exception(errorCode);
					ErrorCode = errorCode;
					ErrorText = error.Message;
				}
			}
			else if (this.IsCancelled)
			{
				this.IsSuccess = false;
				this.CloseProcess(true);
			}

			if (this.redirected)
			{
				errorText = this.errorBuffer.ToString();
				this.output = this.outputBuffer.ToString();
			}

			// After WaitAlRead the reader fields are null and this does nothing. In the UntilIdle
			// path it closes the pipes. CloseProcess(false) then disposes the Process without
			// killing it.
			CancelAllRead();
			this.CloseProcess(false);
			return this.IsSuccess;
		}

		/// <summary>
		/// The buffers are read again after base completion, so Result includes lines appended
		/// after OnWork took its snapshot.
		/// </summary>
		protected override void OnCompleted(SyncCompletedEventArgs e)
		{
			base.OnCompleted(e);
			if (this.redirected)
			{
				errorText = this.errorBuffer.ToString();
				this.output = this.outputBuffer.ToString();
			}
		}

		private void OnNewOutputLine(string line)
		{
			// Empty lines are still buffered, but no event is raised for them.
			if (!string.IsNullOrEmpty(line))
			{
				AsyncTaskReadLineEventArgs args = new AsyncTaskReadLineEventArgs(this, null, false, AsyncState, line);
				OnNewOutputLine(args);
			}
		}

		protected virtual void OnNewOutputLine(AsyncTaskReadLineEventArgs e)
		{
			if (this.newOutputLine != null)
			{
				this.newOutputLine(this, e);
			}
		}

		public int ExitCode
		{
			get
			{
				return this.exitCode;
			}
		}

		/// <summary>
		/// Holds stdout text only; stderr text goes to errorText.
		/// </summary>
		public override object Result
		{
			get
			{
				return output;
			}
		}

		public bool HandledOutput
		{
			get
			{
				return this.handledOutput;
			}
		}
		#endregion
	}

}
