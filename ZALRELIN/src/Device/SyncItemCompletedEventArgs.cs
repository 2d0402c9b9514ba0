/*
 * Sync completion data for a single item, adding the affected data item and the kind of change to
 * the base completion values.
 */
namespace ZALRELIN.Device
{
    public delegate void SyncItemCompletedHandler(object sender, SyncItemCompletedEventArgs e);

    public class SyncItemCompletedEventArgs : SyncCompletedEventArgs
    {
        private IDataItem dataItem;
        private SyncItemAction action;

        /// <summary>
        /// Copies every base value from an existing argument object, so DataItem stays null in this
        /// form.
        /// </summary>
        public SyncItemCompletedEventArgs(SyncCompletedEventArgs e, SyncItemAction action)
            : base(e.Task, e.Result, e.ErrorCode, e.ErrorText, e.UserState)
        {
            this.action = action;
        }

        /// <summary>
        /// Per-item form: Task is passed as null to the base, and the item is stored instead.
        /// </summary>
        public SyncItemCompletedEventArgs(object userState, IDataItem dataItem, SyncResult result, int errorCode, string errorText, SyncItemAction action)
            : base(null, result, errorCode, errorText, userState)
        {
            this.dataItem = dataItem;
            this.action = action;
        }

        public IDataItem DataItem { get { return dataItem; } }
        public SyncItemAction Action { get { return action; } }
    }
}
