/*
 * A base view model that announces logical state changes. NotifyStateChanged records the name
 * globally and in CurrentState, calls the OnCurrentStateChanged hook, and then raises
 * CurrentStateChanged, to which a loaded ApplicationView subscribes. The other virtual hooks do
 * nothing here.
 */
using TORVALIX.Models;
using System;

namespace TORVALIX.Windows.Views
{
    public class ApplicationViewModel : ViewModel, INotifyLogicalStateChanged
    {
        /// <summary>
        /// The empty delegate keeps the event non-null, so it is raised without a null check.
        /// </summary>
        public event LogicalStateChangedEventHandler CurrentStateChanged = delegate { };

        private string _currentState;
        public string CurrentState
        {
            get
            {
                return _currentState;
            }
            private set
            {
                _currentState = value;

                NotifyPropertyChanged(() => CurrentState);
            }
        }

        public virtual void OnCurrentStateChanging(string stateName)
        {
        }

        public virtual void OnCurrentStateChanged(string stateName)
        {                       
        }

        public virtual void OnObscure()
        {
        }

        public virtual void OnReveal()
        {
        }

        public virtual void Load(object parameters)
        {
        }

        protected void NotifyStateChanged(string stateName, bool useAnimations = true)
        {
            // The shared state is set first, so its global listeners run before this model's own
            // hook and event.
            ApplicationViewModelStateSync.CurrentState = stateName;
            CurrentState = stateName;
            OnCurrentStateChanged(stateName);
            CurrentStateChanged(this, new StateChangedEventArgs(stateName, useAnimations));
        }

        protected void NotifyStateChanged(Enum state, bool useAnimations = true)
        {
            this.NotifyStateChanged(state.ToString(), useAnimations);
        }
    }
}
