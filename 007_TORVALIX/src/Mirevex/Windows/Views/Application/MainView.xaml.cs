/*
 * Main window content control. It sets its own default style key and creates a MainViewModel as
 * its data context. It also supplies a ViewVisualStateNameResolver through the overridden
 * VisualStateNameResolver property; the resolver is created on first read and reused on every
 * later read.
 */
using TORVALIX.Navigation;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Application;

namespace TORVALIX.Mirevex.Windows.Views.Application
{
    public class MainView : TORVALIX.Windows.Views.Application.MainView
    {
        public MainView()
        {
            DefaultStyleKey = typeof(MainView);
            this.DataContext = new MainViewModel();
        }

        ViewVisualStateNameResolver _resolver;
        protected override VisualStateNameResolver VisualStateNameResolver
        {
            get
            {
                // If resolver is null, create a new VisualStateNameResolver.
                if (_resolver == null)
                {
                    _resolver = new ViewVisualStateNameResolver();
                }

                return _resolver;
            }
        }
            
    }
}
