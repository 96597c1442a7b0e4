using System.ComponentModel;
using System.Windows.Threading;

namespace TORVALIX.Web.Services
{
    /// <summary>
    /// A BackgroundWorker that carries the timer its owner uses to give up on a slow search.
    /// </summary>
    public class TimedBackgroundWorker : BackgroundWorker
    {
        /// <summary>Gets or sets the search's timeout timer.</summary>
        public DispatcherTimer SearchTimer { get; set; }
    }
}
