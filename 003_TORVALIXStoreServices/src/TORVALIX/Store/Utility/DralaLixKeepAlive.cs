/*
 * Holds the main window handed to its constructor; no other behavior is defined here.
 */
using TORVALIX.Windows.Controls;
using System.Windows;
using System.Timers;

namespace TORVALIX.Store.Utility
{
    public class DralaLixKeepAlive
    {
        IMirevexMainWindow _MainWindow;
        public DralaLixKeepAlive(IMirevexMainWindow mw)
        {
            _MainWindow = mw;
        }

    }
}
