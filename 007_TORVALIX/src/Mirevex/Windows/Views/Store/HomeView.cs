/*
 * Shows the store home page with its view model supplied by MEF. The constructor sets the style
 * key and then satisfies imports, which runs the ViewModelInstance setter and makes a new,
 * non-shared HomeViewModel the DataContext.
 */
using System.ComponentModel.Composition;
using TORVALIX.MEF;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class HomeView : ApplicationView
    {
        /// <summary>
        /// Sets up the View DataContext with the parameter Instance
        /// </summary>
        /// <param name="instance">The ViewModel instance</param>
        [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
        public HomeViewModel ViewModelInstance
        {
            get
            {
                return DataContext as HomeViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        public HomeView()
        {
            DefaultStyleKey = typeof(HomeView);
            CompositionInitializer.SatisfyImports(this);
        }
    }
}
