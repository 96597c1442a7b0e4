namespace TORVALIX.Windows.Views.Reading
{
    /// <summary>
    /// Base of the reading screen view model; the reading view model of each skin derives from it.
    /// </summary>
    public class ReadingViewModel : ApplicationViewModel
    {
    }
}
