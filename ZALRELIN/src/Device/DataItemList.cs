/*
 * Keeps a typed list of data items that track their own state and supports batch accept, reject
 * and change queries over them. The abstract base holds a version counter and four events; each
 * Raise method wraps its arguments and calls a virtual On method, which fires the matching event.
 * Adding or inserting attaches the item and raises ItemChanging before and ItemChanged after the
 * insertion, while removal only asks the item to Delete itself. Access through TI casts to and
 * from the stored type T, so every TI value passed in must actually be a T.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;


namespace ZALRELIN.Device
{
    public abstract class DataItemListInternal
    {
        /// <summary>
        /// Bumped after each commit notification and by ListClear; comparing two SyncVersion
        /// readings tells whether a commit or clear happened in between.
        /// </summary>
        protected int version;
        public int IncVersion() { return ++version; }
        public int SyncVersion { get { return version; } }

        internal abstract void ListRemove(IDataItem item);

        protected DataItemListInternal() { }
        #region Events
        internal void RaiseItemChanging(IDataItem row, DataItemAction action)
        {
            DataItemChangeEventArgs args = new DataItemChangeEventArgs(row, action);
            OnItemChanging(args);
        }

        internal void RaiseItemChanged(IDataItem row, DataItemAction action)
        {
            DataItemChangeEventArgs args = new DataItemChangeEventArgs(row, action);
            OnItemChanged(args);
        }

        internal void RaiseItemCommiting(IDataItem row, DataItemState state)
        {
            DataItemCommitEventArgs args = new DataItemCommitEventArgs(row, state);
            OnItemCommiting(args);
        }

        internal void RaiseItemCommited(IDataItem row, DataItemState state)
        {
            DataItemCommitEventArgs args = new DataItemCommitEventArgs(row, state);
            OnItemCommited(args);

        }

        /// <summary>
        /// Handlers run synchronously on the calling thread, and an exception from a handler
        /// propagates back to the caller of the Raise method.
        /// </summary>
        protected virtual void OnItemChanging(DataItemChangeEventArgs e)
        {
            if (this.ItemChanging != null)
                this.ItemChanging(this, e);
        }

        protected virtual void OnItemChanged(DataItemChangeEventArgs e)
        {
            if (this.ItemChanged != null)
                this.ItemChanged(this, e);
        }

        protected virtual void OnItemCommiting(DataItemCommitEventArgs e)
        {
            if (this.ItemCommiting != null)
                this.ItemCommiting(this, e);
        }

        /// <summary>
        /// The version is bumped only after all ItemCommited handlers have returned, so those
        /// handlers still read the old SyncVersion.
        /// </summary>
        protected virtual void OnItemCommited(DataItemCommitEventArgs e)
        {
            if (this.ItemCommited != null)
                this.ItemCommited(this, e);
            IncVersion();
        }

        public event DataItemChangeEventHandler ItemChanging;


        public event DataItemChangeEventHandler ItemChanged;
        public event DataItemCommitEventHandler ItemCommiting;
        public event DataItemCommitEventHandler ItemCommited;

        #endregion
    }

    [Obfuscation]
    public class DataItemList<T, TI> : 
        DataItemListInternal, IDataItemList, IList<TI>
        where T : IDataItem, TI
    {
        private System.Collections.Generic.List<T> list;

        public DataItemList()
        {
            this.list = new List<T>();
        }

        internal override void ListRemove(IDataItem item)
        {
            this.list.Remove((T)item);
        }

        public void ListSort(Comparison<T> comparison)
        {
            this.list.Sort(comparison);
        }
        public void ListSort(IComparer<T> comparer)
        {
            this.list.Sort(comparer);
        }

        /// <summary>
        /// Loops over a snapshot array rather than the list, so a row's AcceptChanges may add to or
        /// remove from this list without breaking the loop.
        /// </summary>
        public void AcceptChanges()
        {
            T[] tempList = this.list.ToArray();
            foreach (T row in tempList)
            {
                row.AcceptChanges();
            }
        }

        /// <summary>
        /// DataItemState is used as a bit mask: a row is accepted when it shares any flag with
        /// states. With states = Added | Modified, a Deleted row gives 0 and is left untouched.
        /// </summary>
        public void AcceptChanges(DataItemState states)
        {
            T[] tempList = this.list.ToArray();
            foreach (T row in tempList)
            {
                if ((row.ItemState & states) != 0)
                    row.AcceptChanges();
            }
        }

        /// <summary>
        /// Uses the same snapshot as AcceptChanges, so rows may leave the list while being
        /// rejected.
        /// </summary>
        public void RejectChanges()
        {
            T[] tempList = this.list.ToArray();
            foreach (T row in tempList)
            {
                row.RejectChanges();
            }
        }

        /// <summary>
        /// Picks children by the parent's state: an Added parent needs every child, a Modified
        /// parent only children that are Added, Deleted or Modified, and any other parent state
        /// yields an empty array.
        /// </summary>
        public T[] GetSubChanges(DataItemState mainItemState)
        {
            if (mainItemState == DataItemState.Added)
                return this.list.ToArray();
            else if (mainItemState == DataItemState.Modified)
                return this.GetChanges(DataItemState.Added | DataItemState.Deleted | DataItemState.Modified);
            else
                return new T[0];
        }

        public T[] GetChanges()
        {
            return this.GetChanges(DataItemState.Added | DataItemState.Deleted | DataItemState.Modified);
        }

        public void SetModified()
        {
            foreach (var row in this.list)
            {
                row.SetModified();
            }
        }

        /// <summary>
        /// True as soon as one row carries any of the three change flags; an empty list is never
        /// Modified.
        /// </summary>
        public bool Modified
        {
            get
            {
                const DataItemState states = DataItemState.Added | DataItemState.Deleted | DataItemState.Modified;
                foreach (var row in this.list)
                {
                    if ((row.ItemState & states) != 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Capacity is preset to Count, the largest possible result, so the temporary list never
        /// grows; the returned array is new and separate from the list.
        /// </summary>
        public T[] GetChanges(DataItemState states)
        {
            List<T> list = new List<T>(this.Count);
            foreach (var row in this.list)
            {
                if ((row.ItemState & states) != 0)
                    list.Add(row);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Low-level add: attaches the item and appends it without raising ItemChanging or
        /// ItemChanged.
        /// </summary>
        public void ListAdd(T item)
        {
            item.Attach(this);
            list.Add(item);
        }
        /// <summary>
        /// Low-level removals raise no events and do not call Delete on the item.
        /// </summary>
        public void ListRemove(T item)
        {
            list.Remove(item);
        }
        public void ListRemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        /// <summary>
        /// Empties the list without raising item events or touching item state; the version is
        /// bumped first so SyncVersion readers see a change.
        /// </summary>
        public void ListClear()
        {
            IncVersion();
            this.list.Clear();
        }

        /// <summary>
        /// The item is attached before ItemChanging fires, so handlers already see it attached, and
        /// ItemChanged fires only once it is in the list.
        /// </summary>
        void AddInternal(T item)
        {
            item.Attach(this);
            this.RaiseItemChanging(item, DataItemAction.Add);
            ListAdd(item);
            this.RaiseItemChanged(item, DataItemAction.Add);
        }
        /// <summary>
        /// Does not take the item out of the list here; it only calls the item's Delete, and what
        /// happens to the item follows from that method.
        /// </summary>
        void RemoveInternal(T item)
        {
            item.Delete();
        }

        #region IList Members

        public virtual void Add(T item)
        {
            AddInternal(item);
        }

        public void Add(TI item)
        {
            Add((T)item);
        }

        public void Insert(int index, T item)
        {
            item.Attach(this);
            this.RaiseItemChanging(item, DataItemAction.Add);
            this.list.Insert(index, item);
            this.RaiseItemChanged(item, DataItemAction.Add);
        }

        public void Insert(int index, TI item)
        {
            Insert(index, (T)item);
        }

        /// <summary>
        /// Returns false with no side effects when the item is not found; true only means the item
        /// was found and Delete was called.
        /// </summary>
        public bool Remove(TI item)
        {
            int index = this.IndexOf(item);
            bool removed = index >= 0;
            if (removed)
                RemoveInternal((T)item);
            return removed;
        }

        /// <summary>
        /// An index outside 0..Count-1 throws from the list indexer before Delete is reached.
        /// </summary>
        public void RemoveAt(int index)
        {
            RemoveInternal(this.list[index]);
        }

        /// <summary>
        /// Walks from the last index down so lower indices stay valid if Delete takes items out of
        /// the list; an exception from one item is ignored and the loop moves on.
        /// </summary>
        public void Clear()
        {
            for (int i = this.list.Count - 1; i >= 0; i--)
            {
                try
                {
                    RemoveInternal(this.list[i]);
                }
                catch { }
            }
        }

        /// <summary>
        /// Casts TI to T first, so a non-null TI that is not a T throws InvalidCastException rather
        /// than returning -1.
        /// </summary>
        public int IndexOf(TI item)
        {
            return this.list.IndexOf((T)item);
        }

        public bool Contains(TI item)
        {
            return this.list.Contains((T)item);
        }

        public T[] ToArray()
        {
            return this.list.ToArray();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.list.CopyTo(array, arrayIndex);
        }
        /// <summary>
        /// Copies element by element with a cast; the array needs Count slots from arrayIndex, so
        /// Count 3 with arrayIndex 2 needs a length of at least 5.
        /// </summary>
        public void CopyTo(TI[] array, int arrayIndex)
        {
            for (int i = 0; i < this.list.Count; i++)
                array[i + arrayIndex] = (TI)this.list[i];
        }
        public void CopyTo(Array array, int arrayIndex)
        {
            ((ICollection)this.list).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The setter replaces the slot directly: no Attach, no change events, and the replaced
        /// item is not deleted.
        /// </summary>
        public TI this[int index]
        {
            get { return (TI)this.list[index]; }
            set { this.list[index] = (T)value; }
        }

        #endregion

        /// <summary>
        /// Builds an array of each item's Record cast to R, in list order; a Record that is not an
        /// R throws InvalidCastException.
        /// </summary>
        public R[] GetRecords<R>() where R : DataRecord
        {
            R[] items = new R[Count];

            int index = 0;
            IDataItem item;
            foreach (TI row in this)
            {
                item = row as IDataItem;
                items[index++] = (R)item.Record;
            }
            return items;
        }

        #region ICollection Members

        public int Count
        {
            get
            {
                return this.list.Count;
            }
        }

        /// <summary>
        /// Counts rows whose state equals Unchanged or Modified exactly, so Added and Deleted rows
        /// are excluded and a state combining several flags matches neither case.
        /// </summary>
        public int ExitsCount
        {
            get
            {
                int count = 0;
                foreach (T row in this.list)
                {
                    IDataItem item = row as IDataItem;
                    switch (item.ItemState)
                    {
                        case DataItemState.Unchanged:
                        case DataItemState.Modified:
                            count++;
                            break;
                    }
                }
                return count;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return ((IList)list).IsReadOnly;
            }
        }
        public bool IsSynchronized
        {
            get
            {
                return ((ICollection)this.list).IsSynchronized;
            }
        }
        public object SyncRoot
        {
            get
            {
                return ((ICollection)this.list).SyncRoot;
            }
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Wraps the inner list's enumerator so callers see TI values; changing the list while
        /// enumerating throws as List&lt;T&gt; does.
        /// </summary>
        IEnumerator<TI> IEnumerable<TI>.GetEnumerator()
        {
            return new TIEnumerator(this.list.GetEnumerator());
        }

        /// <summary>
        /// The non-generic enumerator hands out the stored T objects directly, without a TI cast.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)this.list).GetEnumerator();
        }

        [Serializable]
        public struct TIEnumerator : IEnumerator<TI>
        {
            IEnumerator<T> list;

            internal TIEnumerator(IEnumerator<T> list)
            {
                this.list = list;
            }
            #region IEnumerator Members

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                return this.list.MoveNext();
            }

            public TI Current
            {
                get { return (TI)this.list.Current; }
            }

            object IEnumerator.Current
            {
                get { return this.list.Current; }
            }

            void IEnumerator.Reset()
            {
                this.list.Reset();
            }

            #endregion
        }
        #endregion
    }
}
