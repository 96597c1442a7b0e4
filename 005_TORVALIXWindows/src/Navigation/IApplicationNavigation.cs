using System;

namespace TORVALIX.Navigation
{
    /// <summary>
    /// A navigation history: the current item, back and forward.
    /// </summary>
    public interface IApplicationNavigation
    {
        /// <summary>
        /// Gets the item shown now, or null before the first Navigate.
        /// </summary>
        INavigationItem CurrentItem { get; }

        /// <summary>
        /// Gets whether there is an item to go back to.
        /// </summary>
        bool CanNavigateBackward { get; }

        /// <summary>
        /// Gets whether there is an item to go forward to.
        /// </summary>
        bool CanNavigateForward { get; }

        /// <summary>
        /// Goes to <paramref name="item"/>, unless it is the current item.
        /// </summary>
        void Navigate(INavigationItem item);

        /// <summary>
        /// Goes back to the previous item, if any.
        /// </summary>
        void NavigateBack();

        /// <summary>
        /// Goes forward to the next item, if any.
        /// </summary>
        void NavigateForward();

        /// <summary>
        /// Raised with the item to show, after each move in the history.
        /// </summary>
        event EventHandler<NavigationEventArgs> Navigating;
    }
}
