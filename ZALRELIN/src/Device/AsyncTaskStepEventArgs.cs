/*
 * Describes one named step of a parent task execution, built on completed-task arguments so a step
 * can carry status and error details. Handlers can attach a UserValue, mark the step Handled, or
 * set Cancel, which also turns Status to Cancelled.
 */
namespace ZALRELIN.Device
{
	public class AsyncTaskStepEventArgs : AsyncTaskCompletedEventArgs, IAsyncTaskStepEventArgs, ICancelEventArgs
	{
		/// <summary>
		/// Used when only a status is known: there is no user state, result or exception, and the
		/// error code is zero.
		/// </summary>
		public AsyncTaskStepEventArgs(IAsyncTaskExecution parentTask, IAsyncTask stepTask, string stepName, TaskStep stepValue, string valueName, TaskCompletedStatus status)
			: base(stepTask, null, null, status, 0, string.Empty, null)
		{
            this.parentTask = parentTask;
			this.stepName = stepName;
			this.stepValue = stepValue;
			this.valueName = valueName;
		}

		/// <summary>
		/// Copies user state, status, error code, text and exception from a finished sub-task, but
		/// leaves Result null.
		/// </summary>
		public AsyncTaskStepEventArgs(IAsyncTaskExecution parentTask, IAsyncTask stepTask, string stepName, TaskStep stepValue, string valueName, IAsyncTaskCompletedEventArgs completedArgs)
			: base(stepTask, completedArgs.UserState, null, completedArgs.Status, completedArgs.ErrorCode, completedArgs.ErrorText, completedArgs.Error)
		{
			this.parentTask = parentTask;
			this.stepName = stepName;
			this.stepValue = stepValue;
			this.valueName = valueName;
		}
		public static bool Equals(IAsyncTaskStepEventArgs a, IAsyncTaskStepEventArgs b)
		{
			// Two nulls compare unequal here. ErrorCode, ParentTask, Cancel and Handled are not
			// compared, and UserValue is compared as object, so by reference.
			if (a != null && b != null)
			{
				if (object.ReferenceEquals(a, b))
				{
					return true;
				}
				else
				{
					return  ( a.Name == b.Name
						&& a.Value == b.Value
						&& a.ValueName == b.ValueName
						&& a.UserValue == b.UserValue
						&& a.Status == b.Status);
				}
			}
			return false;
		}

		public IAsyncTaskExecution ParentTask
		{
			get { return parentTask; }
		}

		public string Name
		{
			get { return stepName; }
		}

		public TaskStep Value
		{
			get { return stepValue; }
		}

		public string ValueName
		{
			get { return valueName; }
		}

		public object UserValue
		{
			get { return userValue; }
			set { userValue = value; }
		}

		public bool Cancel
		{
			get { return cancel; }
			// Setting it back to false leaves Status as Cancelled.
			set { cancel = value; if (value) { this.Status = TaskCompletedStatus.Cancelled; } }
		}

		public bool Handled
		{
			get { return handled; }
			set { handled = value; }
		}

		private IAsyncTaskExecution parentTask;
		private string stepName;
		private TaskStep stepValue;
		private string valueName;
		private object userValue;
		private bool cancel;
		private bool handled;

	}
}
