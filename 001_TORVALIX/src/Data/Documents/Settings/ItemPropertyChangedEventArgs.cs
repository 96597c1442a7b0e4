using System.ComponentModel;

namespace TORVALIX.Data.Documents.Settings
{
    /// <summary>
    /// Special instance of event args that are also aware of the item
    /// where the property has changed.
    /// </summary>
    public class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
        {
            private object item;
            /// <summary>
            /// Item is the object whose property changed, so one handler can tell apart the items
            /// it listens to. It is fixed at construction.
            /// </summary>
            public ItemPropertyChangedEventArgs(object item, string propertyName) : base(propertyName) 
            {
                this.item = item;
            }

            public object Item
            {
                get { return item; }
            }
        }
}
