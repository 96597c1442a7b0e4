/*
 * Carries an Idle or Busy value of its nested enum, fixed by the constructor in the status
 * property.
 */
namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class PartCacheLoadingStatus
    {
        public enum PartCacheActions
        {
            Idle,
            Busy
        }

        public PartCacheLoadingStatus(PartCacheActions statusArg)
        {
            status = statusArg;
        }

        public PartCacheActions status { get; private set; }
    }
}
