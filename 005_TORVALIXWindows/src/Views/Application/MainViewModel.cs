using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using TORVALIX.Navigation;
using TORVALIX.Windows.Media.Animation;

namespace TORVALIX.Windows.Views.Application
{
    /// <summary>
    /// Switches the top-level view on each main navigation: the view of the navigated type is
    /// created (or a retained one reused), loaded with the item's parameters and revealed, and the
    /// previous view is obscured and, unless retained, dropped once its state change ends.
    /// </summary>
    public class MainViewModel : ApplicationViewModel
    {
        #region Fields

        private IApplicationView _currentView;
        private readonly Dictionary<Type, IApplicationView> _retainedViews = new Dictionary<Type, IApplicationView>();

        #endregion

        #region Properties

        /// <summary>
        /// The views in the main area; the current one on top while the previous one fades.
        /// </summary>
        public ObservableCollection<IApplicationView> Views { get; private set; }

        /// <summary>
        /// The view the main navigation shows.
        /// </summary>
        public IApplicationView CurrentView
        {
            get { return _currentView; }
            private set
            {
                _currentView = value;
                NotifyPropertyChanged(() => CurrentView);
            }
        }

        #endregion

        #region Constructors

        public MainViewModel()
        {
            Views = new ObservableCollection<IApplicationView>();
        }

        #endregion

        #region Public methods

        public override void Initialize()
        {
            base.Initialize();
            ApplicationModel.Current.Navigation.Navigating += OnMainNavigating;
        }

        public override void Release()
        {
            base.Release();
            ApplicationModel.Current.Navigation.Navigating -= OnMainNavigating;
        }

        #endregion

        #region Private methods

        private void OnMainNavigating(object sender, NavigationEventArgs e)
        {
            IApplicationView view;
            bool retained = _retainedViews.TryGetValue(e.Item.Type, out view);
            if (!retained)
            {
                view = Activator.CreateInstance(e.Item.Type) as IApplicationView;
                if (!(view is FrameworkElement))
                {
                    throw new Exception("Derived View classes must implement be derived from FrameworkElement");
                }
            }

            var oldView = CurrentView;
            if (oldView != null && oldView != view)
            {
                oldView.CurrentVisualStateChanged += (s, args) =>
                {
                    if (!IsRetained(oldView) && oldView != CurrentView)
                    {
                        Views.Remove(oldView);
                    }
                };
                oldView.Obscure();
            }

            CurrentView = view;
            view.Load(e.Item.Parameters);
            if (IsRetained(view))
            {
                _retainedViews[e.Item.Type] = view;
            }

            // A view that asks for it is put on screen only after its delay, so the previous view
            // and the header can finish their transitions first.
            AnimationHelper.Delay(view.DelayCreation, delegate
            {
                if (CurrentView != view)
                {
                    return;
                }

                if (!Views.Contains(view))
                {
                    Views.Add(view);
                }

                view.Reveal();
                view.SetInitialFocus();
            });
        }

        private static bool IsRetained(IApplicationView view)
        {
            return view.Lifetime == ApplicationViewLifetime.Retained || view.Lifetime == ApplicationViewLifetime.FullyRetained;
        }

        #endregion
    }
}
