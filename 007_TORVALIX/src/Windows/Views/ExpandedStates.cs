namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// Whether a panel that folds away is open.
    /// </summary>
    public enum ExpandedStates
    {
        Collapsed,
        Expanded
    }
}
