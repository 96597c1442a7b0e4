/*
 * Names three bookmark states: visible, out and in.
 */
namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    public enum BookmarkStates
    {
        BookmarkVisible,
        BookmarkOut,
        BookmarkIn
    }
}
