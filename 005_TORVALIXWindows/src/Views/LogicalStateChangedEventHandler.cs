namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// Handles a change of a view model's logical state.
    /// </summary>
    public delegate void LogicalStateChangedEventHandler(object sender, StateChangedEventArgs e);
}
