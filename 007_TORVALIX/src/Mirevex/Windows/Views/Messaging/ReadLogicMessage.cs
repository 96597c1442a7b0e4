/*
 * Holds one settable flag, HasPositionChanged, which defaults to false.
 */
namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class ReadLogicMessage
    {
        public bool HasPositionChanged { get; set; }
    }
}
