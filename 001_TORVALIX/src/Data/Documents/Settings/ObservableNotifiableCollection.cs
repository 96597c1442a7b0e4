/*
 * An ObservableCollection that also listens to each item's PropertyChanged. It re-raises each item
 * change as one ItemPropertyChanged event on the collection, so listeners can watch every item
 * through a single subscription. Subscriptions are added and removed in OnCollectionChanged as
 * items enter and leave through collection operations.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TORVALIX.Data.Documents.Settings
{
    public class ObservableNotifiableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public ObservableNotifiableCollection()
            : base()
        { }

        public ObservableNotifiableCollection(IEnumerable<T> collection)
            : base(collection)
        { }

        public ObservableNotifiableCollection(List<T> list)
            : base(list)
        { }

        public event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;

        /// <summary>
        /// The base call runs first, so CollectionChanged subscribers are told before the item
        /// handlers are attached or detached.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            base.OnCollectionChanged(args);

            // For a Replace, both NewItems and OldItems are set, so the incoming item is hooked up
            // and the outgoing one is released.
            if (args.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in args.NewItems)
                {
                    item.PropertyChanged += new PropertyChangedEventHandler(OnItemPropertyChanged);
                }
            }

            if (args.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in args.OldItems)
                {
                    // Detaching the handler stops a removed item from raising ItemPropertyChanged
                    // and from keeping a reference to this collection.
                    item.PropertyChanged -= OnItemPropertyChanged;
                }
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot lead to invoking null.
            EventHandler<ItemPropertyChangedEventArgs> eventHandler = ItemPropertyChanged;
            if (eventHandler != null)
            {
                // The collection is the event sender. The item that actually changed, and the
                // property name, travel in the event args.
                eventHandler(this, new ItemPropertyChangedEventArgs(sender, args.PropertyName));
            }
        }
    }
}
