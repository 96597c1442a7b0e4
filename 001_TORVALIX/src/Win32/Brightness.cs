using System;
using System.Runtime.InteropServices;

namespace TORVALIX.Win32
{
    /// <summary>
    /// Sets the brightness of the primary screen through its gamma ramp (gdi32). 128 leaves the
    /// ramp linear; lower values darken the screen and higher ones brighten it.
    /// </summary>
    public static class Brightness
    {
        /// <summary>
        /// Builds a ramp in which each of the 256 input levels maps to level * (brightness + 128),
        /// capped at the highest output value, and hands it to the screen.
        /// </summary>
        public static bool SetBrightness(short brightness)
        {
            var ramp = new ushort[3 * 256];
            for (int level = 0; level < 256; level++)
            {
                int value = level * (brightness + 128);
                ramp[level] = ramp[level + 256] = ramp[level + 512] = (ushort)Math.Min(value, ushort.MaxValue);
            }

            IntPtr screen = GetDC(IntPtr.Zero);
            try
            {
                return SetDeviceGammaRamp(screen, ramp);
            }
            finally
            {
                ReleaseDC(IntPtr.Zero, screen);
            }
        }

        [DllImport("gdi32.dll")]
        private static extern bool SetDeviceGammaRamp(IntPtr hdc, ushort[] ramp);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
    }
}
