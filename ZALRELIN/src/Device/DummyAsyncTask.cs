/*
 * Acts as an AsyncTask whose outcome is fixed when it is built: the success flag, error text,
 * status and result are set directly rather than produced by any work. Completion still goes
 * through the base class. The override of OnCompleted first passes the outcome to an optional
 * item-level handler, wrapped with SyncItemAction.None, and then runs the base completion.
 */
namespace ZALRELIN.Device
{
    public class DummyAsyncTask : AsyncTask
    {
        private object result;
        /// <summary>
        /// Only the constructor taking a SyncItemCompletedHandler sets this. With every other
        /// constructor it stays null, so only the base completion runs.
        /// </summary>
        private SyncItemCompletedHandler itemcompleted;

        public DummyAsyncTask(bool isSuccess, object userState)
        {
            // Boxing the flag makes Result return true or false for this task.
            result = isSuccess;
            base.IsSuccess = isSuccess;
            this.userState = userState;
        }

        public DummyAsyncTask(bool isSuccess, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            base.IsSuccess = isSuccess;
            this.userState = userState;
        }

        public DummyAsyncTask(bool isSuccess, SyncItemCompletedHandler completed, object userState)
        {
            // The item handler is kept here instead of being passed to the base constructor, so
            // OnCompleted below is the only place it is raised.
            itemcompleted = completed;
            base.IsSuccess = isSuccess;
            this.userState = userState;
        }

        public DummyAsyncTask(bool isSuccess, string errorText, SyncCompletedHandler completed, object userState) : base(completed, userState)
        {
            result = isSuccess;
            base.IsSuccess = isSuccess;
            base.errorText = errorText;
        }

        public DummyAsyncTask(TaskCompletedStatus status, object result, string errorText, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            // Status is taken as given here rather than derived from a success flag, and IsSuccess
            // is not assigned by this constructor.
            this.status = status;
            this.result = result;
            this.errorText = errorText;
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (itemcompleted != null)
            {
                // The item handler gets the same completion args and runs before base.OnCompleted.
                itemcompleted(this, new SyncItemCompletedEventArgs(e, SyncItemAction.None));
            }

            base.OnCompleted(e);
        }
        #region Class Properties

        public override object Result
        {
            get
            {
                return result;
            }
        }

        #endregion
    }
}
