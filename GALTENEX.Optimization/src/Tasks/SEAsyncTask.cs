using System;
using System.Threading;

namespace GALTENEX.Optimization.Tasks
{
    /// <summary>
    /// A task whose work is OnWork, run on the thread pool by Start.
    /// </summary>
    public abstract class SEAsyncTask : SEBaseAsyncTask
    {
        protected SEAsyncTask(SESyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }

        /// <summary>
        /// Does the work; returns whether it succeeded.
        /// </summary>
        protected abstract bool OnWork(object workUserState);

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(Work, AsyncState);
        }

        private void Work(object workUserState)
        {
            bool success = false;
            Exception error = null;

            try
            {
                success = OnWork(workUserState);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            DoComplete(success, error);
        }
    }
}
