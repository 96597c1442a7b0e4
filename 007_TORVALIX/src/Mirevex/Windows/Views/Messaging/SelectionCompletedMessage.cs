/*
 * Immutable bundle of a text range, its text and a point, all set once in the constructor. The
 * constructor takes them in the order range, text, point, which differs from the property order.
 */
using System.Windows;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class SelectionCompletedMessage
    {
        public Point SelectionPoint { get; private set; }
        public TextRange TextRange { get; private set; }
        public string Text { get; private set; }

        public SelectionCompletedMessage(TextRange textRange, string text, Point selectionPoint)
        {
            SelectionPoint = selectionPoint;
            TextRange = textRange;
            Text = text;
        }
    }
}
