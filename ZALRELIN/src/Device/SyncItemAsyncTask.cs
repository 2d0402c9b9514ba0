/*
 * Defines an async task that syncs one data item. It stores the item and an add, modify or delete
 * action, and hands the item to the base task as its SyncObject. On completion it accepts the
 * item's pending changes if the result is Succeeded, runs the base completion, and then raises
 * ItemCompleted with the item, result, error details and action.
 */
using System;

namespace ZALRELIN.Device
{
    public class SyncItemAsyncTask : AsyncTask
    {
        private SyncItemAction action;
        private IDataItem dataItem;
        private SyncItemCompletedHandler itemCompleted;
        public IDataItem DataItem
        {
            get
            {
                return this.dataItem;
            }
        }
        public SyncItemAction Action
        {
            get
            {
                return this.action;
            }
        }
        /// <summary>
        /// The custom accessors combine delegates into the same field the constructor sets, so the
        /// constructor's handler and any added later all receive the event.
        /// </summary>
        public event SyncItemCompletedHandler ItemCompleted
        {
            add
            {
                this.itemCompleted = (SyncItemCompletedHandler)Delegate.Combine(this.itemCompleted, value);
            }
            remove
            {
                this.itemCompleted = (SyncItemCompletedHandler)Delegate.Remove(this.itemCompleted, value);
            }
        }
        /// <summary>
        /// Takes the action as given instead of deriving it from the item's state.
        /// </summary>
        public SyncItemAsyncTask(AsyncTaskWorkCallback workCallback, object workUserState, SyncCompletedHandler completed, object completeUserState, SyncItemCompletedHandler itemCompleted, SyncItemAction action, IDataItem dataItem) : base(workCallback, workUserState, completed, completeUserState)
        {
            this.itemCompleted = itemCompleted;
            this.action = action;
            this.dataItem = dataItem;
            base.SyncObject = dataItem;
        }
        /// <summary>
        /// Maps the item's Added, Modified or Deleted state to Add, Modify or Delete. Any other
        /// state, or a null item, leaves action at its default value.
        /// </summary>
        public SyncItemAsyncTask(AsyncTaskWorkCallback workCallback, object workUserState, SyncCompletedHandler completed, object completeUserState, SyncItemCompletedHandler itemCompleted, IDataItem dataItem) : base(workCallback, workUserState, completed, completeUserState)
        {
            this.dataItem = dataItem;
            this.itemCompleted = itemCompleted;
            base.SyncObject = dataItem;
            if (dataItem != null)
            {
                switch (dataItem.ItemState)
                {
                    case DataItemState.Added:
                        this.action = SyncItemAction.Add;
                        break;
                    case DataItemState.Modified:
                        this.action = SyncItemAction.Modify;
                        break;
                    case DataItemState.Deleted:
                        this.action = SyncItemAction.Delete;
                        break;
                }
            }
        }
        /// <summary>
        /// AcceptChanges runs before the base handler and the item event, so both see the item
        /// already accepted. Any result other than Succeeded leaves the item's pending state
        /// untouched.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (this.dataItem != null && e.Result == SyncResult.Succeeded)
            {
                this.dataItem.AcceptChanges();
            }
            base.OnCompleted(e);
            // Copies the field to a local before the null test; the event args carry the user
            // state, result and error details from e, plus this task's item and action.
            SyncItemCompletedHandler handler = this.itemCompleted;
            if (handler != null)
            {
                this.itemCompleted(this, new SyncItemCompletedEventArgs(e.UserState, this.dataItem, e.Result, e.ErrorCode, e.ErrorText, this.action));
            }
        }
    }
}
