using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace TORVALIX.Data
{
    /// <summary>
    /// Base of serialized data objects that report property changes. It has no public settable
    /// members, so XML serialization sees only the derived class's data; subscribers are not
    /// serialized.
    /// </summary>
    [Serializable]
    public abstract class BindableObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The lambda body must name a property or field, e.g. () =&gt; PageIndex.
        /// </summary>
        protected void RaisePropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            var body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
            RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }
    }
}
