/*
 * Waits on a set of tasks that run independently and takes its own outcome from theirs. In All
 * mode it waits for every task and fails if any did not complete successfully. In the other modes
 * the first task to finish decides. If oneTask is set, OneSuccess also requires that the finisher
 * be oneTask, and OneFailure requires that it not be. On success the finisher's result is copied;
 * on failure its error details are copied. Disposing cancels every task.
 */
namespace ZALRELIN.Device
{
	using System.Collections.Generic;

	public class ParallelAsyncTask : AsyncTask, IMultiAsyncTask
	{
		public enum ParallelResult
		{
			/// <summary>
			/// 必须全部执行成功
			/// </summary>
			All,
			/// <summary>
			/// 其中一个操作成功
			/// </summary>
			OneSuccess,
			/// <summary>
			/// 其中一个操作失败
			/// </summary>
			OneFailure,
		}

		#region Construction
		/// <summary>
		/// A null tasks array yields an empty list. oneTask may be null, in which case only the
		/// finisher's own success counts.
		/// </summary>
		public ParallelAsyncTask(IAsyncTask[] tasks, ParallelResult parallelResult, IAsyncTask oneTask, SyncCompletedHandler completed, object userState)
			: base(completed, userState)
		{
			if (tasks != null)
			{
				this.tasks = new List<IAsyncTask>(tasks);
			}
			else
			{
				this.tasks = new List<IAsyncTask>();
			}
			this.parallelResult = parallelResult;
			this.oneTask = oneTask;
		}

		/// <summary>
		/// Every task is cancelled. The list is then set to null, so Tasks returns null afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			foreach (IAsyncTask task in tasks)
			{
				task.Cancel();
			}
			tasks = null;
			base.Dispose(disposing);
		}
		#endregion

		#region Public implements
		public void Add(IAsyncTask task)
		{
			tasks.Add(task);
		}
		#endregion

		#region Protected implements

		protected override bool OnWork(object workUserState)
		{
			return WaitDone();
		}

		/// <summary>
		/// In All mode, a timeout leaves the task uncompleted. In the other modes, no finisher
		/// within the timeout also leaves it pending, except with -1, where it completes as failed.
		/// </summary>
		public override bool WaitDone(int millisecondsTimeout)
		{
			if (parallelResult == ParallelResult.All)
			{
				if (WaitAll(tasks.ToArray(), millisecondsTimeout))
				{
					this.tasks.ForEach(task=>
					{
						if (!task.IsSuccessCompleted) this.IsSuccess = false;
					});
					this.DoComplete();
				}
			}
			else
			{
				IAsyncTask relTask = WaitAny(tasks.ToArray(), millisecondsTimeout);
				if (relTask != null)
				{
					resultTask = relTask;
					bool success = relTask.IsSuccessCompleted;
					if (oneTask != null)
					{
						if(parallelResult ==ParallelResult.OneSuccess)
						{
							// Example: in OneSuccess mode with oneTask B, if A finishes first and
							// succeeds, success becomes false and A's error details are copied.
							success &= relTask == oneTask;
						}else{
							success &= relTask != oneTask;
						}
					}

					if (relTask != null)
					{
						// Blocks until the finishing task's completion args are available.
						IAsyncTaskCompletedEventArgs args = relTask.WaitResult(-1);
						if (!success)
						{
							if (args != null)
							{
								errorText = args.ErrorText;
								errorCode = args.ErrorCode;
								error = args.Error;
							}
						}
						else if(!args.Cancelled)
						{
							// The result is copied only on success and when the finisher was not
							// cancelled.
							taskResult = args.Result;
						}
					}
					DoComplete(success);
				}else if(millisecondsTimeout == -1){
					DoComplete(false);
				}
			}
			return this.IsSuccessCompleted;
		}

		private IAsyncTask resultTask;
		private object taskResult;
		/// <summary>
		/// Once a finisher was chosen, this returns taskResult, which stays null after a failure,
		/// instead of the base result.
		/// </summary>
		public override object Result
		{
			get
			{
				if (resultTask != null)
				{
					return taskResult;
				}
				return base.Result;
			}
		}
		#endregion


		private List<IAsyncTask> tasks;
		private ParallelResult parallelResult;
		IAsyncTask oneTask;

		/// <summary>
		/// Returns the live list; the interface property below returns a copy.
		/// </summary>
		public IList<IAsyncTask> Tasks
		{
			get
			{
				return tasks;
			}
		}

		IAsyncTask[] IMultiAsyncTask.Tasks
		{
			get
			{
				return tasks.ToArray();
			}
		}
	}
}
