/*
 * Holds the active download tasks so that each folder, input name and URL combination maps to one
 * task, and tells the owning DownloadServices about each added or removed task. Add reuses a
 * matching task, restarting it if it has ended, and a task removes itself through its Completed
 * event when it finishes. Add, Remove, RemoveAt and Clear go through the OnAdding, OnAdded,
 * OnRemoving and OnRemoved hooks, while Insert and the indexer setter change the list without
 * them. Changes made through the collection lock the inner list's SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using ZALRELIN.Device;
using System.Reflection;

namespace ZALRELIN.Tasks.Download
{
    #region Helper class
    public interface IDownloadFileTaskCollection : IList<IDownloadFileTask>
    {
        IDownloadFileTask Add(string folder,
             string fileName,
             string sourceUrl,
             string pageUrl,
            DownloadFileExistBehavior existBehavior,
            object userState);

        void Remove(IDownloadFileTask item);

        /// <summary>
        /// Hides the inherited Clear so that callers using this interface get the locked version.
        /// </summary>
        new void Clear();
    }
    /// <summary>
    /// Stores tasks as IDownloadFileTask and passes the concrete DownloadFileTask to the hooks.
    /// </summary>
    class DownloadFileTaskCollection : CustomCollection<DownloadFileTask, IDownloadFileTask>, IDownloadFileTaskCollection
    {
        #region Constructors


        public DownloadFileTaskCollection(DownloadServices owner)
            : base()
        {
            this.owner = owner;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Read-only public indexer; writing is possible only through the explicit IList
        /// implementation, which skips the hooks.
        /// </summary>
        public IDownloadFileTask this[int index]
        {
            get
            {
                return list[index];
            }
        }
        #endregion

        void IDownloadFileTaskCollection.Remove(IDownloadFileTask item)
        {
            lock (this.SyncRoot)
            {
                this.Remove(item);
            }
        }

        /// <summary>
        /// Removes a finished task under the lock, so a later Add with the same key creates a new
        /// task.
        /// </summary>
        private void OnTaskCompleted(object sender, SyncCompletedEventArgs e)
        {
            lock (this.SyncRoot)
            {
                this.Remove((DownloadFileTask)e.Task);
            }
        }

        #region Simple Encapulate

        /// <summary>
        /// Subscribes to completion before the task enters the list, then lets the owner see it.
        /// </summary>
        public override void OnAdding(DownloadFileTask item)
        {
            base.OnAdding(item);

            item.Completed += OnTaskCompleted;
            owner.OnAdding(item);
        }

        public override void OnRemoving(DownloadFileTask item)
        {
            base.OnRemoving(item);

            this.owner.OnRemoving(item);
        }

        public override void OnAdded(DownloadFileTask item)
        {
            base.OnAdded(item);
        }

        public override void OnRemoved(DownloadFileTask item)
        {
            base.OnRemoved(item);
        }
        #endregion

        #region IDownloadFileTaskCollection Members

        /// <summary>
        /// Returns the existing task for the same folder, name and URL instead of adding a
        /// duplicate. A task that has ended is restarted, and one still running is returned
        /// untouched. The lock is re-entrant, so the nested Find and Add calls do not block.
        /// </summary>
        public IDownloadFileTask Add(string folder,
            string fileName,
            string sourceUrl,
            string pageUrl,
            DownloadFileExistBehavior existBehavior,
            object userState)
        {
            lock (this.SyncRoot)
            {
                DownloadFileTask task = this.Find(folder,fileName, sourceUrl);
                if (task == null)
                {
                    task = new DownloadFileTask(folder,fileName, sourceUrl, pageUrl, existBehavior, userState);
                    Add(task);
                }
                else
                {
                    if (task.State == AsyncTaskState.End)
                    {
                        task.Restart();
                    }
                }

                return task;
            }
        }

        /// <summary>
        /// Compares all three strings exactly with ==, so a different case or a null versus an
        /// empty name does not match; the first match is returned.
        /// </summary>
        public DownloadFileTask Find(string folder, string fileName, string sourceUrl)
        {
            lock (this.SyncRoot)
            {
                foreach (DownloadFileTask task in this)
                {
                    if (task!=null && task.Folder == folder && task.InputFileName ==fileName && task.SourceUrl == sourceUrl)
                    {
                        return task;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Cancels every task under the lock.
        /// </summary>
        public void StopAll()
        {
            lock (this.SyncRoot)
            {
                foreach (DownloadFileTask item in this)
                {
                    item.Cancel();
                }
            }
        }
        #endregion

        #region ICollection<IDownload> Members

        void IDownloadFileTaskCollection.Clear()
        {
            lock (this.SyncRoot)
            {
                this.Clear();
            }
        }

        #endregion
        #region Internal Object
        private DownloadServices owner;
        private const string TaskNodeName = "Task";
        #endregion
    }


    internal class CustomCollection<T,I> : IEnumerable<I>,
        ICollection, IList<I> where T : I
    {
        #region Constructors

        public CustomCollection(IEnumerable<I> collection)
            : base()
        {
            list = new List<I>(collection);
        }

        public CustomCollection()
            : base()
        {
            list = new List<I>();
        }
        #endregion

        #region Variable
        protected List<I> list;
        #endregion

        #region Common List Methods

        public int IndexOf(I item)
        {
            return list.IndexOf(item);
        }

        /// <summary>
        /// Inserts without calling any hook.
        /// </summary>
        public void Insert(int index, I item)
        {
            list.Insert(index, item);

        }

        #endregion

        #region IList<I> Members

        I IList<I>.this[int index]
        {
            get
            {
                return list[index];
            }
            // Replaces an item without calling any hook.
            set
            {
                list[index] = value;
            }
        }

        #endregion

        #region ICollection<I> Members

        public bool Contains(I item)
        {
            return list.Contains(item);
        }

        /// <summary>
        /// Removes items one by one from the end, so every removal passes through the hooks and the
        /// remaining indexes stay valid.
        /// </summary>
        public void Clear()
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                RemoveAt(i);
            }
        }


        public void Sort(IComparer<I> comparer)
        {
            list.Sort(comparer);
        }

        public void Sort(Comparison<I> comparison)
        {
            list.Sort(comparison);
        }

        #endregion

        #region Simple Transfer
        /// <summary>
        /// OnAdding runs before the item is stored and OnAdded after, so an exception in OnAdding
        /// keeps the item out.
        /// </summary>
        public void Add(T item)
        {
            OnAdding(item);
            list.Add(item);
            OnAdded(item);
        }

        public void Add(I item)
        {
            this.Add((T)item);
        }

        /// <summary>
        /// The hooks run even when the item is absent and the result is false.
        /// </summary>
        public bool Remove(T item)
        {
            OnRemoving(item);
            bool result = list.Remove(item); ;
            OnRemoved(item);

            return result;
        }

        public bool Remove(I item)
        {
            return Remove((T)item);
        }

        public void RemoveAt(int index)
        {
            T item = (T)list[index];
            OnRemoving(item);
            list.RemoveAt(index);
            OnRemoved(item);
        }
        #endregion

        #region Simple Events
        /// <summary>
        /// Empty hooks for derived classes: the "-ing" hooks run before the list changes and the
        /// "-ed" hooks after.
        /// </summary>
        [Obfuscation]
        public virtual void OnAdding(T item){}
        [Obfuscation]
        public virtual void OnRemoving(T item){}
        [Obfuscation]
        public virtual void OnAdded(T item){}
        [Obfuscation]
        public virtual void OnRemoved(T item){}
        #endregion

        #region Public Properties

        public void CopyTo(Array array, int index)
        {
            ((ICollection)list).CopyTo(array, index);
        }

        public void CopyTo(I[] array, int index)
        {
            list.CopyTo(array, index);
            ((ICollection)list).CopyTo(array, index);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsSynchronized
        {
            get { return ((ICollection)list).IsSynchronized; }
        }

        public bool IsReadOnly
        {
            get { return ((IList)list).IsReadOnly; }
        }

        /// <summary>
        /// The inner list's lock object, shared by every lock in the derived collection.
        /// </summary>
        public Object SyncRoot
        {
            get { return ((ICollection)list).SyncRoot; }
        }
        #endregion

        #region IEnumerable<I> Members

        /// <summary>
        /// A foreach over the collection binds to this non-generic enumerator, so loops with a
        /// declared element type cast each item. Changing the list during such a loop makes the
        /// enumerator throw.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
        System.Collections.Generic.IEnumerator<I> System.Collections.Generic.IEnumerable<I>.GetEnumerator()
        {
            return list.GetEnumerator();
        }
        #endregion
    }
    #endregion
}
