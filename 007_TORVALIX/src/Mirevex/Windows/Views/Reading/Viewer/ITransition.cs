/*
 * Defines a page transition that draws pages for a page number and layout, and exposes its visual,
 * margin and animation duration. It also maps points between element and page coordinates,
 * reporting each mapping's outcome as a bool and passing the results out.
 */
using System.Windows;
using System.Windows.Media;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    public interface ITransition
    {
        Visual VisualChild { get; }
        Thickness Margin { get; }
        double AnimationDuration { get; }
        bool Render(DrawingContext drawingContext, double pageNumber, PageLayout pageLayout);
        bool ElementToPageCoordinates(Point elementPosition, 
            out TORVALIX.Data.Documents.Structure.PageReference pageReference, 
            out Point positionWithinPage);
        bool PageToElementCoordinates(TORVALIX.Data.Documents.Structure.PageReference pageReference,
            Point positionWithinPage, 
            out Point elementPosition);
    }
}
