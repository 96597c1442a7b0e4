/*
 * Shows the quality guide with a view model created in the view's constructor; the view model's
 * Initialize and Release only defer to the base class, adding no state or behaviour of their own.
 */
using System.Windows;
using Microsoft.Practices.Prism.Regions;
using TORVALIX.Mirevex.Windows.Views.Shared;

using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;

using TORVALIX.Configuration;

namespace TORVALIX.Mirevex.Windows.Views.Shared {
    public class QualityGuideView : ApplicationView {
        public QualityGuideView() {
            DefaultStyleKey = typeof(QualityGuideView);
            DataContext = new QualityGuideViewModel();
        }
    }

    public class QualityGuideViewModel : ApplicationViewModel {
        public QualityGuideViewModel() {
        }

        public override void Initialize() {
            base.Initialize();
        }

        public override void Release() {
            base.Release();
        }
    }
}
