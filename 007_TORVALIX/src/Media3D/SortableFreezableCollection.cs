/*
 * Freezable collection that reorders its items in place by their CompareTo and skips the work when
 * nothing was added, removed or replaced since the last Sort.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using System.Collections.Specialized;

namespace TORVALIX.Media3D
{
    public class SortableFreezableCollection<T> : FreezableCollection<T> where T : DependencyObject, System.IComparable<T>
    {
        private bool isSorted = false;

        public SortableFreezableCollection()
            : base()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Any collection change clears the flag, including the moves Sort itself makes; that is
        /// why Sort sets it only after its loops.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            isSorted = false;
        }

        public void Sort()
        {
            // don't do work unless something actually changed
            if (isSorted)
            {
                return;
            }

            // insertion sort
            for (int i = 0; i < Count - 1; ++i)
            {
                // Moves any later item smaller than this[i] to position i, so after pass i that
                // slot holds a minimum of the rest; ties are not moved.
                for (int j = i; j < Count; ++j)
                {
                    T tmp;
                    if (this[j].CompareTo(this[i]) < 0)
                    {
                        tmp = this[j];
                        RemoveAt(j);
                        Insert(i, tmp);
                    }
                }
            }

            isSorted = true;
        }

        protected override Freezable CreateInstanceCore()
        {
            return new SortableFreezableCollection<T>();
        }
    }
}
