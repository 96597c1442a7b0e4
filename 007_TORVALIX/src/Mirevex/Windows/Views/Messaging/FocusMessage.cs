/*
 * Names a target element by string; ElementName stays freely settable after creation.
 */
namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class FocusMessage
    {
        public string ElementName { get; set; }
    }
}
