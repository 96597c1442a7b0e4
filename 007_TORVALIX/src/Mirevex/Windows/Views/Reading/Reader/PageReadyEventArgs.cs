/*
 * Carries the number of a page, the brush to paint that page and a caller-supplied state object as
 * event data; all three are set once in the constructor and only read afterwards.
 */
using System;
using System.Windows.Media;
namespace TORVALIX.Mirevex.Windows.Views.Reading.Reader
{
    public class PageReadyEventArgs : EventArgs
    {
        public PageReadyEventArgs(int pageNumber, Brush pageBrush, object userState)
        {
            this.PageNumber = pageNumber;
            this.PageBrush = pageBrush;
            this.UserState = userState;
        }
        public int PageNumber { get; private set; }
        public Brush PageBrush { get; private set; }
        public object UserState { get; private set; }
    }
}
