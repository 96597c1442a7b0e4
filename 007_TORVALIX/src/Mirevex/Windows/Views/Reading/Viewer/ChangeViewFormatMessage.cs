using TORVALIX.Mirevex;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using System.Windows;
using System.ComponentModel.Composition;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// Request that the D2 change its view format.
    /// </summary>
    public class ChangeViewFormatMessage
    {
        /// <summary>
        /// The target view type is set only here; the private setter keeps it fixed afterwards.
        /// </summary>
        public ChangeViewFormatMessage(PageViewType toViewType)
        {
            ToViewType = toViewType;
        }

        public PageViewType ToViewType { get; private set; }
    }
}
