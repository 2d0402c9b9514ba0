/*
 * Runs scheduled tasks one at a time in FIFO order. Add enqueues a task under syncRoot if the task
 * is not cancelled and accepts the scheduler through AddToSchedule. StartSchedule either drains
 * the queue on the calling thread or queues one thread-pool work item. The starting flag keeps a
 * second work item from being queued while one is pending, and isScheduling keeps a second drain
 * loop from running. Each task runs outside the lock with workingTask set, so Clear, CancelWorking
 * and Find can reach it. Suspend and Resume count nested suspensions, and scheduling starts only
 * when the count is zero.
 */
namespace ZALRELIN.Device
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	public class SingleAsyncTaskScheduler : IAsyncTaskScheduler
	{
		#region Construction
		public SingleAsyncTaskScheduler()
		{
		}
		#endregion



		#region IAsyncTaskSchedule 成员
		private object syncRoot = new object();
		private Queue<ISchedulableAsyncTask> taskQueue;
		private ISchedulableAsyncTask workingTask;
		/// <summary>
		/// These flags are read and written without the lock across threads, hence volatile.
		/// </summary>
		private volatile int suspendCount;
		private volatile bool isScheduling;
		private volatile bool starting;
		public void Clear()
		{
			lock (syncRoot)
			{
				if (taskQueue != null && taskQueue.Count > 0)
				{
					taskQueue.Clear();
				}
				if (workingTask != null)
				{
					workingTask.Cancel();
				}
			}
		}

		public void Suspend()
		{
			// Each Suspend needs a matching Resume. The count is checked only when a drain starts,
			// so a drain already running carries on.
			suspendCount++;
		}

		/// <summary>
		/// Returns true only when the count drops to zero and the queue is non-empty.
		/// </summary>
		public bool Resume()
		{
			suspendCount--;
			if (suspendCount == 0)
			{
				return StartSchedule(false);
			}
			return false;
		}

		public void CancelWorking()
		{
			lock (syncRoot)
			{
				if (workingTask != null)
				{
					workingTask.Cancel();
				}
			}
		}

		public bool Add(ISchedulableAsyncTask task)
		{
			bool result = false;
			if (!task.IsCancelled)
			{
				lock (syncRoot)
				{
					// The task may decline to be scheduled; the queue is created on first use.
					if (task.AddToSchedule(this))
					{
						if (taskQueue == null)
						{
							taskQueue = new Queue<ISchedulableAsyncTask>();
						}
						taskQueue.Enqueue(task);
						result = true;
					}
				}
			}
			return result;
		}

		public bool Remove(ISchedulableAsyncTask task)
		{
			bool result = false;
			lock (syncRoot)
			{
				if (taskQueue != null && taskQueue.Count > 0)
				{
					// The queue is rebuilt without every entry that is the same instance. The
					// result is true if at least one entry was removed. A running task is not
					// affected.
					ISchedulableAsyncTask[] old = taskQueue.ToArray();
					taskQueue.Clear();
					foreach (ISchedulableAsyncTask t in old)
					{
						if (t != task)
						{
							taskQueue.Enqueue(t);
						}
					}
					result = (old.Length > taskQueue.Count);
				}
			}
			return result;
		}

		public T Find<T>(Predicate<T> pred) where T : class, ISchedulableAsyncTask
		{
			lock (syncRoot)
			{
				// The running task is checked first, then the queued tasks in order; the first
				// match is returned.
				T item = workingTask as T;
				if (item != null && pred(item))
				{
					return item;
				}

				if (taskQueue != null)
				{
					foreach (ISchedulableAsyncTask t in taskQueue)
					{
						item = t as T;
						if (item != null && pred(item))
						{
							return item;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns true even while suspended; the task then waits in the queue until Resume.
		/// </summary>
		public bool Start(ISchedulableAsyncTask task)
		{
			bool result = Add(task);
			if (result)
			{
				if(suspendCount == 0)
				{
					StartSchedule(false);
				}
			}
			return result;
		}


		private void AsyncStartSchedule(bool synchronous)
		{
			if (!starting)
			{
				starting = true;
				ThreadPool.QueueUserWorkItem(DoStartSchedule, synchronous);
			}
		}

		private void DoStartSchedule(object state)
		{
			// Cleared first so a later request can queue a new work item.
			starting = false;

			// Returns at once if a drain is already active; that drain keeps looping until the
			// queue is empty, so it also picks up newly added tasks.
			if (isScheduling || suspendCount != 0)
			{
				return;
			}

			isScheduling = true;
			try
			{
				while (true)
				{
					ISchedulableAsyncTask task = null;
					lock (syncRoot)
					{
						if (taskQueue != null && taskQueue.Count > 0)
						{
							task = taskQueue.Dequeue();
						}
						else
						{
							break;
						}
					}
					// Tasks cancelled while queued are dropped without running.
					if (task != null && !task.IsCancelled)
					{
						workingTask = task;
						// Runs outside the lock, so Add, Remove and Clear are not blocked while a
						// task executes.
						task.StartByScheduler(this, true);
                        workingTask = null;
					}
				}
			}
			finally
			{
				isScheduling = false;
			}
		}

		public bool StartSchedule(bool synchronous)
		{
			// Reads the queue without the lock. The result is false when nothing is queued and
			// nothing is started.
			bool result = taskQueue != null && taskQueue.Count > 0;
			if (result)
			{
				if (synchronous)
				{
					DoStartSchedule(null);
				}else
				{
					AsyncStartSchedule(synchronous);
				}
			}
			return result;
		}

		/// <summary>
		/// Ignores the task argument and drains on the caller's thread; it returns at once if
		/// another drain is active or the scheduler is suspended.
		/// </summary>
		public void OnTaskCompleted(ISchedulableAsyncTask task)
		{
			DoStartSchedule(null);
		}

		#endregion

	}
}
