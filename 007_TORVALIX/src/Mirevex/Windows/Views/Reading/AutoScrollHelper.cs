/*
 * Declares two enums for reading views: how a page is sized to its space, and whether zoom is off,
 * on or guided.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    public enum SizeConstraint
    {
        FitWidth,
        FitHeight,
        FitWidthAndHeight,
        Fill,
    }

    public enum ZoomStates
    {
        NoZoom,
        Zoomed,
        Guided,
    }

}
