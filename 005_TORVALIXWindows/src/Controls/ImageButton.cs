using System.Windows.Controls;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// A button drawn as an image (the clear and cancel buttons); its look comes from the theme's
    /// style for this type.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
