namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// Implemented by view models whose logical state the view maps to visual states.
    /// </summary>
    public interface INotifyLogicalStateChanged
    {
        /// <summary>
        /// Raised when the logical state changes.
        /// </summary>
        event LogicalStateChangedEventHandler CurrentStateChanged;
    }
}
