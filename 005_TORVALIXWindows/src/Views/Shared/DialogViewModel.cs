/*
 * Runs a modal dialog that shows a series of pages with its own back and forward history. Navigate
 * records the focused element when no dialog is open and places one reused DialogView host in the
 * "ModalRegion". It then hands the item to an ApplicationNavigation whose Navigating event is
 * handled by OnNavigating. OnNavigating builds or reuses the page, obscures the old one, then
 * adds, loads, reveals and focuses the new one. CloseCommand drops the current page unless it is
 * retained, hides the dialog, restores focus and starts a new history. It then re-subscribes
 * OnNavigating and raises Closing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Navigation;
using System.Collections.Generic;
using TORVALIX.Windows.Media;
using TORVALIX.Configuration;
using TORVALIX.MEF;
using System.Linq;
using Microsoft.Practices.Prism.Regions;

namespace TORVALIX.Windows.Views.Shared
{
    [Export(typeof(IDialogViewModel))]
    public class DialogViewModel : ApplicationViewModel, IDialogViewModel
    {
        #region Class Variables
        /// <summary>
        /// Gates CanNavigateBackward and CanNavigateForward. Its setter notifies only this
        /// property, not those two.
        /// </summary>
        private bool _isNavigationEnabled = true;
        /// <summary>
        /// Recorded only when the modal region is empty, so navigating inside an open dialog keeps
        /// the element that had focus before the dialog opened.
        /// </summary>
        private IInputElement _lastFocusedElement;
        /// <summary>
        /// Replaced on every close, so each opening starts with empty history. OnNavigating must be
        /// attached to each new instance.
        /// </summary>
        private ApplicationNavigation _dialogNavigationModel = new ApplicationNavigation();
        /// <summary>
        /// Keyed by page type and never cleared, so a Retained page type has one instance that is
        /// reused across navigations and openings.
        /// </summary>
        private Dictionary<Type, object> retainedControls = new Dictionary<Type, object>();
        /// <summary>
        /// The one dialog host, shown again on every opening: its panel keeps the retained views,
        /// which can be the child of one element only.
        /// </summary>
        private DialogView _dialogView;
        #endregion

        #region Public events
        /// <summary>
        /// Raised last when closing, with Instance as sender.
        /// </summary>
        public event EventHandler Closing;
        #endregion

        #region public properties

        static IDialogViewModel _instance;
        ObservableCollection<IApplicationView> _views;

        public INavigationItem LastNavigationItem { get; set; }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // The handler is detached from the old model before it is replaced, so the
                    // discarded history no longer calls OnNavigating.
                    _dialogNavigationModel.Navigating -= new EventHandler<NavigationEventArgs>(OnNavigating);
                    // Clearing the current view means the next OnNavigating finds no old view to
                    // obscure, so a page that is not retained leaves the host here.
                    if (Instance.CurrentView != null && Instance.CurrentView.Lifetime != ApplicationViewLifetime.Retained)
                    {
                        Views.Remove(Instance.CurrentView);
                    }
                    Instance.CurrentView = null;
                    RegionView.HideDialog(this);
                    // Focus restoration is deferred with Execute.EndOfMessageLoop rather than done
                    // during the hide.
                    Execute.EndOfMessageLoop(new Action(() =>
                        {
                            if (_lastFocusedElement != null)
                            {
                                _lastFocusedElement.Focus();
                            }
                        }));
                    _dialogNavigationModel = new ApplicationNavigation();
                    _dialogNavigationModel.Navigating += new EventHandler<NavigationEventArgs>(OnNavigating);
                    if (Closing != null)
                    {
                        Closing(Instance, EventArgs.Empty);
                    }
                });
            }
        }

        public ICommand NavigateBackCommand
        {
            get { return new RelayCommand(param => NavigateBackClicked()); }
        }
        public ICommand NavigateForwardCommand
        {
            get { return new RelayCommand(param => NavigateForwardClicked()); }
        }

        public bool IsNavigationEnabled
        {
            get 
            {
                return _isNavigationEnabled;
            }
            set
            {
                _isNavigationEnabled = value;
                NotifyPropertyChanged(() => this.IsNavigationEnabled);
            }
        }

        public bool CanNavigateBackward
        {
            // Example: if the history has an earlier page but IsNavigationEnabled is false, this
            // returns false.
            get { return _dialogNavigationModel.CanNavigateBackward && IsNavigationEnabled; }
        }

        public bool CanNavigateForward
        {
            get { return _dialogNavigationModel.CanNavigateForward && IsNavigationEnabled; }
        }

        IApplicationView _currentView;
        public IApplicationView CurrentView
        {
            get { return this._currentView; }
            set
            {
                this._currentView = value;
                NotifyPropertyChanged(() => this.CurrentView);
            }
        }

        public static IDialogViewModel Instance
        {
            get
            {
                // Resolved through MefBootstrapper on first access and cached in the static field.
                // The null check has no locking.
                if (_instance == null)
                {
                    _instance = (IDialogViewModel)MefBootstrapper.Resolve(typeof(IDialogViewModel));
                }

                return _instance;
            }
        }

        public ObservableCollection<IApplicationView> Views
        {
            get { return this._views; }
            set
            {
                this._views = value;
                NotifyPropertyChanged(() => this.Views);
            }
        }

        #endregion
        #region Constructors
        public DialogViewModel()
            : base()
        {
            Views = new ObservableCollection<IApplicationView>();

            _dialogNavigationModel.Navigating +=new EventHandler<NavigationEventArgs>(OnNavigating);
        }

        #endregion
        #region Public methods
        public void Navigate(INavigationItem navItem)
        {
            LastNavigationItem = navItem;
            DialogView dialogView = null;

            IRegion modalRegion = RegionView.GetRegion(this, "ModalRegion");
            // An empty region means no dialog is showing, so this is the focus to restore on
            // close.
            if (modalRegion.Views.Count() == 0 && System.Windows.Application.Current != null)
            {
                _lastFocusedElement = FocusManager.GetFocusedElement(System.Windows.Application.Current.MainWindow);
            }

            // With no application, a new host is used that is neither kept nor added to the
            // region.
            if (System.Windows.Application.Current == null) // We have no app
            {
                dialogView = new DialogView();
            }
            else if( modalRegion.Views.Count() == 0)
            {
                // The single host is reused so retained views keep their one parent element.
                if (_dialogView == null)
                {
                    _dialogView = new DialogView();
                }
                dialogView = _dialogView;
                modalRegion.Add(dialogView);
                
            }
            else
            {
                // A dialog is already open, so the host already in the region is reused.
                dialogView = modalRegion.Views.First() as DialogView;
            }
            
            // Focus is deferred by 1 ms through AnimationHelper.Delay rather than applied at once.
            AnimationHelper.Delay(TimeSpan.FromMilliseconds(1), () =>
            {
                dialogView.Focus();
            });

            // Page creation and switching happen in OnNavigating, which is subscribed to this
            // model's Navigating event.
            _dialogNavigationModel.Navigate(navItem);

            // Both derived properties are refreshed because the history has changed.
            NotifyPropertyChanged(() => this.CanNavigateBackward);
            NotifyPropertyChanged(() => this.CanNavigateForward);

            if (UserSettings.Instance.EnableAccessibleMode)
            {
                SoundHelper.PlayClick();
            }
        }

        /// <summary>
        /// Back-button behaviour. On the dialog's first page, or when navigation is disabled,
        /// CanNavigateBackward is false and the dialog closes.
        /// </summary>
        public void NavigateBackOrClose()
        {
            if ( CanNavigateBackward )
            {
                NavigateBackCommand.Execute(null);
            }
            else
            {
                CloseCommand.Execute(null);
            }
        }
        #endregion

        #region private Methods
        private void NavigateBackClicked()
        {
            _dialogNavigationModel.NavigateBack();
            NotifyPropertyChanged(() => CanNavigateBackward);
            NotifyPropertyChanged(() => CanNavigateForward);
        }

        private void NavigateForwardClicked()
        {
            _dialogNavigationModel.NavigateForward();
            NotifyPropertyChanged(() => CanNavigateBackward);
            NotifyPropertyChanged(() => CanNavigateForward);
        }

        /// <summary>
        /// Swaps the current page for the navigated item's page. It reuses a retained instance or
        /// creates a new one, obscures the old page, then adds, loads, reveals and focuses the new
        /// one.
        /// </summary>
        private void OnNavigating(object sender, NavigationEventArgs args)
        {
            var retained = false;
            var oldView = CurrentView;
            IApplicationView newView = null;
            
            // If the control is retained, get it from retainedControls
            // otherwise, instantiate it.
            if (retainedControls.ContainsKey(args.Item.Type))
            {
                newView = retainedControls[args.Item.Type] as IApplicationView;
                retained = true;
            }
            else
            {
                // Needs a parameterless constructor. A type that is not an IApplicationView yields
                // null here and so fails the FrameworkElement check below.
                newView = Activator.CreateInstance(args.Item.Type) as IApplicationView;
                if (newView as FrameworkElement == null)
                {
                    throw new Exception("Derived View classes must implement be derived from FrameworkElement");
                }
            }

            // Tell the old control that it is being obscured
            // and remove it if it is not marked retained.
            if (oldView != null)
            {
                // The old page is removed only once its visual state changes after Obscure, so it
                // stays in Views while it transitions out. Retained pages are never removed.
                oldView.CurrentVisualStateChanged += (s, e) =>
                {
                    if (oldView.Lifetime != ApplicationViewLifetime.Retained)
                    {
                        Views.Remove(oldView);
                    }
                };
                oldView.Obscure();
            }

            if (newView != null)
            {
                // Add the new control, reveal it, and set initial focus
                CurrentView = newView;

                // Retained pages are never removed from Views, so adding them again would
                // duplicate them.
                if (!retained)
                {
                    Views.Add(newView);
                }

                // Load runs on every navigation, including reused retained pages, with the current
                // item's parameters.
                newView.Load(args.Item.Parameters);

                // Add control to retained collection if it is Retained.
                if (newView as IApplicationView != null &&
                    newView.Lifetime == ApplicationViewLifetime.Retained &&
                    !retainedControls.ContainsKey(args.Item.Type))
                {
                    retainedControls.Add(args.Item.Type, newView);
                }

                // Reveal and initial focus come last, after the page is in Views and loaded.
                CurrentView.Reveal();
                CurrentView.SetInitialFocus();
            }

            if (UserSettings.Instance.EnableAccessibleMode)
            {
                SoundHelper.PlayClick();
            }
        }
        #endregion
    }
}
