using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace TORVALIX.Collections
{
    /// <summary>
    /// An ObservableCollection that adds many items with a single Reset notification, so a
    /// bound list is rebuilt once instead of once per item.
    /// </summary>
    public class OptimizedObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds the items and raises one Reset change.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
