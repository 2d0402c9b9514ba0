/*
 * Runs queued tasks one after another inside its own OnWork and reports a single result. Each
 * dequeued task has its progress hooked, which is scaled into overall progress. An AsyncTask is
 * also hooked for item completion and run synchronously. Once any task has failed, later ones are
 * started with RunWithStatus carrying the failure, instead of Run. Other IAsyncTask
 * implementations are awaited through WaitTaskDone. The queue is drained as it runs, so Tasks is
 * empty afterwards.
 */
namespace ZALRELIN.Device
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	public class MultiAsyncTask : AsyncTask, IMultiAsyncTask
	{

		#region Construction
		public MultiAsyncTask(SyncCompletedHandler allComplete,  object userState)
			: base(allComplete, userState)
		{
			this.tasks = new Queue<IAsyncTask>();
		}

		public MultiAsyncTask(SyncCompletedHandler allComplete, IAsyncTaskCompletedEventHandler itemCompleted, object userState)
			: base(allComplete, userState)
		{
			this.itemTaskCompleted = itemCompleted;
			this.tasks = new Queue<IAsyncTask>();
		}

		/// <summary>
		/// allComplete1 is raised in OnCompleted before the base class handles allComplete2.
		/// </summary>
		public MultiAsyncTask(SyncCompletedHandler allComplete1, SyncCompletedHandler allComplete2, SyncItemCompletedHandler itemCompleted, object userState)
			: base(allComplete2, userState)
		{
			this.allComplete1 = allComplete1;
			this.itemCompleted = itemCompleted;
			this.tasks = new Queue<IAsyncTask>();
		}
		#endregion

		#region Public implements
		/// <summary>
		/// Null tasks are ignored.
		/// </summary>
		public void Add(IAsyncTask task)
		{
			if (task != null)
			{
				tasks.Enqueue(task);
			}
		}
		#endregion

		#region Protected implements

		protected override bool OnWork(object workUserState)
		{
			// taskCount is a snapshot of the queue size and is the divisor for overall progress.
			taskCount = tasks.Count;
			procCount = 0;
			while (tasks.Count > 0)
			{
				try
				{
					IAsyncTask task = tasks.Dequeue();
					task.AsyncProgressChanged += new IProgressChangedEventHandler(OnTaskProgressChanged);
					AsyncTask subTask = task as AsyncTask;
					if (subTask != null)
					{
						subTask.AsyncCompleted += new IAsyncTaskCompletedEventHandler(OnItemCompleted);
						if (!IsSuccess)
						{
							// The current failure state, error code, text and exception are handed
							// to the subtask instead of running it normally.
							subTask.RunWithStatus(IsSuccess, IsCancelled, ErrorCode, ErrorText, Error);
						}
						else
						{
							subTask.Run(null);
						}
						if (!subTask.IsSuccess)
						{
							this.IsSuccess = false;
							// Each failing subtask overwrites the error details, so the last
							// failure's details are kept.
							error = subTask.Error;
							errorCode = subTask.ErrorCode;
							this.ErrorText = subTask.ErrorText;
						}
					}
					else
					{
						if (!WaitTaskDone(task))
						{
							IsSuccess = false;
						}
					}
				}
				catch (Exception error)
				{
					Trace.WriteLine("MultiAsync Task Execute Error: " + error.ToString());
					this.IsSuccess = false;
					this.error = error;
				}
				procCount++;
				// Tasks added during the run push procCount past the snapshot; raising taskCount
				// keeps the progress divisor at least as large as the number processed.
				if (procCount > taskCount)
				{
					taskCount = procCount;
				}
			}
			return this.IsSuccess;
		}
		#endregion

		private int taskCount;
		private int procCount;
		private Queue<IAsyncTask> tasks;
		IAsyncTaskCompletedEventHandler itemTaskCompleted;
		SyncItemCompletedHandler itemCompleted;
		SyncCompletedHandler allComplete1;

		/// <summary>
		/// A subtask's percentage is capped at 100 and added to the finished share. For example,
		/// with 4 tasks, 1 done and the current one at 50, (100+50)/4 = 37.
		/// </summary>
		void OnTaskProgressChanged(object sender, IProgressChangedEventArgs e)
		{
			int progress = Math.Min(100, e.ProgressPercentage);
			int completed = (procCount * 100 + progress) / taskCount;
			OnProgress(completed);
		}

		/// <summary>
		/// Forwards AsyncTask completion to the itemCompleted handler passed to the constructor;
		/// the SyncItemCompletedEventArgs overload below serves the other handler type.
		/// </summary>
		protected virtual void OnItemCompleted(object sender, IAsyncTaskCompletedEventArgs e)
		{
			if (itemTaskCompleted != null)
			{
				itemTaskCompleted(sender, e);
			}
		}

		protected virtual void OnItemCompleted(object sender, SyncItemCompletedEventArgs e)
		{
			if (itemCompleted != null)
			{
				itemCompleted(sender, e);
			}
		}

		protected override void OnCompleted(SyncCompletedEventArgs e)
		{
			if (allComplete1 != null)
			{
				allComplete1(this, e);
			}
			base.OnCompleted(e);
		}
		/// <summary>
		/// Returns a copy of what is still queued, which is empty once OnWork has finished.
		/// </summary>
		public IAsyncTask[] Tasks
		{
			get
			{
				return tasks.ToArray();
			}
		}

	}
}
