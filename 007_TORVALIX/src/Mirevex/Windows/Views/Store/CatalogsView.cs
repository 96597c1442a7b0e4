/*
 * A store catalogs view that creates its own CatalogsViewModel as DataContext. When the template
 * is applied, it looks up the books scroll viewer, the catalogs list box and the more-results
 * button by name, and subscribes to the scroll viewer's ScrollChanged event. The scroll handler
 * reads the list's item count only when all three parts were found.
 */
using System.Windows;
using System.Windows.Controls;
using TORVALIX.Windows.Views;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Data;
using TORVALIX.Windows.Controls;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class CatalogsView : ApplicationView
    {        
        #region Member variables

        /// <summary>
        /// Filled in OnApplyTemplate; any of these may stay null when the template lacks that part,
        /// and the handler checks for this.
        /// </summary>
        private ScrollViewer _scrollViewer;
        private AccessibleListBox _listBox;
        private Button _moreResultsButton;

        #endregion Member variables

        #region Constructors

        public CatalogsView()
        {
            this.DefaultStyleKey = typeof(CatalogsView);
            // Each view instance gets its own new view model.
            this.DataContext = new CatalogsViewModel();
        }

        #endregion Constructors

        #region Properties
        #endregion Properties

        #region Methods

        #region override methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _scrollViewer = GetTemplateChild<ScrollViewer>("BooksScrollViewer");
            _listBox = GetTemplateChild<AccessibleListBox>("CatalogsListBox");
            _moreResultsButton = GetTemplateChild<Button>("MoreResultsButton");

            // Subscribes only when the template supplies BooksScrollViewer.
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged += OnScrollChanged;
            }
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Handles scroll changes of the books scroll viewer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Requires all three template parts before touching the list.
            if (_listBox != null && _scrollViewer != null && _moreResultsButton != null)
            {
                var itemCount = _listBox.Items.Count;
            }
        }
        #endregion Event Handlers
        #endregion Methods
    }
}
