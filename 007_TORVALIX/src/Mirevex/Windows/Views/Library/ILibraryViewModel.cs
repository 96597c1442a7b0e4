/*
 * Declares the three library filter values and a yes/no dialog contract whose ShowDialog takes a
 * message and returns a bool.
 */
using TORVALIX.Data;

namespace TORVALIX.Mirevex.Windows.Views.Library
{
    public enum LibraryFilter
    {
        All,
        Local,
        Archived
    }

    public interface IShowYesNoDialog
    {
        bool ShowDialog(string displayMessage);
    }
}
