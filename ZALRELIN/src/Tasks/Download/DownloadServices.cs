/*
 * Shares one download service through Instance, which holds a task collection and a scheduler that
 * runs up to five tasks at once. The collection is built with a reference to the service. OnAdding
 * and OnRemoving move a task into or out of the scheduler and then raise TaskAdded or TaskRemoved.
 * MaxParallelTaskCount reads and writes the scheduler's limit directly.
 */
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace ZALRELIN.Tasks.Download
{
   public class DownloadServices:IDownloadServices
    {
       #region Save Instance

       /// <summary>
       /// The instance is created when the type is first initialized. The public constructor still
       /// allows other instances, each with its own scheduler and collection.
       /// </summary>
       public static readonly DownloadServices Instance = new DownloadServices();
       #endregion

       private DownloadFileTaskCollection tasks;
        private IParallelAsyncTaskScheduler scheduler;

        #region Constructors

        public DownloadServices()
        {
            scheduler = new AsyncTaskParallelScheduler(5);
            tasks = new DownloadFileTaskCollection(this);
        }

        #endregion

        #region Internal
        public void OnAdding(IDownloadFileTask item)
        {
            // The task is scheduled before TaskAdded fires, so handlers already see it in the
            // scheduler.
            this.scheduler.Add(item);
            OnTaskAdded(this, new DownloadFileTaskEventArgs(item));
        }

        public void OnRemoving(IDownloadFileTask item)
        {
            // The task leaves the scheduler before TaskRemoved is raised.
            this.scheduler.Remove(item);
            OnTaskRemoved(this,  new DownloadFileTaskEventArgs(item));
        }

        #endregion

        #region IDownloadServices Members

        protected void OnTaskAdded(object sender, IDownloadFileTaskEventArgs e)
        {
            // The delegate is copied first so that an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            DownloadFileTaskEventHandler handler = this.TaskAdded;
            if (handler != null) { handler(sender, e); }
        }
        protected virtual void OnTaskRemoved(object sender, IDownloadFileTaskEventArgs e)
        {
            DownloadFileTaskEventHandler handler = this.TaskRemoved;
            if (handler != null) { handler(sender, e); }
        }

        public event DownloadFileTaskEventHandler TaskAdded;
        public event DownloadFileTaskEventHandler TaskRemoved;
        public int MaxParallelTaskCount
        {
            get
            {
                return scheduler.MaxParallelTaskCount;
            }
            set
            {
                // No range check is done here, so any value goes straight to the scheduler.
                scheduler.MaxParallelTaskCount = value;
            }
        }
        public IDownloadFileTaskCollection Tasks
        {
            get
            {
                return tasks;
            }
        }

        public IParallelAsyncTaskScheduler Scheduler
        {
            get { return scheduler; }
        }
        #endregion
    }
}
