using System;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task that runs once, on the thread pool (Start) or on the caller's thread (Run),
    /// and completes once: callbacks and events first, then the wait handle, then the scheduler.
    /// </summary>
    public class AsyncTask : AsyncResult, IAsyncTask, ISchedulableAsyncTask
    {
        protected Exception error;
        protected int errorCode;
        protected string errorText;
        protected TaskCompletedStatus status;

        private string name;
        private AsyncTaskWorkCallback workCallback;
        private object workUserState;
        private SyncCompletedHandler completed;
        private IAsyncTask parentTask;
        private IAsyncTaskScheduler scheduler;
        private object syncObject;
        private volatile AsyncTaskState state;
        private volatile bool isSuccess = true;
        private volatile bool isCancelled;
        private bool isStarted;
        private bool completing;
        private Thread completingThread;
        private bool autoStart = true;
        private Thread workThread;
        private bool completeAfterWork;

        public AsyncTask()
        {
        }

        public AsyncTask(SyncCompletedHandler completed, object userState)
        {
            this.completed = completed;
            this.userState = userState;
        }

        public AsyncTask(AsyncTaskWorkCallback workCallback, object workUserState, SyncCompletedHandler completed, object userState)
            : this(null, workCallback, workUserState, completed, userState)
        {
        }

        public AsyncTask(string name, AsyncTaskWorkCallback workCallback, object workUserState, SyncCompletedHandler completed, object userState)
            : this(completed, userState)
        {
            this.name = name;
            this.workCallback = workCallback;
            this.workUserState = workUserState;
        }

        #region Events
        public event SyncCompletedHandler Completed;
        public event CancelableProgressChangedEventHandler ProgressChanged;
        public event IProgressChangedEventHandler AsyncProgressChanged;
        public event IAsyncTaskCompletedEventHandler AsyncCompleted;
        public event EventHandler StateChanged;
        public event EventHandler Canceling;
        public event IAsyncTaskStepEventHandler StepChanged;
        /// <summary>
        /// Raised when a caller starts waiting for a task that has not started.
        /// </summary>
        public event EventHandler Waiting;
        #endregion

        #region Start, run, work
        public bool Start()
        {
            if (!BeginStart())
            {
                return false;
            }
            ThreadPool.QueueUserWorkItem(DoWork);
            return true;
        }

        public bool Run()
        {
            return Run(null);
        }

        /// <summary>
        /// Runs the task on the caller's thread; it ends cancelled when the parent task is cancelled.
        /// </summary>
        public bool Run(IAsyncTask parentTask)
        {
            this.parentTask = parentTask;
            if (BeginStart())
            {
                DoWork(null);
            }
            return IsSuccessCompleted;
        }

        /// <summary>
        /// Runs the task when the given status is a success, otherwise completes it with that status without working.
        /// </summary>
        public bool RunWithStatus(bool isSuccess, bool isCancelled, int errorCode, string errorText, Exception error)
        {
            if (isSuccess && !isCancelled)
            {
                return Run(null);
            }
            if (BeginStart())
            {
                this.errorCode = errorCode;
                this.errorText = errorText;
                this.error = error;
                this.isCancelled = isCancelled;
                DoComplete(false);
            }
            return IsSuccessCompleted;
        }

        /// <summary>
        /// Marks a task that waits to be run by its owner (a transaction).
        /// </summary>
        public void StartWaiting()
        {
            lock (invokeSyncObject)
            {
                if (isStarted || completing)
                {
                    return;
                }
            }
            SetState(AsyncTaskState.Waiting);
        }

        private bool BeginStart()
        {
            lock (invokeSyncObject)
            {
                if (isStarted || completing)
                {
                    return false;
                }
                isStarted = true;
            }
            SetState(AsyncTaskState.Starting);
            return true;
        }

        private void DoWork(object state)
        {
            bool result = false;
            workThread = Thread.CurrentThread;
            SetState(AsyncTaskState.Working);
            try
            {
                if (!IsCancelled)
                {
                    result = OnWork(workUserState);
                }
            }
            catch (Exception e)
            {
                error = e;
                Loger.Write(string.Format("AsyncTask {0} error: ", Name), e);
            }
            workThread = null;
            if (!result && !completeAfterWork)
            {
                isSuccess = false;
            }
            completeAfterWork = false;
            Complete();
        }

        protected virtual bool OnWork(object workUserState)
        {
            if (workCallback != null)
            {
                return workCallback(this, workUserState);
            }
            return IsSuccess;
        }

        /// <summary>
        /// Makes a completed task startable again.
        /// </summary>
        protected void Reset()
        {
            lock (invokeSyncObject)
            {
                isStarted = false;
                completing = false;
                isCompleted = false;
                isCancelled = false;
                isSuccess = true;
                status = TaskCompletedStatus.Unknown;
                error = null;
                errorCode = 0;
                errorText = null;
                if (resetEvent != null)
                {
                    resetEvent.Reset();
                }
            }
            SetState(AsyncTaskState.None);
        }
        #endregion

        #region Complete
        protected void DoComplete()
        {
            DoComplete(IsSuccess, null);
        }

        protected void DoComplete(bool isSuccess)
        {
            DoComplete(isSuccess, null);
        }

        /// <summary>
        /// Completes the task; called from its own work, the completion waits until the work returns.
        /// </summary>
        protected void DoComplete(bool isSuccess, Exception error)
        {
            if (error != null)
            {
                this.error = error;
            }
            if (!isSuccess)
            {
                this.isSuccess = false;
            }
            if (workThread == Thread.CurrentThread)
            {
                completeAfterWork = true;
                return;
            }
            Complete();
        }

        private void Complete()
        {
            bool completingElsewhere;
            lock (invokeSyncObject)
            {
                completingElsewhere = completing;
                if (!completing)
                {
                    completing = true;
                    completingThread = Thread.CurrentThread;
                }
            }
            if (completingElsewhere)
            {
                if (completingThread != Thread.CurrentThread) // a call from its own Completed handler cannot wait for itself
                {
                    AsyncWaitHandle.WaitOne();
                }
                return;
            }
            if (status == TaskCompletedStatus.Unknown)
            {
                status = IsCancelled ? TaskCompletedStatus.Cancelled
                    : (isSuccess ? TaskCompletedStatus.Success : TaskCompletedStatus.Failure);
            }
            if (status != TaskCompletedStatus.Success)
            {
                isSuccess = false;
            }
            SetState(AsyncTaskState.Completed);
            try
            {
                OnCompleted(new SyncCompletedEventArgs(this, (SyncResult)status, ErrorCode, ErrorText, userState));
            }
            catch (Exception e)
            {
                Loger.Write(string.Format("AsyncTask {0} completed handler error: ", Name), e);
            }
            lock (invokeSyncObject)
            {
                isCompleted = true;
                if (resetEvent != null)
                {
                    resetEvent.Set();
                }
            }
            SetState(AsyncTaskState.End);
            IAsyncTaskScheduler theScheduler = scheduler;
            if (theScheduler != null)
            {
                theScheduler.OnTaskCompleted(this);
            }
        }

        protected virtual void OnCompleted(SyncCompletedEventArgs e)
        {
            if (completed != null)
            {
                completed(this, e);
            }
            SyncCompletedHandler handler = Completed;
            if (handler != null)
            {
                handler(this, e);
            }
            IAsyncTaskCompletedEventHandler asyncHandler = AsyncCompleted;
            if (asyncHandler != null)
            {
                asyncHandler(this, new AsyncTaskCompletedEventArgs(this, userState, Result, status, ErrorCode, ErrorText, error));
            }
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Cancels the task: a task not started completes as cancelled at once, a working one when its work returns.
        /// </summary>
        public virtual void Cancel()
        {
            bool started;
            lock (invokeSyncObject)
            {
                if (isCancelled || completing)
                {
                    return;
                }
                isCancelled = true;
                started = isStarted;
            }
            OnCanceling(EventArgs.Empty);
            if (!started)
            {
                Complete();
            }
        }

        protected virtual void OnCanceling(EventArgs e)
        {
            EventHandler handler = Canceling;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Sleeps, waking early when the task is cancelled.
        /// </summary>
        protected void Sleep(int miliseconds)
        {
            int end = Environment.TickCount + miliseconds;
            int left = miliseconds;
            while (left > 0 && !IsCancelled)
            {
                Thread.Sleep(Math.Min(left, 50));
                left = end - Environment.TickCount;
            }
        }
        #endregion

        #region Wait
        public bool WaitDone()
        {
            return WaitDone(-1);
        }

        /// <summary>
        /// Waits for the task (starting it when it was never started and AutoStart is set);
        /// returns whether it completed successfully.
        /// </summary>
        public virtual bool WaitDone(int millisecondsTimeout)
        {
            if (!isCompleted)
            {
                BeginWait();
                AsyncWaitHandle.WaitOne(millisecondsTimeout);
            }
            return IsSuccessCompleted;
        }

        public IAsyncTaskCompletedEventArgs WaitResult(int millisecondsTimeout)
        {
            WaitDone(millisecondsTimeout);
            TaskCompletedStatus theStatus = isCompleted ? status : TaskCompletedStatus.Timeout;
            return new AsyncTaskCompletedEventArgs(this, userState, Result, theStatus, ErrorCode, ErrorText, error);
        }

        private void BeginWait()
        {
            bool notStarted;
            lock (invokeSyncObject)
            {
                notStarted = !isStarted && !completing;
            }
            if (notStarted)
            {
                EventHandler handler = Waiting;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
                if (autoStart && scheduler == null && state == AsyncTaskState.None)
                {
                    Start();
                }
            }
        }

        private static void BeginWait(IAsyncTask task)
        {
            AsyncTask asyncTask = task as AsyncTask;
            if (asyncTask != null)
            {
                asyncTask.BeginWait();
            }
        }

        /// <summary>
        /// Waits for another task; cancelling this task cancels the awaited one.
        /// </summary>
        public bool WaitTaskDone(IAsyncTask task)
        {
            BeginWait(task);
            while (!task.AsyncWaitHandle.WaitOne(100))
            {
                if (IsCancelled)
                {
                    task.Cancel();
                    task.AsyncWaitHandle.WaitOne(1000);
                    break;
                }
            }
            return task.IsSuccessCompleted;
        }

        public static bool WaitAll(IAsyncTask[] tasks, int millisecondsTimeout)
        {
            foreach (IAsyncTask task in tasks)
            {
                BeginWait(task);
            }
            int end = Environment.TickCount + millisecondsTimeout;
            foreach (IAsyncTask task in tasks)
            {
                int left = millisecondsTimeout < 0 ? -1 : Math.Max(0, end - Environment.TickCount);
                if (!task.AsyncWaitHandle.WaitOne(left))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first task that completes, or null when none does in time.
        /// </summary>
        public static IAsyncTask WaitAny(IAsyncTask[] tasks, int millisecondsTimeout)
        {
            if (tasks.Length == 0)
            {
                return null;
            }
            WaitHandle[] handles = new WaitHandle[tasks.Length];
            for (int i = 0; i < tasks.Length; i++)
            {
                BeginWait(tasks[i]);
                handles[i] = tasks[i].AsyncWaitHandle;
            }
            int index = WaitHandle.WaitAny(handles, millisecondsTimeout);
            return index == WaitHandle.WaitTimeout ? null : tasks[index];
        }
        #endregion

        #region Progress
        protected void OnProgress(int progressPercentage)
        {
            OnProgress(new CancelableProgressChangedEventArgs(progressPercentage, userState));
        }

        protected virtual void OnProgress(CancelableProgressChangedEventArgs e)
        {
            CancelableProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
            IProgressChangedEventHandler asyncHandler = AsyncProgressChanged;
            if (asyncHandler != null)
            {
                asyncHandler(this, e);
            }
        }

        private void SetState(AsyncTaskState newState)
        {
            if (state != newState)
            {
                state = newState;
                EventHandler handler = StateChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Scheduler
        public IAsyncTaskScheduler Scheduler
        {
            get { return scheduler; }
        }

        public bool AddToSchedule(IAsyncTaskScheduler scheduler)
        {
            lock (invokeSyncObject)
            {
                if (isStarted || completing || (this.scheduler != null && this.scheduler != scheduler))
                {
                    return false;
                }
                this.scheduler = scheduler;
                return true;
            }
        }

        public bool StartByScheduler(IAsyncTaskScheduler scheduler, bool synchronous)
        {
            if (scheduler != this.scheduler)
            {
                return false;
            }
            if (!synchronous)
            {
                return Start();
            }
            if (!BeginStart())
            {
                return false;
            }
            DoWork(null);
            return true;
        }
        #endregion

        #region Properties
        public string Name
        {
            get { return name ?? GetType().Name; }
        }

        public AsyncTaskState State
        {
            get { return state; }
        }

        public bool IsStarted
        {
            get { return isStarted; }
        }

        /// <summary>
        /// Whether waiting for a task that was never started starts it.
        /// </summary>
        public bool AutoStart
        {
            get { return autoStart; }
            set { autoStart = value; }
        }

        public bool IsSuccess
        {
            get { return isSuccess; }
            protected set { isSuccess = value; }
        }

        public bool IsSuccessCompleted
        {
            get { return isCompleted && status == TaskCompletedStatus.Success; }
        }

        public bool IsCancelled
        {
            get { return isCancelled || (parentTask != null && parentTask.IsCancelled); }
        }

        /// <summary>
        /// Whether the work should go on: not cancelled, not failed, not completed.
        /// </summary>
        public bool CanContinue
        {
            get { return isSuccess && !completing && !IsCancelled; }
        }

        public Exception Error
        {
            get { return error; }
            protected set { error = value; }
        }

        public int ErrorCode
        {
            get { return errorCode; }
            protected set { errorCode = value; }
        }

        public string ErrorText
        {
            get
            {
                if (string.IsNullOrEmpty(errorText) && error != null)
                {
                    return error.Message;
                }
                return errorText;
            }
            protected set { errorText = value; }
        }

        public object SyncObject
        {
            get { return syncObject; }
            protected set { syncObject = value; }
        }

        public virtual object Result
        {
            get { return null; }
        }
        #endregion
    }
}
