using System;

namespace TORVALIX.Navigation
{
    /// <summary>
    /// A page to navigate to: the view type to show and what its Load receives.
    /// </summary>
    public interface INavigationItem
    {
        /// <summary>
        /// Gets the type of the view to show.
        /// </summary>
        Type Type { get; }

        /// <summary>
        /// Gets or sets the value handed to the view's Load.
        /// </summary>
        object Parameters { get; set; }

        /// <summary>
        /// Gets the title shown for the page (tab headers).
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the id that tells two items for the same view type apart.
        /// </summary>
        string ResourceId { get; }

        /// <summary>
        /// Gets or sets the animation the view is shown with.
        /// </summary>
        NavigationTransition Transition { get; set; }
    }
}
