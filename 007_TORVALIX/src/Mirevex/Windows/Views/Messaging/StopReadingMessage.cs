/*
 * Data-less marker class; only its type carries meaning to receivers.
 */
namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class StopReadingMessage
    {
        public StopReadingMessage()
        {
        }
    }
}
