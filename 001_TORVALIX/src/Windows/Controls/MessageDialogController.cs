using System.ComponentModel.Composition;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// The exported IMessageDialog; shows the questions in a MessageDialog.
    /// </summary>
    [Export(typeof(IMessageDialog))]
    public class MessageDialogController : IMessageDialog
    {
        /// <summary>
        /// Shows a Yes/No MessageDialog with the title on the UI thread; true when Yes is chosen.
        /// </summary>
        public bool AlertYesNo(string title, string message)
        {
            return MessageDialog.AlertYesNo(title, message);
        }
    }
}
