using System.Windows;

namespace TORVALIX
{
    /// <summary>
    /// Walks up the element tree.
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// Returns the nearest ancestor of type T (the logical parent first, then the visual one),
        /// or null when there is none.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            return child.TryFindParent<T>();
        }
    }
}
