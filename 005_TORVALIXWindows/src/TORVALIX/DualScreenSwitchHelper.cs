/*
 * Sizes and places the application's main window for three layouts: landscape on one screen,
 * portrait on one screen, and portrait spanning two screens side by side. On dual-screen platforms
 * SetInitialScreenLayout must run first: it picks an orientation from the primary working area and
 * computes all three target sizes from Screen.AllScreens, which otherwise stay 0×0. After that,
 * UpdateScreenLayout flips the stored orientation on each call and applies the matching layout,
 * and AdjustScreenSizeFromViewType switches between single and dual portrait. Rotation and the
 * on-screen keyboard are driven by starting external executables under Program Files when they
 * exist.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Drawing;
using TORVALIX.Windows.Controls;

namespace TORVALIX
{
    public class DualScreenSwitchHelper
    {
        /// <summary>
        /// Set true for the duration of UpdateScreenLayout and cleared on both normal exit and
        /// exception, so other code can see that a layout change is under way.
        /// </summary>
        public static bool isUpdatingLayout = false;
        /// <summary>
        /// While true, UpdateScreenLayout returns without flipping orientation. On platforms
        /// without dual-screen support SetInitialScreenLayout sets it and never clears it.
        /// </summary>
        private static bool isInitializing = false;

        /// <summary>
        /// Starts Horizontal, is set from the working area at initialisation, and afterwards
        /// changes only by toggling.
        /// </summary>
        private static Orientation WindowOrientation = Orientation.Horizontal;

        public static bool IsVerticalOrientation
        {
            get {
                return (WindowOrientation == Orientation.Vertical);
            }
        }

        public static bool IsDualScreenVertical
        {
            get
            {
                return (WindowOrientation == Orientation.Vertical && TORVALIX.Configuration.Platform.Instance.SupportsDualScreen);
            }
        }

        
        static private void CalculateInitialScreenOrientation()
        {
            // Calculate the initial orientation based on screen size
            Rectangle rect = Screen.PrimaryScreen.WorkingArea;
            // The working area excludes the taskbar. Example: 1024×600 gives Horizontal, 600×1024
            // gives Vertical, and a square area gives Horizontal.
            WindowOrientation = (rect.Height > rect.Width ? Orientation.Vertical : Orientation.Horizontal);
        }
        
        public static System.Drawing.Size LandscapeSingleScreenSize = new System.Drawing.Size();
        
        /// <summary>
        /// Uses the first screen's full bounds; in vertical orientation width and height are
        /// swapped, so 600×1024 becomes 1024×600.
        /// </summary>
        static private void ComputeLandscapeSingleScreenSize()
        {
            Screen[] screens = Screen.AllScreens;
            try
            {
                if (!IsVerticalOrientation)
                {
                    // the first monitor's orientation is already landscape 
                    LandscapeSingleScreenSize = screens[0].Bounds.Size;
                }
                else
                {
                    // the first monitor's orientation is portrait but we need landscape
                    // so just use it inverted
                    LandscapeSingleScreenSize.Width = screens[0].Bounds.Size.Height;
                    LandscapeSingleScreenSize.Height = screens[0].Bounds.Size.Width;
                }
            }
            catch (Exception)
            {
                LandscapeSingleScreenSize = screens[0].Bounds.Size;
            }
        }

        public static System.Drawing.Size PortraitSingleScreenSize = new System.Drawing.Size();
        
        /// <summary>
        /// When vertical, the second screen's bounds are used as they are; when horizontal, the
        /// first screen's bounds are swapped, so 1024×600 becomes 600×1024. With a single screen in
        /// vertical orientation, screens[1] throws and the catch takes the first screen unswapped.
        /// </summary>
        static private void ComputePortraitSingleScreenSize()
        {
            Screen[] screens = Screen.AllScreens;
            try
            {
                if (IsVerticalOrientation)
                {
                    // the second monitor's orientation is already portrait 
                    PortraitSingleScreenSize = screens[1].Bounds.Size;
                }
                else
                {
                    // the first monitor's orientation is landscape but we need portrait
                    // so just use it inverted
                    PortraitSingleScreenSize.Width = screens[0].Bounds.Size.Height;
                    PortraitSingleScreenSize.Height = screens[0].Bounds.Size.Width;
                }
            }
            catch (Exception)
            {
                PortraitSingleScreenSize.Width = screens[0].Bounds.Size.Width;
                PortraitSingleScreenSize.Height = screens[0].Bounds.Size.Height;
            }
        }

        public static System.Drawing.Size PortraitDualScreenSize = new System.Drawing.Size();
        
        /// <summary>
        /// Width is doubled for two portrait screens side by side: a 600×1024 second screen gives
        /// 1200×1024, and a horizontal 1024×600 first screen gives the same after swapping. If
        /// screens[1] is missing, the fallback is the first screen's size, not doubled.
        /// </summary>
        static private void ComputePortraitDualScreenSize()
        {
            Screen[] screens = Screen.AllScreens;
            try
            {
                if (IsVerticalOrientation)
                {
                    // the second monitor's orientation is portrait so
                    // just double it horizontally
                    PortraitDualScreenSize.Width = screens[1].Bounds.Size.Width * 2;
                    PortraitDualScreenSize.Height = screens[1].Bounds.Size.Height;
                }
                else
                {
                    // the first monitor's orientation is landscape but we need portrait
                    // so just use it inverted and double it
                    PortraitDualScreenSize.Width = screens[0].Bounds.Size.Height * 2;
                    PortraitDualScreenSize.Height = screens[0].Bounds.Size.Width;
                }
            }
            catch (Exception)
            {
                PortraitDualScreenSize = screens[0].Bounds.Size;
            }
        }

        /// <summary>
        /// Returns the working-area height (Bottom minus Top) of the second screen when vertical,
        /// otherwise of the first, falling back to the first if indexing fails; a working area from
        /// 0 to 560 gives 560.
        /// </summary>
        public static int ComputeTaskbarHeight()
        {
            Screen[] screens = Screen.AllScreens;
            int taskbarHeight;

            try
            {
                if (IsVerticalOrientation)
                {
                    // the second monitor's orientation is already portrait 
                    taskbarHeight = Math.Abs(screens[1].WorkingArea.Bottom - screens[1].WorkingArea.Top);
                }
                else
                {
                    // use the first monitor in landscape orientation
                    taskbarHeight = Math.Abs(screens[0].WorkingArea.Bottom - screens[0].WorkingArea.Top);
                }
            }
            catch {
                taskbarHeight = Math.Abs(screens[0].WorkingArea.Bottom - screens[0].WorkingArea.Top);
            }

            return taskbarHeight;
        }

        public static Window MainWindow
        {
            get
            {
                // Read from the running WPF application on each access, so it follows any later
                // change of Application.MainWindow.
                return System.Windows.Application.Current.MainWindow;
            }
        }
        
        /// <summary>
        /// The manual startup location lets Left and Top take effect, so every switch first moves
        /// the window to the origin.
        /// </summary>
        static private void PrepareScreenSwitch()
        {
            MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            MainWindow.Left = 0;
            MainWindow.Top = 0;
        }
        
        static private void SwitchToLandscapeSingleScreen()
        {
            // landscape
            PrepareScreenSwitch();

            // first set nomral state and proper resolution
            MainWindow.WindowState = WindowState.Normal;
            // The size is set while the window is Normal and the window is then maximized, so this
            // size becomes the restore size behind the maximized window. The main window must
            // implement IMirevexMainWindow, or the as-cast below gives null and the call throws.
            MainWindow.Width = LandscapeSingleScreenSize.Width;
            MainWindow.Height = LandscapeSingleScreenSize.Height;

            // finally set maximized
            MainWindow.WindowState = WindowState.Maximized;

            (System.Windows.Application.Current.MainWindow as IMirevexMainWindow).RestoreWindowSize(false);
        }

        static private void SwitchToPortraitSingleScreen()
        {
            // portrait on monitor 0
            PrepareScreenSwitch();

            // first set nomral state and proper resolution
            MainWindow.WindowState = WindowState.Normal;
            // Unlike the landscape switch, the window stays Normal at the portrait size, and
            // RestoreWindowSize receives false.
            MainWindow.Width = PortraitSingleScreenSize.Width;
            MainWindow.Height = PortraitSingleScreenSize.Height;

            (System.Windows.Application.Current.MainWindow as IMirevexMainWindow).RestoreWindowSize(false);
        }
        
        static private void SwitchToPortraitDualScreen()
        {
            // change back to normal size on this monitor and use the span across both monitor

            PrepareScreenSwitch();

            // first set nomral state and proper resolution
            MainWindow.WindowState = WindowState.Normal;
            // Same steps as the single-portrait switch, but with the doubled width and
            // RestoreWindowSize receiving true.
            MainWindow.Height = PortraitDualScreenSize.Height;
            MainWindow.Width = PortraitDualScreenSize.Width;
            
            (System.Windows.Application.Current.MainWindow as IMirevexMainWindow).RestoreWindowSize(true);
        }
        
        static public void SetInitialScreenLayout()
        {
            // Set first so that any layout update arriving during initialisation is ignored.
            isInitializing = true;

            // calculate orientation
            CalculateInitialScreenOrientation();

            // Without dual-screen support only the orientation is computed, so the sizes stay 0×0
            // and the window is not touched.
            if (TORVALIX.Configuration.Platform.Instance.SupportsDualScreen)
            {
                // make sure the main window uses the tool window style
                MainWindow.WindowStyle = WindowStyle.ToolWindow;

                // compute single screen landscape mode size
                ComputeLandscapeSingleScreenSize();

                // compute single screen portrait mode size
                ComputePortraitSingleScreenSize();

                // compute dual screen portrait mode size
                ComputePortraitDualScreenSize();

                if (IsVerticalOrientation)
                {
                    // The sizes were computed while vertical, so the portrait size comes from the
                    // second screen, or from the first as a fallback.
                    SwitchToPortraitSingleScreen();
                    isInitializing = false;
                }
                else
                {
                    // Horizontal start: the external tool is asked to rotate to portrait ("/P"),
                    // and the new screen geometry is not read afterwards.
                    RotateScreen(false);

                    // DispatcherTimer ticks on the UI thread, so the handler can change the
                    // window. The portrait size it applies was computed before rotation by
                    // swapping the first screen's landscape bounds.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 5); // after 5 seconds
                    timer.Tick += (sender, e) =>
                    {
                        // Stopped first so the handler runs only once.
                        timer.Stop();

                        // Flipped here because isInitializing kept UpdateScreenLayout from
                        // flipping it during the wait; afterwards the orientation is Vertical.
                        WindowOrientation = (WindowOrientation == Orientation.Horizontal
                            ? Orientation.Vertical : Orientation.Horizontal);

                        SwitchToPortraitSingleScreen();

                        isInitializing = false;
                    };
                    timer.Start();
                }
            }
        }
        
        static public void AdjustScreenSizeFromViewType(bool expand)
        {
            // Does nothing unless the platform supports dual screen and the tracked orientation is
            // vertical, so the landscape layout is never changed here.
            if (TORVALIX.Configuration.Platform.Instance.SupportsDualScreen && IsVerticalOrientation)
            {
                if (expand) {
                    SwitchToPortraitDualScreen();
                }
                else
                {
                    SwitchToPortraitSingleScreen();
                }
            }
        }
        
        static public void UpdateScreenLayout()
        {
            try
            {
                // Returns before the flag is set, so isUpdatingLayout stays false throughout
                // initialisation.
                if (isInitializing)
                    return;

                isUpdatingLayout = true;

                // Toggled rather than measured, so each call counts as one rotation and two calls
                // return to the starting value. On platforms without dual-screen support this
                // toggle is the only effect.
                WindowOrientation = (WindowOrientation == Orientation.Horizontal
                    ? Orientation.Vertical : Orientation.Horizontal);

                if (TORVALIX.Configuration.Platform.Instance.SupportsDualScreen)
                {

                    // make sure the main window uses the tool window style
                    MainWindow.WindowStyle = WindowStyle.ToolWindow;
                    if (IsVerticalOrientation)
                    {
                        // In portrait, the main window's IsUsingSingleScreen decides between one
                        // screen and the doubled span.
                        if ((System.Windows.Application.Current.MainWindow as IMirevexMainWindow).IsUsingSingleScreen())
                            SwitchToPortraitSingleScreen();
                        else
                            SwitchToPortraitDualScreen();
                    }
                    else
                    {
                        SwitchToLandscapeSingleScreen();
                    }

                }

                isUpdatingLayout = false;
            }
            catch (Exception)
            {
                // Exceptions are swallowed; the orientation may already be toggled when one
                // occurs, and the flag is cleared anyway.
                isUpdatingLayout = false;
            }
        }
        
        static public void SetFullScreen()
        {
        }

        /// <summary>
        /// Starts an external keyboard executable with /open or /close, only on dual-screen
        /// platforms and only if the file exists; otherwise it does nothing. A 32-bit process on
        /// 64-bit Windows resolves ProgramFiles to the x86 folder.
        /// </summary>
        static public void ShowHideSpecialKeyboard(bool show)
        {
            if (TORVALIX.Configuration.Platform.Instance.SupportsDualScreen
                && System.IO.File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)
                + "\\TOSHIBA\\Libretto\\TOSSWKBA.EXE"))
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)
                    + "\\TOSHIBA\\Libretto\\TOSSWKBA.EXE") { Arguments = (show == true ? "/open" : "/close") });
        }

        /// <summary>
        /// Starts an external window-control executable with /L for landscape or /P for portrait,
        /// under the same conditions; Process.Start returns without waiting for the rotation to
        /// finish.
        /// </summary>
        static public void RotateScreen(bool landscape)
        {
            if (TORVALIX.Configuration.Platform.Instance.SupportsDualScreen
                && System.IO.File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\TOSHIBA\\Libretto\\toswndctlcmd.EXE"))
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)
                    + "\\TOSHIBA\\Libretto\\toswndctlcmd.exe") { Arguments = (landscape == true ? "/L" : "/P") });
        }

        static bool measureDebug = true;
    }
}
