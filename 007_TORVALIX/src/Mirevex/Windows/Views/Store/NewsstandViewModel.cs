/*
 * A view model for the newsstand page that adds no state or commands; its Initialize only defers
 * to the base ApplicationViewModel.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Data;
using TORVALIX.Models;
using TORVALIX.Models.Primitives;
using TORVALIX.Navigation;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;

namespace TORVALIX.Mirevex.Windows.Views.Store
{    
    public class NewsstandViewModel : ApplicationViewModel
    {

        public override void Initialize()
        {                                
            base.Initialize();
        }
    }
}
