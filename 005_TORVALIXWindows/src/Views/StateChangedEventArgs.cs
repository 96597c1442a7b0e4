using System;

namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// Names the state a view or view model has moved to.
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(string stateName, bool useAnimations)
        {
            StateName = stateName;
            UseAnimations = useAnimations;
        }

        /// <summary>
        /// The name of the new state.
        /// </summary>
        public string StateName { get; private set; }

        /// <summary>
        /// Whether the change to the state is animated.
        /// </summary>
        public bool UseAnimations { get; private set; }
    }
}
