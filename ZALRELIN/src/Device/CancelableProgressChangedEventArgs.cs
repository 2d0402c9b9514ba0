namespace ZALRELIN.Device
{
    /// <summary>
    /// 提供支持取消操作的
    /// </summary>
    public delegate void CancelableProgressChangedEventHandler(object sender, CancelableProgressChangedEventArgs e);

    public class CancelableProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs, IProgressChangedEventArgs, ICancelEventArgs
    {
        public CancelableProgressChangedEventArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }

        public bool Cancel { get; set; }

        /// <summary>
        /// The worker waits while a handler keeps it set.
        /// </summary>
        public bool Pause { get; set; }
    }
}
