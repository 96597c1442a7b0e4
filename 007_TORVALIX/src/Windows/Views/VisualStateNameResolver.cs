namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// Maps a view model's logical state names to the view's visual state names and back. The
    /// default keeps the names as they are.
    /// </summary>
    public class VisualStateNameResolver
    {
        private static readonly VisualStateNameResolver _default = new VisualStateNameResolver();

        /// <summary>
        /// The resolver that keeps names unchanged.
        /// </summary>
        public static VisualStateNameResolver Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Gives the visual state name for a logical state name.
        /// </summary>
        public virtual string Resolve(string stateName)
        {
            return stateName;
        }

        /// <summary>
        /// Gives the logical state name for a visual state name.
        /// </summary>
        public virtual string ResolveBack(string stateName)
        {
            return stateName;
        }
    }
}
