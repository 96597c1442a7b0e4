namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// The button that closed a MessageDialog.
    /// </summary>
    public enum MessageDialogResult
    {
        Ok,
        Cancel,
        Yes,
        No
    }
}
