using System;
using System.Runtime.InteropServices;

namespace TORVALIX.Windows
{
    /// <summary>
    /// Windows screen calls: the taskbar and desktop composition.
    /// </summary>
    public static class WinScreenApi
    {
        private const int SW_SHOW = 5;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int command);

        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
        private static extern bool NativeDwmIsCompositionEnabled();

        /// <summary>
        /// Shows the Windows taskbar again.
        /// </summary>
        public static void ShowTaskbar()
        {
            IntPtr taskbar = FindWindow("Shell_TrayWnd", null);
            if (taskbar != IntPtr.Zero)
            {
                ShowWindow(taskbar, SW_SHOW);
            }
        }

        /// <summary>
        /// True when desktop composition (Aero glass) is on; false where dwmapi is missing (before
        /// Vista).
        /// </summary>
        public static bool DwmIsCompositionEnabled()
        {
            try
            {
                return NativeDwmIsCompositionEnabled();
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }
    }
}
