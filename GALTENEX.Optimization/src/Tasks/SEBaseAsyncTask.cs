using System;
using System.ComponentModel;
using System.Threading;

namespace GALTENEX.Optimization.Tasks
{
    /// <summary>
    /// Base of the GALTENEX tasks: progress, cancel flag, completion (once) and waiting.
    /// </summary>
    public abstract class SEBaseAsyncTask : ISEAsyncTask2
    {
        private readonly object syncRoot = new object();
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private readonly object userState;
        private bool completed;
        private bool cancelled;
        private bool disposed;
        private int progressPercentage;
        private Exception error;

        protected SESyncCompletedHandler complete;
        protected SESyncResult syncResult;
        protected string errorText;
        protected int errorCode;
        protected bool synchronous;

        protected SEBaseAsyncTask(SESyncCompletedHandler completed, object userState)
        {
            this.complete = completed;
            this.userState = userState;
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public event EventHandler Canceling;

        public event SESyncCompletedHandler Completed;

        public virtual void Cancel()
        {
            lock (syncRoot)
            {
                if (completed || cancelled) return;
                cancelled = true;
            }

            var canceling = Canceling;
            if (canceling != null) canceling(this, EventArgs.Empty);
        }

        public void OnProgress(int percent)
        {
            OnProgress(percent, userState);
        }

        protected void OnProgress(int percent, object state)
        {
            progressPercentage = percent;

            var changed = ProgressChanged;
            if (changed != null) changed(this, new ProgressChangedEventArgs(percent, state));
        }

        /// <summary>
        /// Completes the task once: Success or Failed, Cancelled when it was cancelled.
        /// </summary>
        protected void DoComplete(bool success, Exception error)
        {
            if (!MarkCompleted()) return;

            this.error = error;
            if (error != null && string.IsNullOrEmpty(errorText)) errorText = error.Message;
            syncResult = cancelled ? SESyncResult.Cancelled : (success ? SESyncResult.Success : SESyncResult.Failed);

            RaiseCompleted();
        }

        /// <summary>
        /// Marks the task completed; false when it already was.
        /// </summary>
        protected bool MarkCompleted()
        {
            lock (syncRoot)
            {
                if (completed) return false;
                completed = true;
                return true;
            }
        }

        /// <summary>
        /// Calls OnCompleted with the current result, then releases the waiters.
        /// </summary>
        protected void RaiseCompleted()
        {
            try
            {
                OnCompleted(new SESyncCompletedEventArgs(userState, syncResult, errorCode, errorText));
            }
            finally
            {
                done.Set();
            }
        }

        protected virtual void OnCompleted(SESyncCompletedEventArgs e)
        {
            var handler = complete;
            if (handler != null) handler(CompletedSender, e);

            var completedEvent = Completed;
            if (completedEvent != null) completedEvent(CompletedSender, e);
        }

        protected virtual object CompletedSender
        {
            get { return this; }
        }

        public bool WaitDone()
        {
            return WaitDone(Timeout.Infinite);
        }

        public virtual bool WaitDone(int millisecondsTimeout)
        {
            return done.WaitOne(millisecondsTimeout);
        }

        public object WaitResult(int millisecondsTimeout)
        {
            return WaitDone(millisecondsTimeout) ? Result : null;
        }

        public virtual object Result
        {
            get { return null; }
        }

        public bool IsCompleted
        {
            get { return completed; }
        }

        public bool IsCancelled
        {
            get { return cancelled; }
        }

        public bool IsSuccess
        {
            get { return !cancelled && error == null && syncResult != SESyncResult.Failed; }
        }

        public bool IsSuccessCompleted
        {
            get { return completed && syncResult == SESyncResult.Success; }
        }

        public bool Synchronous
        {
            get { return synchronous; }
        }

        public bool CompletedSynchronously
        {
            get { return synchronous; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return done; }
        }

        public object AsyncState
        {
            get { return userState; }
        }

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        public int ProgressPercentage
        {
            get { return progressPercentage; }
        }

        public Exception Error
        {
            get { return error; }
        }

        public int ErrorCode
        {
            get { return errorCode; }
        }

        public string ErrorText
        {
            get { return errorText; }
            protected set { errorText = value; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed && done.WaitOne(0))
            {
                disposed = true;
                done.Close();
            }
        }
    }
}
