/*
 * A base WPF control that ties a view to its ApplicationViewModel. Once loaded, it subscribes to
 * the view model's logical state changes and maps each name to a visual state, which is applied
 * later on the dispatcher. Reveal and Obscure move the view between its Reveal and Obscure visual
 * states. A storyboard completion, or a timed fallback, reports the reached state back through
 * OnCurrentVisualStateChanged, which resolves the name back for the view model and raises
 * CurrentVisualStateChanged. With the Default lifetime, the view model and the view are released
 * when the view is obscured or when it is detached from the visual tree after loading.
 */
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Media.Animation;
using System;
using System.Windows;
using System.Windows.Media;
using Grid = System.Windows.Controls.Grid;

namespace TORVALIX.Windows.Views
{
    public class ApplicationView : Control, IApplicationView, IFocusAware
    {
        private string _currentState;
        private bool _isLoaded;
        /// <summary>
        /// Counts TrackVisualStateStoryboard calls. A report from an older call is dropped once a
        /// newer one has started.
        /// </summary>
        private int _stateTransition;

        public event EventHandler<StateChangedEventArgs> CurrentVisualStateChanged;

        public ApplicationView()
        {
            this.LayoutUpdated += OnLayoutUpdated;
            // The longest wait for a Reveal or Obscure storyboard before the state is reported
            // anyway.
            this.MaximumObscureTimeAllowed = TimeSpan.FromSeconds(1);
        }

        protected virtual ApplicationViewModel ViewModel
        {
            get { return this.DataContext as ApplicationViewModel; }
        }

        protected virtual VisualStateNameResolver VisualStateNameResolver
        {
            get { return TORVALIX.Windows.Views.VisualStateNameResolver.Default; }
        }

        public virtual ApplicationViewLifetime Lifetime
        {
            get { return ApplicationViewLifetime.Default; }
        }

        public virtual TimeSpan DelayCreation { get { return TimeSpan.Zero; } }

        public TimeSpan MaximumObscureTimeAllowed { get; set; }

        public override void OnApplyTemplate()
        {
            
            base.OnApplyTemplate();
        }

        protected virtual void OnCurrentVisualStateChanged(object sender, StateChangedEventArgs e)
        {
            var vm = ViewModel;
            if (vm != null)
            {
                // The view model receives the logical name, resolved back from the visual state
                // name.
                vm.OnCurrentStateChanged(this.VisualStateNameResolver.ResolveBack(e.StateName));
            }
            if (CurrentVisualStateChanged != null)
            {
                CurrentVisualStateChanged(this, new StateChangedEventArgs(e.StateName, true));
            }
        }

        protected virtual void GoToVisualState(string stateName, bool useAnimations = true)
        {
            _currentState = stateName;
            // The state change is queued on the dispatcher rather than applied at once, while
            // _currentState is updated immediately.
            this.Dispatcher.BeginInvoke(new Action(() => VisualStateManager.GoToState(this, stateName, useAnimations)));
        }

        protected virtual void OnCurrentLogicalStateChanged(object sender, StateChangedEventArgs e)
        {
            GoToVisualState(this.VisualStateNameResolver.Resolve(e.StateName), e.UseAnimations);
        }

        public void Load(object parameters)
        {
            // The view's OnLoad hook runs before the view model's Load.
            OnLoad(parameters);
            var vm = this.ViewModel;
            if (vm != null)
            {
                vm.Load(parameters);
            }
        }

        protected virtual void OnLoad(object parameters)
        {
        }

        public virtual void Close()
        {
            var vm = this.ViewModel;
            if (vm != null)
            {
                // The view model is released before the view's own OnClose hook runs.
                vm.Release();
            }
            OnClose();
        }

        protected virtual void OnClose()
        {
        }

        public virtual bool SetFocus()
        {
            return this.Focus();
        }
        public virtual bool SetInitialFocus()
        {
            return this.Focus();
        }

