/*
 * Collects asynchronous tasks in a queue and runs them as one batch when a commit happens at
 * nesting level zero. Begin raises the level, and each queued task remembers the level it was
 * added at, so Rollback can drop the tasks of the innermost level. A commit moves the whole
 * pending queue into a batch on commitingQueue and starts a single commit task. Its worker raises
 * Commiting, runs every task in the batch with the resulting status, raises Commited, and then
 * runs any waiter handed out while a transaction was open. Delayed commits coalesce several
 * AddTaskDelayCommit calls into one commit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    public class Transaction
    {
        #region Structs...

        /// <summary>
        /// Queue entry that pairs a task with the transaction level that was current when AddTask
        /// enqueued it; ClearTask(int) uses this level to decide what to keep.
        /// </summary>
        private class Task
        {
            public int level;
            public AsyncTask task;

            public Task(int level, AsyncTask task)
            {
                this.level = level;
                this.task = task;
            }
        }

        /// <summary>
        /// One batch handed from StartCommit to CommitWorker: the snapshot of pending entries plus
        /// the waiter, if any, that must run once this batch has finished.
        /// </summary>
        private class CommitTask
        {
            public Queue queue;
            public AsyncTask waitCommitTask;

            public CommitTask(Queue queue, AsyncTask waitCommitTask)
            {
                this.queue = queue;
                this.waitCommitTask = waitCommitTask;
            }
        }
        #endregion

        /// <summary>
        /// Lock for level, commitTask and commitTimer; StartCommit and ClearTask(int), when reached
        /// from Commit or Rollback, take queue.SyncRoot while holding it, so that nesting order has
        /// to be kept.
        /// </summary>
        private object syncRoot = new object();
        /// <summary>
        /// Separate lock for commitingTasks, so CommitingTaskCount never waits on syncRoot while a
        /// batch runs.
        /// </summary>
        private object commitingSyncObject = new object();
        /// <summary>
        /// Transaction nesting depth; WaitCommit only reaches DoCommit when it is 0, otherwise
        /// callers get a deferred waiter.
        /// </summary>
        private int level;
        private Queue queue;
        /// <summary>
        /// Batches waiting for CommitWorker, created lazily by StartCommit; each worker run
        /// dequeues exactly one batch.
        /// </summary>
        private Queue commitingQueue;
        /// <summary>
        /// Snapshot of the batch currently being run, or null between batches; read by the
        /// CommitingTasks members.
        /// </summary>
        private object[] commitingTasks;
        /// <summary>
        /// Waiter handed out by WaitCommit while level is above 0; it is created with AutoStart off
        /// and only runs when the next batch finishes or a commit finds nothing to do.
        /// </summary>
        private AsyncTask waitCommitTask;
        private Timer commitTimer;
        private AsyncTask commitTask;
        private bool isDelayCommiting;
        /// <summary>
        /// Used by AddTaskDelayCommit when there is no SynchronizationContext; reset to null when
        /// the delayed DoCommit runs.
        /// </summary>
        private DelayExecutionHelper delayExecutionHelper;
        /// <summary>
        /// Raised by CommitWorker before a batch runs; its return value, the last handler's when
        /// several are attached, is passed to each task of the batch as its commit status.
        /// </summary>
        public event AsyncTaskWorkCallback Commiting;
        public event AsyncTaskWorkCallback Commited;
        
        public Transaction()
        {
            this.queue = new Queue();
        }

        #region 控制...
        /// <summary>
        /// 开始事务。
        /// </summary>
        /// <returns></returns>
        public int Begin()
        {
            // Returns the new depth, for example 1 for the first Begin and 2 for a nested one.
            lock (this.syncRoot)
            {
                this.level++;
                return this.level;
            }
        }
        /// <summary>
        /// 放弃上一级已提交的任务。
        /// </summary>
        public void Rollback()
        {
            // Cancels a running or scheduled commit and any pending waiter before dropping queued
            // tasks; each field is read once into a local so a concurrent reset to null cannot
            // break the check.
            AsyncTask task = this.commitTask;
            if (task != null)
            {
                task.Cancel();
            }
            task = this.waitCommitTask;
            if (task != null)
            {
                task.Cancel();
            }

            lock (this.syncRoot)
            {
                // Removes entries queued at the current level or deeper, plus everything after the
                // first such entry, then leaves that level.
                this.ClearTask(this.level);
                this.level--;
            }
        }

        /// <summary>
        /// 提交所有事务。
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Commit(SyncCompletedHandler callback, object userState)
        {
            // -1 means commit at the current level.
            return this.Commit(-1, callback, userState);
        }

        private IAsyncTask Commit(int commitLevel, SyncCompletedHandler callback, object userState)
        {
            lock (this.syncRoot)
            {
                // With -1 the current level is used: after one Begin, level drops from 1 to 0
                // below and WaitCommit then commits; with two nested Begin calls it only drops to
                // 1 and a waiter is returned.
                if (commitLevel < 0)
                    commitLevel = this.level;
                else
                {
                    // An explicit level discards tasks queued at that level or deeper and rewinds
                    // the depth to it; a level not below the current depth is rejected.
                    this.ClearTask(commitLevel);
                    if (this.level > commitLevel)
                        this.level = commitLevel;
                    else
                    {
                        throw new ArgumentOutOfRangeException("commitLevel");
                    }
                }

                this.level--;
                // Called while still holding syncRoot, so the level check in WaitCommit sees the
                // value just set.
                return this.WaitCommit(callback, userState, 0);
            }
        }

        private IAsyncTask DoCommit(SyncCompletedHandler callback, object userState, int delay)
        {
            lock (this.syncRoot)
            {
                if (this.queue.Count > 0)
                {
                    // A commit task that has not started yet is reused, so repeated commits before
                    // it starts share one task and keep the callback it was created with.
                    if (this.commitTask == null || this.commitTask.IsStarted)
                    {
                        AsyncTask task = new AsyncTask("commit", this.CommitWorker, null, callback, userState);
                        this.commitTask = task;
                    }

                    // Any earlier scheduled start is dropped so only the latest delay applies.
                    if (this.commitTimer != null)
                    {
                        this.commitTimer.Dispose();
                        this.commitTimer = null;
                    }

                    // Period -1 makes the timer fire once, after delay, with the commit task as
                    // its state.
                    if (delay > 0)
                        this.commitTimer = new Timer(this.StartCommit, this.commitTask, delay, -1);
                    else
                        this.StartCommit(this.commitTask);
                    return this.commitTask;
                }
                else
                {
                    // Nothing to commit: the pending waiter is released at once with a null task,
                    // and the caller gets an already started DummyAsyncTask instead of a commit
                    // task.
                    if (this.waitCommitTask != null)
                    {
                        this.waitCommitTask.Run(null);
                        this.waitCommitTask.Dispose();
                        this.waitCommitTask = null;
                    }

                    DummyAsyncTask emptyTask = new DummyAsyncTask(true, string.Empty, callback, userState);
                    emptyTask.Start();
                    return emptyTask;
                }
            }
        }

        private void StartCommit(object userState)
        {
            lock (this.syncRoot)
            {
                // Clears the timer that may have invoked this call, so a later DoCommit does not
                // dispose it again.
                if (this.commitTimer != null)
                    this.commitTimer.Dispose();
                this.commitTimer = null;

                if (this.commitingQueue == null)
                    this.commitingQueue = new Queue();
                Queue tempQueue = null;
                // Snapshots and clears the pending queue under its own lock, so tasks added during
                // the commit go into a new batch.
                lock (this.queue.SyncRoot)
                {
                    if (this.queue.Count > 0)
                    {
                        tempQueue = new Queue(this.queue);
                        this.queue.Clear();
                    }
                }

                if (tempQueue != null)
                {
                    lock (this.commitingQueue.SyncRoot)
                    {
                        // The current waiter is bound to this batch and cleared, so a later
                        // WaitCommit creates a fresh one for the next batch.
                        this.commitingQueue.Enqueue(new CommitTask(tempQueue, this.waitCommitTask));
                        this.waitCommitTask = null;
                    }
                }
            }

            // Started after leaving syncRoot, so the worker can take that lock without waiting on
            // this thread.
            AsyncTask task = (AsyncTask)userState;
            task.Start();
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return this.WaitCommit(callback, userState, 0);
        }

        private IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState, int delay)
        {
            if (this.level == 0)
            {
                return this.DoCommit(callback, userState, delay);
            }
            else
            {
                if (this.waitCommitTask == null || this.waitCommitTask.IsCompleted)
                {
                    AsyncTask task = new AsyncTask(callback, userState);
                    task.AutoStart = false;
                    this.waitCommitTask = task;
                }
                return this.waitCommitTask;
            }
        }

        public IAsyncTask WaitCommitTaskDone(SyncCompletedHandler callback, object userState)
        {
            lock (this.syncRoot)
            {
                if (this.commitTask != null)
                {
                    return this.commitTask;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs as the work of the commit task; if no batch is queued it only clears commitTask and
        /// returns true.
        /// </summary>
        private bool CommitWorker(AsyncTask task, object userState)
        {
            bool result = true;
            CommitTask currentCommitingTask = null;
            lock (this.commitingQueue.SyncRoot)
            {
                if (this.commitingQueue.Count > 0)
                {
                    currentCommitingTask = (CommitTask)this.commitingQueue.Dequeue();
                }
            }

            if (currentCommitingTask != null)
            {
                Queue temp = currentCommitingTask.queue;
                bool isCommiting = false;
                lock (this.commitingSyncObject)
                {
                    // Published before Commiting is raised, so handlers can inspect the batch
                    // through CommitingTasks.
                    this.commitingTasks = temp.ToArray();
                    isCommiting = this.OnCommiting(task, userState);
                    result = isCommiting;
                }
                try
                {
                    // Every task runs even when Commiting returned false; isCommiting and the
                    // commit task's cancel and error state are passed through. The result stays
                    // true only if Commiting and each task returned true: Commiting true with
                    // tasks true, false, true gives false.
                    while (temp.Count > 0)
                    {
                        Task t = (Task)temp.Dequeue();
                        result &= t.task.RunWithStatus(isCommiting, task.IsCancelled, task.ErrorCode, task.ErrorText, task.Error);
                    }
                }
                finally
                {
                    // Runs even if a task throws: Commited is raised, the snapshot cleared, and
                    // the batch's waiter run with the commit task and disposed, so the waiter is
                    // not left pending.
                    this.OnCommited(task, userState);
                    lock (this.commitingSyncObject)
                    {
                        this.commitingTasks = null;
                    }

                    if (currentCommitingTask.waitCommitTask != null)
                    {
                        currentCommitingTask.waitCommitTask.Run(task);
                        currentCommitingTask.waitCommitTask.Dispose();
                        currentCommitingTask.waitCommitTask = null;
                    }
                }
            }

            lock (this.syncRoot)
            {
                // Only clears commitTask if DoCommit has not already replaced it with a newer one.
                if (this.commitTask == task)
                    this.commitTask = null;
            }

            return result;
        }

        private bool OnCommiting(AsyncTask task, object userState)
        {
            bool result = true;
            // Copied to a local so an unsubscribe between the null check and the call cannot cause
            // a null invocation; with no handler the result is true.
            AsyncTaskWorkCallback callback = this.Commiting;
            if (callback != null)
            {
                result = callback(task, userState);
            }
            return result;
        }

        private bool OnCommited(AsyncTask task, object userState)
        {
            bool result = true;
            // Same pattern as OnCommiting; CommitWorker ignores this return value.
            AsyncTaskWorkCallback callback = this.Commited;
            if (callback != null)
            {
                result = callback(task, userState);
            }
            return result;
        }
        #endregion

        #region 事务任务...
        /// <summary>
        /// 添加需要事务处理的任务。
        /// </summary>
        /// <param name="task"></param>
        public void AddTask(AsyncTask task)
        {
            // Null tasks are ignored. The entry records the current level for Rollback and
            // ClearTask(int), and the Canceling handler can remove it again before a commit
            // starts.
            if (task != null)
            {
                lock (this.queue.SyncRoot)
                {
                    task.StartWaiting();
                    task.Canceling += new EventHandler(this.OnTaskCancel);
                    this.queue.Enqueue(new Task(this.level, task));
                }
            }
        }

        public void AddTaskDelayCommit(AsyncTask task)
        {
            this.AddTask(task);
            if (task != null)
            {
                // With a SynchronizationContext, DoCommit(object) is posted once and later calls
                // see isDelayCommiting and join that commit; the first task's Waiting event may
                // force it earlier, and the handler is removed first so it is never attached
                // twice.
                SynchronizationContext syncContext = SynchronizationContext.Current;
                if (syncContext != null)
                {
                    if (this.isDelayCommiting == false)
                    {
                        task.Waiting -= this.OnDelayTaskStartWait;
                        task.Waiting += this.OnDelayTaskStartWait;
                        this.isDelayCommiting = true;
                        syncContext.Post(this.DoCommit, null);
                    }
                }
                else if (this.delayExecutionHelper != null)
                {
                    // Without a context, an existing helper gets ContinueDelay instead of a second
                    // helper being created.
                    this.delayExecutionHelper.ContinueDelay();
                }
                else
                {
                    this.isDelayCommiting = true;
                    // The first delayed task without a context creates the helper with a delay of
                    // 500, calling DoCommit(object) with null.
                    this.delayExecutionHelper = new DelayExecutionHelper(500, this.DoCommit, null);
                }
            }
        }

        private void OnDelayTaskStartWait(object sender, EventArgs e)
        {
            // Commits now only if the delayed commit has not run yet, since DoCommit(object)
            // clears the flag.
            if (this.isDelayCommiting)
            {
                this.DoCommit(null);
            }
        }

        public IAsyncTask AddAndWaitCommit(AsyncTask task, SyncCompletedHandler completed, object userState)
        {
            this.AddTask(task);
            // At level 0 this commits at once; inside a transaction it returns the shared waiter.
            return this.WaitCommit(completed, userState, 0);
        }

        private void DoCommit(object userState)
        {
            // Resets the delay state first so the next AddTaskDelayCommit schedules a new commit;
            // inside a transaction the tasks stay queued for the outer Commit.
            this.delayExecutionHelper = null;
            this.isDelayCommiting = false;
            if (this.level == 0)
            {
                this.DoCommit(null, null, 0);
            }
        }

        /// <summary>
        /// 删除事务中等待的任务。
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool RemoveTask(AsyncTask task)
        {
            bool isRemoved = false;
            lock (this.queue.SyncRoot)
            {
                // Rebuilds the queue without every entry holding this exact task instance, keeping
                // the order of the rest; returns true if at least one entry was removed.
                Queue newQueue = new Queue();
                while (this.queue.Count > 0)
                {
                    object node = this.queue.Dequeue();
                    if (((Task)node).task != task)
                    {
                        newQueue.Enqueue(node);
                    }
                    else
                    {
                        isRemoved = true;
                    }
                }
                while (newQueue.Count > 0)
                    this.queue.Enqueue(newQueue.Dequeue());
            }
            return isRemoved;
        }
        /// <summary>
        /// 删除事务中等待的所有任务。
        /// </summary>
        public void ClearTask()
        {
            lock (this.queue.SyncRoot)
            {
                this.queue.Clear();
            }
        }

        public void ClearTask(int level)
        {
            lock (this.queue.SyncRoot)
            {
                Array nodes = this.queue.ToArray();
                this.queue.Clear();
                foreach (Task node in nodes)
                {
                    // Keeps only the leading run of entries below level and drops the rest: levels
                    // 0, 1, 2, 0 with level 1 leave just the first 0.
                    if (node.level < level)
                        this.queue.Enqueue(node);
                    else
                        break;
                }
            }
        }

        private void OnTaskCancel(object sender, EventArgs e)
        {
            // Cancelled tasks are removed only while no commit task exists or it has not started;
            // after that the queue is left as it is.
            if (this.commitTask == null || this.commitTask.IsStarted == false)
            {
                AsyncTask task = sender as AsyncTask;
                if (task != null)
                {
                    this.RemoveTask(task);
                }
            }
        }
        #endregion

        #region 属性...
        /// <summary>
        /// Number of tasks waiting for the next commit, not counting a batch already running.
        /// </summary>
        public int TaskCount
        {
            get
            {
                lock (this.queue.SyncRoot)
                {
                    return this.queue.Count;
                }
            }
        }
        public bool InTransaction
        {
            get { return this.level > 0; }
        }
        /// <summary>
        /// Size of the batch being run, 0 between batches.
        /// </summary>
        public int CommitingTaskCount
        {
            get
            {
                lock (this.commitingSyncObject)
                {
                    if (this.commitingTasks != null)
                        return this.commitingTasks.Length;
                }
                return 0;
            }
        }

        public AsyncTask[] CommitingTasks
        {
            get
            {
                List<AsyncTask> tasks = new List<AsyncTask>();
                // Read once into a local so the worker resetting the field to null mid-loop does
                // no harm; only top-level tasks are returned.
                object[] commiting = this.commitingTasks;
                if (commiting != null)
                {
                    foreach (Task task in commiting)
                        tasks.Add(task.task);
                }
                return tasks.ToArray();
            }
        }

        /// <summary>
        /// Unlike CommitingTasks, walks into IMultiAsyncTask children depth first and returns each
        /// task of type T in the batch, parents before their children.
        /// </summary>
        public T[] GetCommitingTasks<T>() where T : class,IAsyncTask
        {
            List<T> tasks = new List<T>();
            object[] commiting = this.commitingTasks;
            if (commiting != null)
            {
                foreach (Task task in commiting)
                {
                    this.GetChildTasks(task.task, tasks);
                }
            }
            return tasks.ToArray();
        }

        private void GetChildTasks<T>(IAsyncTask parentTask, List<T> tasks) where T : class
        {
            T task = parentTask as T;
            if (task != null)
                tasks.Add(task);
            IMultiAsyncTask multiTask = parentTask as IMultiAsyncTask;
            if (multiTask != null)
            {
                foreach (IAsyncTask childTask in multiTask.Tasks)
                    this.GetChildTasks(childTask, tasks);
            }
        }
        #endregion
    }
}
