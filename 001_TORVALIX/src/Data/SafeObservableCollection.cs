namespace TORVALIX.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// Represents a dynamic data collection that provides notifications when items 
    /// get added, removed, or when the whole list is refreshed.
    /// This collection is safe in the sense that it may be updated from any thread, 
    /// while notifications will be posted on the thread this collection was created on.
    /// </summary>
    public class SafeObservableCollection<T> : IList, IList<T>,
        INotifyCollectionChanged
    {
        #region Ctor & General change event handler

        /// <summary>
        /// Initializes a new empty instance bound to the current dispatcher
        /// </summary>
        public SafeObservableCollection()
        {
            // The creating thread's dispatcher receives every change and event. Create the
            // collection on the thread whose bindings listen to it.
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Initializes a new instance of the SafeObservableCollection class that 
        /// contains elements copied from the specified collection. 
        /// </summary>
        /// <param name="collection">The collection from which the elements are copied. </param>
        public SafeObservableCollection(System.Collections.IEnumerable collection)
            : this()
        {
            // Each element is cast to T, so a mismatched element throws. Add runs inline here
            // because the constructor is on the dispatcher thread.
            foreach (T obj in collection)
            {
                this.Add(obj);
            }
        }

        /// <summary>
        /// The general event for the collection change
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        #region Modify collection method

        /// <summary>
        /// Action delegate with no parameters is being run on dispatcher thread.
        /// </summary>
        /// <param name="action">The action.</param>
        public void ModifyCollection(Action action)
        {
            // Invoke is synchronous, so the caller waits until the action has run and results such
            // as Remove's flag are ready afterwards. The dispatcher thread must not be waiting on
            // the caller, or both block.
            if (Thread.CurrentThread != dispatcher.Thread)
            {
                dispatcher.Invoke(action, null);
            }
            else { action.Invoke(); }
        }
        #endregion

        #region Enable/Disable change events

        /// <summary>
        /// Disable notifications of change events
        /// </summary>
        public void DisableChangeEvents()
        {
            // While disabled, changes are counted instead of raised. The count restarts at zero
            // each time.
            disableChangeEvents = true;
            disabledChangeEventsCount = 0;
        }

        /// <summary>
        /// Enable change events after they have been disabled;
        /// If there were some change events while they have been 
        /// disabled, a Reset CollectionChanged event will be raised.
        /// </summary>
        public void EnableChangeEvents()
        {
            disableChangeEvents = false;
            // One Reset stands in for all missed events. It is sent only if something changed and
            // a handler exists.
            if (disabledChangeEventsCount > 0 && CollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs changedArgs =
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                Action action = delegate
                {
                    CollectionChanged(this, changedArgs);
                };

                dispatcher.Invoke(action, null);
            }
            // The count is cleared even without a handler, so a later enable does not send a stale
            // Reset.
            disabledChangeEventsCount = 0;
        }
        #endregion

        #region Collection method implementation with additional thread safety

        // Privates
        private Dispatcher dispatcher;
        private bool disableChangeEvents;
        private int disabledChangeEventsCount;

        private IList<T> collection = new List<T>();
        /// <summary>
        /// Every acquire passes -1, which waits without a time limit. Events are raised while the
        /// writer lock is held. A handler on the same thread can still read, because the
        /// writer-lock owner may take the reader lock, but readers on other threads wait.
        /// </summary>
        private System.Threading.ReaderWriterLock sync = new System.Threading.ReaderWriterLock();

        private void ReportCollectionChanged(NotifyCollectionChangedAction action,
            object item, int index)
        {
            // A change is also counted when no handler is attached, not only when events are
            // disabled.
            if (!disableChangeEvents && CollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs changedArgs =
                    new NotifyCollectionChangedEventArgs(action, item, index);
                CollectionChanged(this, changedArgs);
            }
            else { disabledChangeEventsCount++; }
        }

        private void ReportReplaceCollectionChanged(NotifyCollectionChangedAction action,
            object newItem, object oldItem, int index)
        {
            if (!disableChangeEvents && CollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs changedArgs =
                    new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index);
                CollectionChanged(this, changedArgs);
            }
            else { disabledChangeEventsCount++; }
        }

        /// <summary>
        /// Adds an item to SafeObservableCollection<T>.
        /// </summary>
        /// <param name="item">
        /// The object to add to the SafeObservableCollection<T>. The value can be null for reference types.
        /// </param>
        public void Add(T item)
        {
            Action action = delegate
            {
                DoAdd(item);
            };

            ModifyCollection(action);
        }

        private void DoAdd(T item)
        {
            sync.AcquireWriterLock(-1);
            try
            {
                collection.Add(item);
                // After appending, the new item's index is Count - 1.
                ReportCollectionChanged(NotifyCollectionChangedAction.Add,
                    item, collection.Count - 1);
            }
            finally { sync.ReleaseWriterLock(); }
        }

        /// <summary>
        /// Removes all items from the SafeObservableCollection<T>.
        /// </summary>
        public void Clear()
        {
            Action action = delegate
            {
                this.DoClear();
            };

            ModifyCollection(action);
        }

        private void DoClear()
        {
            sync.AcquireWriterLock(-1);
            collection.Clear();
            // A Reset event must carry a null item, and -1 marks no position.
            ReportCollectionChanged(NotifyCollectionChangedAction.Reset, null, -1);
            sync.ReleaseWriterLock();
        }

        /// <summary>
        /// Determines whether an element is in the SafeObservableCollection<T>.
        /// </summary>
        public bool Contains(T item)
        {
            sync.AcquireReaderLock(-1);
            bool res = collection.Contains(item);
            sync.ReleaseReaderLock();

            return res;
        }

        /// <summary>
        /// Copies the elements of the SafeObservableCollection<T> to an System.Array, 
        /// starting at a particular System.Array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional Array that is the destination of the elements copied 
        /// from SafeObservableCollection<T>. The Array must have zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in array at which copying begins.
        /// </param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            sync.AcquireWriterLock(-1);
            try { collection.CopyTo(array, arrayIndex); }
            finally { sync.ReleaseWriterLock(); }
        }

        /// <summary>
        /// Gets the number of elements contained in the SafeObservableCollection<T>.
        /// </summary>
        public int Count
        {
            get
            {
                sync.AcquireReaderLock(-1);
                int count = collection.Count;
                sync.ReleaseReaderLock();

                return count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the IList<T> is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return collection.IsReadOnly; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object 
        /// from the SafeObservableCollection<T>.
        /// </summary>
        /// <param name="item">The object to remove from the SafeObservableCollection<T>.</param>
        public bool Remove(T item)
        {
            bool removed = false;
            Action action = delegate
            {
                // The closure sets removed, which is ready when ModifyCollection returns because
                // Invoke runs synchronously.
                removed = DoRemove(item);
            };

            ModifyCollection(action);

            return removed;
        }

        private bool DoRemove(T item)
        {
            sync.AcquireWriterLock(-1);
            // The index is read before removal because the Remove event must report the position
            // the item had. Remove then deletes that same first occurrence.
            int index = this.collection.IndexOf(item);
            if (index == -1)
            {
                sync.ReleaseWriterLock();
                return false;
            }
            try
            {
                bool res = collection.Remove(item);
                ReportCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
                return res;
            }
            finally { sync.ReleaseWriterLock(); }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the SafeObservableCollection<T>.
        /// </summary>
        /// <returns>An SafeObservableCollection<T>.Enumerator for the SafeObservableCollection<T>.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // No lock is held while enumerating. A change made during enumeration makes the
            // List<T> enumerator throw InvalidOperationException.
            return collection.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return collection.GetEnumerator();
        }

        /// <summary>
        /// Determines the index of a specific item in the SafeObservableCollection<T>.
        /// </summary>
        /// <param name="item">The object to locate in the SafeObservableCollection<T>.</param>
        /// <returns>The index of item if found in the list; otherwise, -1.</returns>
        public int IndexOf(T item)
        {
            sync.AcquireReaderLock(-1);
            int res = collection.IndexOf(item);
            sync.ReleaseReaderLock();

            return res;
        }

        /// <summary>
        /// Inserts an item to the SafeObservableCollection<T> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert into the SafeObservableCollection<T>.</param>
        public void Insert(int index, T item)
        {
            Action action = delegate
            {
                DoInsert(index, item);
            };

            ModifyCollection(action);
        }

        private void DoInsert(int index, T item)
        {
            sync.AcquireWriterLock(-1);
            try
            {
                collection.Insert(index, item);
                ReportCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
            }
            finally { sync.ReleaseWriterLock(); }
        }

        /// <summary>
        /// Removes the System.Collections.Generic.IList<T> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            Action action = delegate
            {
                DoRemoveAt(index);
            };

            ModifyCollection(action);
        }

        private void DoRemoveAt(int index)
        {
            sync.AcquireWriterLock(-1);
            // An index at or past the end is ignored and raises no event. A negative index reaches
            // List<T> and throws.
            if (collection.Count == 0 || collection.Count <= index)
            {
                sync.ReleaseWriterLock();
                return;
            }
            try
            {
                T item = collection[index];
                collection.RemoveAt(index);
                ReportCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
            }
            finally { sync.ReleaseWriterLock(); }
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get or set.</param>
        /// <returns>The element at the specified index.</returns>
        public T this[int index]
        {
            get
            {
                sync.AcquireReaderLock(-1);
                try { return collection[index]; }
                finally { sync.ReleaseReaderLock(); }
            }
            set
            {
                Action action = delegate
                {
                    DoSet(index, value);
                };

                ModifyCollection(action);
            }
        }

        private void DoSet(int index, T value)
        {
            sync.AcquireWriterLock(-1);
            // An index at or past the end is ignored and raises no event. A negative index reaches
            // List<T> and throws.
            if (collection.Count == 0 || collection.Count <= index)
            {
                sync.ReleaseWriterLock();
                return;
            }
            try
            {
                T oldValue = collection[index];
                collection[index] = value;
                // The Replace event carries the new item first, then the old one.
                ReportReplaceCollectionChanged(NotifyCollectionChangedAction.Replace,
                    value, oldValue, index);
            }
            finally { sync.ReleaseWriterLock(); }
        }

        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            sync.AcquireWriterLock(-1);
            try { ((System.Collections.ICollection)collection).CopyTo(array, index); }
            finally { sync.ReleaseWriterLock(); }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get { return true; }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get { return sync; }
        }

        int System.Collections.IList.Add(object value)
        {
            // Add, Insert and the setter cast without checking, so a value of the wrong type
            // throws. Contains, IndexOf and Remove check the type first.
            this.Add((T)value);
            return this.Count - 1;
        }

        bool System.Collections.IList.Contains(object value)
        {
            return IsCompatibleObject(value) && this.Contains((T)value);
        }

        int System.Collections.IList.IndexOf(object value)
        {
            return IsCompatibleObject(value) ? this.IndexOf((T)value) : -1;
        }

        void System.Collections.IList.Insert(int index, object value)
        {
            this.Insert(index, (T)value);
        }

        bool System.Collections.IList.IsFixedSize
        {
            get { return ((System.Collections.IList)collection).IsFixedSize; }
        }

        void System.Collections.IList.Remove(object value)
        {
            if (IsCompatibleObject(value)) { this.Remove((T)value); }
        }

        object System.Collections.IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (T)value;
            }
        }

        private static bool IsCompatibleObject(object value)
        {
            // This accepts a T, or null when T is not a value type. Anything else makes Contains
            // false, IndexOf -1 and Remove do nothing, instead of a cast exception.
            if (!(value is T) && ((value != null) || typeof(T).IsValueType))
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
