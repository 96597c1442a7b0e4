using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using TORVALIX.Windows.Views;

namespace TORVALIX.Models
{
    /// <summary>
    /// Base of the models and view models: a DependencyObject (so it belongs to the thread that
    /// made it) that reports property changes and is initialized and released by its view.
    /// </summary>
    public class ViewModel : DependencyObject, INotifyPropertyChanged, IInitializeAware, IDisposable
    {
        /// <summary>
        /// Raised on the thread that calls NotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called once the view showing this model has loaded.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Called when the view showing this model is released; drops subscriptions and resources.
        /// </summary>
        public virtual void Release()
        {
        }

        /// <summary>
        /// Releases the model.
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The lambda body must name a property or field, e.g. () =&gt; Title. Any other
        /// expression throws an InvalidCastException.
        /// </summary>
        protected void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            MemberExpression memberExpression;

            // A Convert node wraps the member access when the lambda's type differs from the
            // property's type.
            if (property.Body is UnaryExpression)
            {
                memberExpression = (MemberExpression)((UnaryExpression)property.Body).Operand;
            }
            else
            {
                memberExpression = (MemberExpression)property.Body;
            }

            NotifyPropertyChanged(memberExpression.Member.Name);
        }
    }
}
