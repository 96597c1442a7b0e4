/*
 * Hosts the favorites panel: during construction MEF fills ViewModel with its own non-shared
 * FavoritesPanelViewModel, which the property stores as DataContext.
 */
using TORVALIX.MEF;
using System.ComponentModel.Composition;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class FavoritesPanelView : ApplicationView
    {
        [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
        public FavoritesPanelViewModel ViewModel
        {
            get { return DataContext as FavoritesPanelViewModel; }
            set { DataContext = value; }
        }

        public FavoritesPanelView()
        {
            this.DefaultStyleKey = typeof(FavoritesPanelView);
            CompositionInitializer.SatisfyImports(this);
        }
    }
}
