/*
 * Carries the outcome of an asynchronous task on top of the standard AsyncCompletedEventArgs data:
 * the task, its result, a TaskCompletedStatus, an error code and error text. Status drives the
 * other members. Success makes IsSuccessCompleted true and lets Result return without a check.
 * Cancelled is also passed to the base as its Cancelled flag.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
	[ComVisible(false), Guid("CA7390C7-A711-4D2D-AEA0-89067C13E788")]
	public class AsyncTaskCompletedEventArgs : AsyncCompletedEventArgs, IAsyncTaskCompletedEventArgs
	{
		public AsyncTaskCompletedEventArgs(IAsyncTask task, object userState, object result, TaskCompletedStatus status, int errorCode, string errorText, Exception error)
			: base(error, status == TaskCompletedStatus.Cancelled, userState)
		{
			this.task = task;
			this.result = result;
			this.status = status;
			this.errorCode = errorCode;
			this.errorText = errorText;
		}


		#region IAsyncTaskCompletedEventArgs 成员

		public IAsyncTask Task
		{
			get { return this.task; }
		}

		public bool IsSuccessCompleted
		{
			get { return this.status == TaskCompletedStatus.Success; }
		}

		public TaskCompletedStatus Status
		{
			get { return status; }
			// Changing Status here does not change the base Cancelled flag, which the constructor
			// set.
			protected set { status = value; }
		}

		public object ResultInternal
		{
			get { return result; }
		}

		public object Result
		{
			get
			{
				// The base check throws only when Error is set or the base Cancelled flag is true,
				// so a Failure or Timeout with no exception still returns result.
				if (status != TaskCompletedStatus.Success)
				{
					RaiseExceptionIfNecessary();
				}
				return result;
			}
		}

		public int ErrorCode
		{
			get { return errorCode; }
		}

		public string ErrorText
		{
			get
			{
				// Falls back to the exception message and then to a word for the status; Success
				// with empty text returns errorText as stored.
				if (string.IsNullOrEmpty(errorText))
				{
					if (Error != null)
					{
						return Error.Message;
					}
					else
					{
						switch (status)
						{
							case TaskCompletedStatus.Timeout: return "Timeout";
							case TaskCompletedStatus.Failure: return "Error";
							case TaskCompletedStatus.Cancelled: return "Cancelled";
						}
					}
				}
				return errorText;
			}
		}
		#endregion


		bool IAsyncTaskCompletedEventArgs.Cancelled
		{
			get
			{
				return this.Cancelled;
			}
		}

		Exception IAsyncTaskCompletedEventArgs.Error
		{
			get
			{
				return this.Error;
			}
		}

		object IAsyncTaskCompletedEventArgs.UserState
		{
			get
			{
				return this.UserState;
			}
		}

		private IAsyncTask task;
		private object result;
		private TaskCompletedStatus status;
		private int errorCode;
		private string errorText;

	}
}
