/*
 * Immutable carrier of a single Expanded flag, fixed when the message is built.
 */
namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class SideBarChangedMessage
    {
        public bool Expanded { get; private set; }

        public SideBarChangedMessage(bool expanded)
        {
            Expanded = expanded;
        }
    }
}
