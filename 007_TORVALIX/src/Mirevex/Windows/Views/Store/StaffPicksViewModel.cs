/*
 * An empty view model for the staff picks page; all of its behavior comes from the
 * ApplicationViewModel base class.
 */
using System.ComponentModel.Composition;
using System.Windows;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Navigation;
using TORVALIX.Store.Services;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class StaffPicksViewModel : ApplicationViewModel
    {
    }
}
