/*
 * Tracks one record of type T through an edit and commit lifecycle using three references: the
 * committed original, the current record, and a pending edit buffer. The item's state comes only
 * from whether it is attached, which references are null, and whether original and current are the
 * same object. BeginEdit clones the current record, EndEdit swaps the clone in, and AcceptChanges
 * or RejectChanges settle the item by making original and current the same reference. State
 * changes on an attached item are wrapped in changing and changed notifications on the owning
 * list, which is also asked to remove the item once a deletion is final.
 */
using System;

namespace ZALRELIN.Device
{
    public abstract class DataItem<T> : IDataItem
        where T : class, ICloneable, new()
    {
        /// <summary>
        /// Null means detached; most operations then do nothing, and ItemState reports Detached.
        /// </summary>
        protected DataItemListInternal ownerList;

        /// <summary>
        /// States are decided by comparing these references, not record contents.
        /// </summary>
        T oldRecord;
        T newRecord;
        T tempRecord;

        public DataItem()
        {
            newRecord = new T();
        }
        /// <summary>
        /// A null argument is replaced so that a new item always starts with a current record.
        /// </summary>
        public DataItem(T record)
        {
            if (record == null)
                record = new T();
            newRecord = record;
        }

        #region IDataRecord Members

        public void Attach(DataItemListInternal owner)
        {
            this.ownerList = owner;
        }

        public void Detach()
        {
            // The current record is kept, so on reattaching the item reads as Added because the
            // original is null.
            tempRecord = oldRecord = null;
            ownerList = null;
        }

        public void BeginEdit()
        {
            // The null check keeps a second BeginEdit from discarding edits already in the buffer.
            if (tempRecord == null && ItemState != DataItemState.Added)
                tempRecord = CopyRecord(newRecord);
        }

        public void EndEdit()
        {
            // Swapping in the clone gives a new reference, so an Unchanged item becomes Modified
            // even if nothing was edited.
            if (ownerList != null && newRecord != null && tempRecord != null)
            {
                ownerList.RaiseItemChanging(this, DataItemAction.Change);
                newRecord = tempRecord;
                tempRecord = null;
                ownerList.RaiseItemChanged(this, DataItemAction.Change);
            }
        }

        public void CancelEdit()
        {
            tempRecord = null;
        }

        public virtual void AcceptChanges()
        {
            // The pending edit is folded in first so that it is part of the commit.
            EndEdit();
            if (ownerList != null && newRecord != oldRecord)
            {
                DataItemState state = ItemState;
                ownerList.RaiseItemChanging(this, DataItemAction.Commit);
                
                // A deleted item's current record is null, so the old data is kept in the buffer
                // and Record still returns it after both references are cleared.
                if (state == DataItemState.Deleted)
                    tempRecord = newRecord == null ? oldRecord : newRecord;
                oldRecord = newRecord;
                ownerList.RaiseItemChanged(this, DataItemAction.Commit);

                ownerList.RaiseItemCommiting(this, state);

                // Both references are now null, which reads as Detached before the list removes
                // the item.
                if (state == DataItemState.Deleted)
                {
                    // remove
                    newRecord = null;
                    ownerList.ListRemove(this);
                }

                ownerList.RaiseItemCommited(this, state);
            }
        }

        private T CopyRecord(T srcRecord)
        {
            // A null source gives a null copy, so BeginEdit on a deleted item buffers nothing.
            if (srcRecord != null)
                return (T)srcRecord.Clone();
            else
                return null;
        }

        public void RejectChanges()
        {
            CancelEdit();
            if (ownerList != null && newRecord != oldRecord)
            {
                DataItemState state = ItemState;

                ownerList.RaiseItemChanging(this, DataItemAction.Rollback);

                // Example: for a Modified item, the current record becomes the original, giving
                // Unchanged. For an Added item, the original is null, so the current record stays
                // until it is cleared below.
                if (oldRecord != null)
                    newRecord = oldRecord;

                ownerList.RaiseItemChanged(this, DataItemAction.Rollback);

                if (state == DataItemState.Added)
                {// remove
                    newRecord = null;
                    ownerList.ListRemove(this);
                }

            }
        }

        public void Delete()
        {
            if (ownerList != null && newRecord != null)
            {
                DataItemState state = ItemState;

                OnItemChanging(DataItemAction.Delete);
                ownerList.RaiseItemChanging(this, DataItemAction.Delete);
                // Example: for an Unchanged item holding record R, the original is R and the
                // current is null, giving Deleted until AcceptChanges.
                oldRecord = newRecord;
                newRecord = null;
                ownerList.RaiseItemChanged(this, DataItemAction.Delete);
                OnItemChanged(DataItemAction.Delete);

                // An Added item has no committed version, so it is removed at once. The buffer
                // keeps the data readable through Record.
                if (state == DataItemState.Added)
                {
                    tempRecord = oldRecord;
                    oldRecord = null;
                    ownerList.ListRemove(this);
                }
            }
        }

        public void SetAdded()
        {
            // Only Unchanged passes this check, and that state also implies an owner list.
            // Clearing the original turns the item into Added.
            if (ItemState != DataItemState.Unchanged)
                throw new InvalidOperationException("SetAddedAndModifiedCalledOnnonUnchanged");

            OnItemChanging(DataItemAction.Add);
            ownerList.RaiseItemChanging(this, DataItemAction.Add);
            oldRecord = null;
            ownerList.RaiseItemChanged(this, DataItemAction.Add);
            OnItemChanged(DataItemAction.Add);

        }

        public void SetModified()
        {
            // An Added item is left as it is. From Unchanged, the clone is a different reference,
            // so the state becomes Modified.
            if (ItemState != DataItemState.Added)
            {
                if (ItemState != DataItemState.Unchanged)
                    throw new InvalidOperationException("SetAddedAndModifiedCalledOnnonUnchanged");

                OnItemChanging(DataItemAction.Change);
                ownerList.RaiseItemChanging(this, DataItemAction.Change);
                newRecord = CopyRecord(oldRecord);
                ownerList.RaiseItemChanged(this, DataItemAction.Change);
                OnItemChanged(DataItemAction.Change);
            }

        }
        protected virtual void OnItemChanging(DataItemAction action)
        {

        }

        protected virtual void OnItemChanged(DataItemAction action)
        {
        }

        public bool Modified
        {
            get
            {
                return (ItemState & (DataItemState.Added | DataItemState.Deleted | DataItemState.Modified)) != 0;
            }
        }

        public virtual T Record
        {
            get
            {
                // The priority is the pending edit, then the current record, then the original, so
                // a deleted item still shows its old data.
                if (tempRecord != null)
                    return tempRecord;
                if (newRecord != null)
                    return newRecord;
                if (oldRecord != null)
                    return oldRecord;
                return null;
            }
            set
            {
                // During an edit, assignment goes to the buffer. Otherwise it replaces the current
                // record, which changes the state because the reference differs.
                if (tempRecord != null)
                    tempRecord = value;
                else
                    newRecord = value;
            }
        }

        object IDataItem.Record { get { return Record; } }
        object IDataItem.OriginalRecord { get { return OriginalRecord; } }

        public T OriginalRecord
        {
            get
            {
                // Added items have no original, so reading it throws.
                if (oldRecord == null)
                    throw new InvalidOperationException("NoOriginalData");
                return oldRecord;
            }
        }

        public T CurrentRecord
        {
            get
            {
                if (newRecord == null)
                    throw new InvalidOperationException("NoCurrentData");
                return newRecord;
            }
        }

        public DataItemState ItemState
        {
            get
            {
                if (ownerList == null)// detached
                    return DataItemState.Detached;
                // The same reference means Unchanged, and both null means Detached.
                if (oldRecord == newRecord)
                {
                    if (oldRecord == null)
                        return DataItemState.Detached;
                    else
                        return DataItemState.Unchanged;
                }

                if (oldRecord == null) // added
                    return DataItemState.Added;

                if (newRecord == null) // deleted
                    return DataItemState.Deleted;

                return DataItemState.Modified;
            }
        }

        public bool ItemExists
        {
            get
            {
                DataItemState state = ItemState;
                return state == DataItemState.Added ||
                    state == DataItemState.Unchanged ||
                    state == DataItemState.Modified;
            }
        }

        public bool HasChange
        {
            get
            {
                // This compares references only, so an item whose current record is an equal copy
                // still counts as changed.
                return oldRecord != newRecord;
            }
        }
        #endregion

    }
}
