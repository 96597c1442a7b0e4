using System;
using System.Runtime.InteropServices;

namespace TORVALIX.Core.Accessibility
{
    /// <summary>
    /// Tells whether a screen reader is running, from the system's screen-reader flag.
    /// </summary>
    public class ScreenReaderDetector
    {
        private const uint SPI_GETSCREENREADER = 0x0046;
        private static readonly ScreenReaderDetector _instance = new ScreenReaderDetector();

        /// <summary>
        /// The shared detector.
        /// </summary>
        public static ScreenReaderDetector Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// True when Windows reports that a screen reader is running.
        /// </summary>
        public bool IsScreenReaderAvailable()
        {
            bool isRunning = false;
            return SystemParametersInfo(SPI_GETSCREENREADER, 0, ref isRunning, 0) && isRunning;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, [MarshalAs(UnmanagedType.Bool)] ref bool pvParam, uint fWinIni);
    }
}
