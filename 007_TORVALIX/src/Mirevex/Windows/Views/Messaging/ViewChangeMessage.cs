/*
 * Immutable description of a view change: the action, a point within the page and a page number.
 * The constructor fixes all three without range checks, so a negative page number passes through
 * unchanged.
 */
using System.Windows;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class ViewChangeMessage
    {
        public ViewChangeMessage(ViewChangeAction viewChangeAction, Point positionWithinPage, int pageNumber)
        {
            ViewChangeAction = viewChangeAction;
            PositionWithinPage = positionWithinPage;
            PageNumber = pageNumber;
        }

        public ViewChangeAction ViewChangeAction { get; private set; }

        public Point PositionWithinPage { get; private set; }

        public int PageNumber { get; private set; }
    }
}
