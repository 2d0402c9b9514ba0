using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Starts added tasks on the thread pool, at most MaxParallelTaskCount at a time, in the order added.
    /// </summary>
    public class AsyncTaskParallelScheduler : IParallelAsyncTaskScheduler
    {
        private object syncRoot = new object();
        private List<ISchedulableAsyncTask> waitingTasks = new List<ISchedulableAsyncTask>();
        private List<ISchedulableAsyncTask> workingTasks = new List<ISchedulableAsyncTask>();
        private int maxParallelTaskCount;
        private int suspendCount;

        public AsyncTaskParallelScheduler(int maxParallelTaskCount)
        {
            this.maxParallelTaskCount = maxParallelTaskCount;
        }

        public int MaxParallelTaskCount
        {
            get { return maxParallelTaskCount; }
            set
            {
                maxParallelTaskCount = value;
                StartSchedule(false);
            }
        }

        public bool Add(ISchedulableAsyncTask task)
        {
            if (task.IsCancelled)
            {
                return false;
            }
            lock (syncRoot)
            {
                if (!task.AddToSchedule(this))
                {
                    return false;
                }
                waitingTasks.Add(task);
            }
            StartSchedule(false);
            return true;
        }

        public bool Remove(ISchedulableAsyncTask task)
        {
            lock (syncRoot)
            {
                return waitingTasks.Remove(task);
            }
        }

        public void Clear()
        {
            ISchedulableAsyncTask[] working;
            lock (syncRoot)
            {
                waitingTasks.Clear();
                working = workingTasks.ToArray();
            }
            foreach (ISchedulableAsyncTask task in working)
            {
                task.Cancel();
            }
        }

        public void Suspend()
        {
            lock (syncRoot)
            {
                suspendCount++;
            }
        }

        public bool Resume()
        {
            lock (syncRoot)
            {
                suspendCount--;
            }
            return StartSchedule(false);
        }

        public bool Start(ISchedulableAsyncTask task)
        {
            return Add(task);
        }

        /// <summary>
        /// Starts waiting tasks while there is room; the tasks always run on the thread pool.
        /// </summary>
        public bool StartSchedule(bool synchronous)
        {
            List<ISchedulableAsyncTask> starting = new List<ISchedulableAsyncTask>();
            lock (syncRoot)
            {
                while (suspendCount == 0 && waitingTasks.Count > 0 && workingTasks.Count < maxParallelTaskCount)
                {
                    ISchedulableAsyncTask task = waitingTasks[0];
                    waitingTasks.RemoveAt(0);
                    if (!task.IsCancelled)
                    {
                        workingTasks.Add(task);
                        starting.Add(task);
                    }
                }
            }
            foreach (ISchedulableAsyncTask task in starting)
            {
                if (!task.StartByScheduler(this, false))
                {
                    OnTaskCompleted(task);
                }
            }
            return starting.Count > 0;
        }

        public void OnTaskCompleted(ISchedulableAsyncTask task)
        {
            lock (syncRoot)
            {
                workingTasks.Remove(task);
            }
            StartSchedule(false);
        }
    }
}
