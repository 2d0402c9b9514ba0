/*
 * Immutable event data reporting how a sync ended: the task, its SyncResult, an error code and
 * text, and the caller's user state. All values are set once by the constructor and exposed
 * read-only.
 */
namespace ZALRELIN.Device
{
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

    public class SyncCompletedEventArgs : System.EventArgs
    {
        private IAsyncTask task;
        private SyncResult result;
        private int errorCode;
        private string errorText;
        private object userState;

        /// <summary>
        /// Any argument may be null; nothing is validated here.
        /// </summary>
        public SyncCompletedEventArgs(IAsyncTask task, SyncResult result, int errorCode, string errorText, object userState)
        {
            this.task = task;
            this.result = result;
            this.errorCode = errorCode;
            this.errorText = errorText;
            this.userState = userState;
        }

        public IAsyncTask Task { get { return task; } }
        public SyncResult Result { get { return result; } }
        public int ErrorCode { get { return errorCode; } }
        public string ErrorText { get { return errorText; } }
        public object UserState { get { return userState; } }
    }
}
