using System;

namespace GALTENEX.Optimization.Tasks
{
    /// <summary>
    /// A command task: Execute runs OnExecute, which reports through the ISEProgress members
    /// and ends the task with FireComplete (once) and the result in SyncResult.
    /// </summary>
    public abstract class SEAsyncExecuteTask : SEBaseAsyncTask, ISECmdAsyncTask
    {
        private readonly object owner;

        /// <param name="owner">the sender of the completed callback (the task itself when null)</param>
        protected SEAsyncExecuteTask(object owner, object userState, SESyncCompletedHandler completed)
            : base(completed, userState)
        {
            this.owner = owner;
        }

        public event EventHandler Complete;

        public event EventHandler Executed;

        public event EventHandler Executing;

        protected abstract void OnExecute();

        public void Execute()
        {
            Raise(Executing);

            try
            {
                OnExecute();
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, GetType().Name);
                errorText = ex.Message;
                syncResult = SESyncResult.Failed;
                FireComplete();
            }

            Raise(Executed);
        }

        public virtual void FireComplete()
        {
            if (!MarkCompleted()) return;

            OnComplete(EventArgs.Empty);
        }

        /// <summary>
        /// Ends the task as Success or Failed.
        /// </summary>
        public void FireComplete(bool success)
        {
            syncResult = success ? SESyncResult.Success : SESyncResult.Failed;
            FireComplete();
        }

        protected virtual void OnComplete(EventArgs e)
        {
            try
            {
                Raise(Complete);
            }
            finally
            {
                RaiseCompleted();
            }
        }

        /// <summary>
        /// Reports the progress; true when the user aborted (the result is then Cancelled).
        /// </summary>
        public bool Async(int percent)
        {
            OnProgress(percent);

            if (!UserAbort) return false;

            syncResult = SESyncResult.Cancelled;
            return true;
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected override object CompletedSender
        {
            get { return owner ?? this; }
        }

        public bool UserAbort
        {
            get { return IsCancelled; }
        }

        public SESyncResult SyncResult
        {
            get { return syncResult; }
            set { syncResult = value; }
        }

        public new string ErrorText
        {
            get { return errorText; }
            set { errorText = value; }
        }

        public new int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }
    }
}
