namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// Implemented by view models that the view initializes when it is loaded.
    /// </summary>
    public interface IInitializeAware
    {
        /// <summary>
        /// Called once the view that owns the object has loaded.
        /// </summary>
        void Initialize();
    }
}
