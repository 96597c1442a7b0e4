/*
 * Immutable carrier of a text string, set once in the constructor; null is accepted.
 */
namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class SelectionChangedMessage
    {
        public string Text { get; private set; }

        public SelectionChangedMessage(string text)
        {
            Text = text;
        }
    }
}