        public void Reveal()
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.OnReveal();
            }
            OnReveal();
            this.IsHitTestVisible = true;
            // Tracking is set up before the state change is queued. When Reveal runs on the UI
            // thread, the storyboard handlers are therefore attached before the storyboard starts.
            TrackVisualStateStoryboard(ViewStates.Reveal.ToString());
            GoToVisualState(ViewStates.Reveal.ToString(), true);
        }

        public virtual void Obscure()
        {
            if (this.Lifetime == ApplicationViewLifetime.Default)
            {
                // With the Default lifetime, obscuring releases the view model and unhooks the
                // view before the view model's OnObscure runs.
                ReleaseBase();
            }

            if (this.ViewModel != null)
            {
                this.ViewModel.OnObscure();
            }

            OnObscure();
            // Hit testing is turned off, so an obscured view stops receiving mouse input.
            this.IsHitTestVisible = false;
            GoToVisualState(ViewStates.Obscure.ToString(), true);
            TrackVisualStateStoryboard(ViewStates.Obscure.ToString());
        }

        private void TrackVisualStateStoryboard(string stateName)
        {
            var transition = ++_stateTransition;
            var reported = false;
            Action<string> report = name =>
            {
                // A second report for the same transition is ignored, as is any report after a
                // newer transition has begun.
                if (reported || transition != _stateTransition)
                {
                    return;
                }
                reported = true;
                this.OnCurrentVisualStateChanged(this, new StateChangedEventArgs(name, true));
            };
            var layoutRoot = this.GetTemplateChild<Grid>("LayoutRoot", false);
            if (layoutRoot != null)
            {
                foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(layoutRoot))
                {
                    foreach (VisualState state in group.States)
                    {
                        // The match is by prefix, so a state named "RevealFast" answers a "Reveal"
                        // request. The first matching storyboard to complete reports its own full
                        // state name.
                        if (state.Name.StartsWith(stateName) && state.Storyboard != null)
                        {
                            // Each handler removes itself when it runs and reports only for the
                            // latest transition.
                            var storyboard = state.Storyboard;
                            var stateNameFound = state.Name;
                            EventHandler completed = null;
                            completed = (sender, e) =>
                            {
                                storyboard.Completed -= completed;
                                report(stateNameFound);
                            };
                            storyboard.Completed += completed;
                        }
                    }
                }
            }
            // The timed fallback reports the state only if no storyboard has reported it and no
            // newer transition has started.
            AnimationHelper.Delay(MaximumObscureTimeAllowed, () => report(stateName));
        }

        protected virtual void OnReveal()
        {
        }

        protected virtual void OnObscure()
        {
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This flag is set before anything else, so OnLayoutUpdated releases a view with no
            // parent only after it has loaded.
            _isLoaded = true;

            ApplicationViewModel vm = this.ViewModel;
            INotifyLogicalStateChanged state = vm;
            if (state != null)
            {
                // Logical state changes from the view model now drive GoToVisualState through
                // OnCurrentLogicalStateChanged.
                state.CurrentStateChanged += OnCurrentLogicalStateChanged;
            }
            IInitializeAware init = vm;
            if (init != null)
            {
                init.Initialize();
            }

            // Reveal runs only after the subscription and Initialize, so the view model is ready
            // when OnReveal is called.
            Reveal();
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            var parent = VisualTreeHelper.GetParent(this);
            // A loaded view with the Default lifetime that has been removed from the visual tree
            // is released here.
            if (parent == null && Lifetime == ApplicationViewLifetime.Default && _isLoaded)
            {
                ReleaseBase();
            }
        }

        private void ReleaseBase()
        {
            var rel = this.ViewModel;
            if (rel != null)
            {
                rel.Release();
            }
            Release();
            // Both handlers are unhooked, so neither Loaded nor a later detach from the tree can
            // run these steps again.
            this.Loaded -= OnLoaded;
            this.LayoutUpdated -= OnLayoutUpdated;
        }

        protected virtual void Release()
        {
            // left intentionally blank
        }
    }
}
