/*
 * Hosts the store's category browsing page and pages in more results as the reader scrolls. MEF
 * import in the constructor creates a fresh view model, makes it the DataContext and hooks its
 * PropertyChanged, so a new category or subcategory scrolls the book list back to the top.
 * OnApplyTemplate finds the scroll viewer, list box and more-results button, and the scroll
 * handler runs the next-page commands when a downward scroll nears the bottom.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.MEF;
using TORVALIX.Models;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class CategoriesView : ApplicationView
    {
        private ScrollViewer _scrollViewer;
        private AccessibleListBox _listBox;
        private Button _moreResultsButton;
        /// <summary>
        /// Sets up the View DataContext with the parameter Instance
        /// </summary>
        /// <param name="instance">The ViewModel instance</param>
        [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
        public CategoriesViewModel ViewModelInstance
        {
            get
            {
                return DataContext as CategoriesViewModel;
            }
            // Each assignment adds another PropertyChanged handler, and value must not be null.
            // The handler looks the scroll viewer up by name when the event arrives, so it does
            // nothing before the template is applied.
            set
            {
                DataContext = value;
                value.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs evArgs) =>
                {
                    switch (evArgs.PropertyName)
                    {
                        case "SelectedCategory":
                        case "SelectedSubcategory":
                            var categoryScrollViewer = GetTemplateChild("categoryBooksScrollViewer") as ScrollViewer;
                            if (categoryScrollViewer != null)
                                categoryScrollViewer.ScrollToTop();
                            break;
                    }
                };
            }
        }

        public CategoriesView()
        {
            DefaultStyleKey = typeof(CategoriesView);
            TORVALIX.MEF.CompositionInitializer.SatisfyImports(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _scrollViewer = GetTemplateChild<ScrollViewer>("categoryBooksScrollViewer", false);
            _listBox = GetTemplateChild<AccessibleListBox>("CategoryListBox", false);
            _moreResultsButton = GetTemplateChild<Button>("MoreResultsButton", false);
            if (_scrollViewer != null)
                _scrollViewer.ScrollChanged += OnScrollChanged;
        }

        private void OnScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // More results load only when the list has items, the more-results button is visible,
            // the scroll moved down and the viewport bottom is within a quarter of its height from
            // the end. With ScrollableHeight 1000 and ViewportHeight 400, offset 901 gives 901 +
            // 100 = 1001 > 1000 and loads, while offset 900 gives exactly 1000 and does not.
            if (_listBox != null && _scrollViewer != null && _moreResultsButton != null &&
                _listBox.Items.Count > 0 && ViewModelInstance.MoreResultsButtonVisibility == Visibility.Visible &&
                e.VerticalChange > 0 && ((ScrollViewer)sender).VerticalOffset + ((ScrollViewer)sender).ViewportHeight / 4 > ((ScrollViewer)sender).ScrollableHeight)
            {
                ViewModelInstance.NextPageCommand.Execute(null);
                _moreResultsButton.Command.Execute(null);
            }
        }
    }
}
