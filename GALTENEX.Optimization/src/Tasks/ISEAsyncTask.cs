/*
 * Declares contracts for asynchronous work: a task that extends IAsyncResult with cancellation,
 * blocking waits and progress events, and a progress sink through which running work reports a
 * percentage and error details. Other interfaces combine these: a group of tasks, a task that is
 * also an ICommand, and a disposable task exposing its result and error.
 */
using System;
using System.ComponentModel;


namespace GALTENEX.Optimization.Tasks
{
    public interface ISEAsyncTask : IAsyncResult
    {
        void Cancel();
        /// <summary>
        /// Indicate task has success because of not cancel and no error
        /// </summary>
        bool IsSuccessCompleted { get; }

        /// <summary>
        /// Indicate task has been cancelled
        /// </summary>
        bool IsCancelled { get; }

        bool WaitDone();

        bool WaitDone(int millisecondsTimeout);

        Object SyncRoot { get; }

        event ProgressChangedEventHandler ProgressChanged;
    }

    public interface ISEProgress : ISETaskProgresser
    {
        void FireComplete();

        /// <summary>
        /// Reports the progress; true when the user aborted.
        /// </summary>
        bool Async(int percent);

        bool UserAbort { get; }

         /// <summary>
         /// Has the same signature as ISEAsyncTask.SyncRoot, so one public property can implement
         /// both on an ISECmdAsyncTask.
         /// </summary>
         Object SyncRoot { get; }

         String ErrorText { get; set; }

         int ErrorCode { get; set; }

        SESyncResult SyncResult { get; set; }
    }

    public interface ISEMultiAsyncTask
    {
        ISEAsyncTask[] Tasks { get; }
    }

    public interface ISETaskProgresser
    {
        void OnProgress(int percent);

        int ProgressPercentage { get; }
    }

    /// <summary>
    /// ISEProgress already extends ISETaskProgresser, so listing it again adds no members.
    /// </summary>
    public interface ISECmdAsyncTask : ISEAsyncTask, ICommand, ISEProgress, ISETaskProgresser
    {
        event EventHandler Complete;

        event EventHandler Executed;

        event EventHandler Executing;
    }

    public interface ISEAsyncTask2 : ISEAsyncTask, IDisposable
    {
        Object WaitResult(int millisecondsTimeout);

        event EventHandler Canceling;

        event SESyncCompletedHandler Completed;

        Object Result { get; }

        /// <summary>
        /// Read-only here, while ISEProgress lets the running work set the error code and text.
        /// </summary>
        int ErrorCode { get; }

        String ErrorText { get; }

        Exception Error { get;}
    }
}
