using System;
using TORVALIX.Windows;

namespace TORVALIX
{
    /// <summary>
    /// The program's entry.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the application, or hands the command line to the instance already running and
        /// ends. The environment is the one the application settings name.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string[] commandLine = Environment.GetCommandLineArgs();
            if (!SingleInstance.Start("Midezo", commandLine))
            {
                return;
            }

            App app = new App(App.EnvironmentOverride.Normal);
            app.InitializeComponent();
            app.Setup();
            app.Run();
        }
    }
}
