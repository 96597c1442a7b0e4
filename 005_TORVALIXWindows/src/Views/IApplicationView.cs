using System;

namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// A view that a navigating view model loads, reveals and obscures.
    /// </summary>
    public interface IApplicationView : IFocusAware
    {
        /// <summary>
        /// Raised when a visual state transition of the view has completed.
        /// </summary>
        event EventHandler<StateChangedEventArgs> CurrentVisualStateChanged;

        /// <summary>
        /// How long the view is kept once it is no longer shown.
        /// </summary>
        ApplicationViewLifetime Lifetime { get; }

        /// <summary>
        /// How long the view waits before it is put on screen.
        /// </summary>
        TimeSpan DelayCreation { get; }

        /// <summary>
        /// Passes the navigation parameters to the view and its view model.
        /// </summary>
        void Load(object parameters);

        /// <summary>
        /// Shows the view.
        /// </summary>
        void Reveal();

        /// <summary>
        /// Hides the view.
        /// </summary>
        void Obscure();
    }
}
