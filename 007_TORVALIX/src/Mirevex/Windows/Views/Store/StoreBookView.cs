/*
 * Displays one store book and wraps a raw Book assigned as DataContext in a StoreBookViewModel, so
 * templates bind to the view model either way.
 */
using System.Windows;
using TORVALIX.Windows.Views;
using TORVALIX.Data;


namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class StoreBookView : ApplicationView
    {
        public StoreBookView()
        {
            DefaultStyleKey = typeof(StoreBookView);
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Replacing the DataContext raises this handler again with the wrapper, which then
            // takes the other branch.
            if (e.NewValue is Book)
            {
                this.DataContext = new StoreBookViewModel(e.NewValue as Book);
            }
            else
            {
                this.DataContext = e.NewValue;
            }
        }
    }
}
