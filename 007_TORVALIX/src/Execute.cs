using System;
using System.Windows;
using System.Windows.Threading;

namespace TORVALIX
{
    /// <summary>
    /// Runs actions on the application's UI thread.
    /// </summary>
    public static class Execute
    {
        /// <summary>
        /// Runs the action on the UI thread and waits for it; on the UI thread itself, or when
        /// there is no application, it runs at once.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            Dispatcher dispatcher = UIDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Queues the action on the UI thread to run once the work already queued, input and
        /// rendering included, is done. It returns without waiting.
        /// </summary>
        public static void EndOfMessageLoop(Action action)
        {
            Dispatcher dispatcher = UIDispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(action, DispatcherPriority.ContextIdle);
        }

        private static Dispatcher UIDispatcher
        {
            get
            {
                Application application = Application.Current;
                return application != null ? application.Dispatcher : null;
            }
        }
    }
}
