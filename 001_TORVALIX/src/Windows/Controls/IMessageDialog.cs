namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// Asks the user questions; imported through MEF so callers don't call MessageDialog directly.
    /// </summary>
    public interface IMessageDialog
    {
        /// <summary>
        /// Asks a yes/no question; true when the user answers Yes.
        /// </summary>
        bool AlertYesNo(string title, string message);
    }
}
