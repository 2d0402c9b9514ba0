namespace GALTENEX.Optimization.Tasks
{
    /// <summary>
    /// A command task made of TotalTasks steps: each step ends with one FireComplete; the task
    /// completes at the last one, or at the first that leaves SyncResult Failed or Cancelled.
    /// </summary>
    public abstract class SEAsyncExecuteNewTask : SEAsyncExecuteTask
    {
        private int totalTasks;
        private int completedTasks;

        protected SEAsyncExecuteNewTask(bool synchronous, object userState, SESyncCompletedHandler completed)
            : base(null, userState, completed)
        {
            this.synchronous = synchronous;
        }

        public override void FireComplete()
        {
            lock (SyncRoot)
            {
                completedTasks++;
                if (completedTasks < totalTasks && syncResult != SESyncResult.Failed && syncResult != SESyncResult.Cancelled)
                    return;
            }

            base.FireComplete();
        }

        protected int TotalTasks
        {
            get { return totalTasks; }
            set { totalTasks = value; }
        }
    }
}
