namespace TORVALIX.Windows.Views.Reading
{
    /// <summary>
    /// Base of the reading screen view; the reading view of each skin derives from it.
    /// </summary>
    public class ReadingView : ApplicationView
    {
    }
}
