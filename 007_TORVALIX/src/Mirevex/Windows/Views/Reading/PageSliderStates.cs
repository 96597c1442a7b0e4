/*
 * Names the two page slider states, shown and hidden.
 */
namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    public enum PageSliderStates
    {
        ShowSlider,

        HideSlider
    } ;
}
