/*
 * Shows search results with a new SearchPanelViewModel as its data context and, once the template
 * is applied, scrolls the results list to each newly selected item.
 */
using System.Windows.Controls;
using TORVALIX.Windows.Views;
using System.Windows;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class SearchPanelView : ApplicationView
    {
        #region Constructors

        public SearchPanelView()
        {
            DefaultStyleKey = typeof(SearchPanelView);
            DataContext = new SearchPanelViewModel();
        }
        #endregion

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no ListBox named SearchResultsListBox, no handler is attached
            // and selecting a result does not scroll the list.
            var listBox = GetTemplateChild("SearchResultsListBox") as ListBox;
            if (listBox != null)
            {
                listBox.SelectionChanged += OnSelectionChanged;
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }

            // Do not scroll if the selection is being cleared
            if (e.AddedItems.Count > 0)
            {
                // When several items are selected at once, only the first added item is scrolled
                // into view.
                listBox.ScrollIntoView(e.AddedItems[0]);
            }
        }
        #endregion
    }
}
