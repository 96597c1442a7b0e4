/*
 * Holds a single process-wide current state name. Only this assembly can set it. A set is made
 * under a lock, and the static CurrentStateChanged event is raised only when the new value
 * differs, so repeating the same state raises nothing.
 */
namespace TORVALIX.Windows.Views
{
    public class ApplicationViewModelStateSync
    {
        private static object lockObject = new object();
        private static string _currentState = null;

        private ApplicationViewModelStateSync()
        {
        }

        public static string CurrentState
        {
            get
            {
                return _currentState;
            }
            internal set
            {
                lock (lockObject)
                {
                    if (_currentState != value)
                    {
                        _currentState = value;
                        // Handlers run inside the lock, so a concurrent set waits until they
                        // return.
                        CurrentStateChanged(null, new StateChangedEventArgs(_currentState, true));
                    }
                }
            }
        }

        public static event LogicalStateChangedEventHandler CurrentStateChanged = delegate { };
    }
}
