/*
 * Works out, once per process, the folder paths the application uses and keeps them in static
 * properties for other code to read. Init must run before those properties are read, since they
 * stay null until then. It normalizes the startup path and looks for a build-output folder in it,
 * to tell a development run from an installed one. The image, resource and documentation folders
 * are derived from that result. User folders come from OS special folders, and
 * SetPublicDocumentsFolder chooses the public one by OS version.
 */
namespace TORVALIX.Configuration
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using global::System.Linq;

    public class Directories
    {
        public static string KReaderPC { get; private set; }
        public static string Images { get; private set; }
        public static string Resources { get; private set; }
        public static string Startup { get; private set; }
        public static string MyDocuments { get; private set; }
        public static string ApplicationData { get; private set; }
        public static string Documentation { get; private set; }
        public static string PublicDocuments { get; private set; }

        /// <summary>
        /// Determine the root of the directory structure that contains
        /// related files.
        /// </summary>
        public static void Init()
        {
            // Startup is set first, so any later call returns at once and leaves the paths
            // unchanged.
            if (Directories.Startup != null)
                return;

            // Backslashes become forward slashes so the searches below, which use forward slashes,
            // match Windows paths.
            var path = Application.StartupPath.Replace(@"\", @"/");
            Directories.Startup = path;
            // The first pattern that matches wins, and index marks where the build folder starts.
            // For example, "C:/src/App/bin/Debug" gives 11, so Substring(0, index) is
            // "C:/src/App/".
            var index = path.IndexOf(@"bin/Debug");

            if (index == -1)
            {
                index = path.IndexOf(@"bin/x86/Debug");
            }

            if (index == -1)
            {
                index = path.IndexOf(@"bin/x86/Release");
            }

            if (index == -1)
            {
                index = path.IndexOf(@"bin/Release");
            }

            if (Utilities.IsMirevex)
            {
                Directories.MyDocuments = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Platform.Instance.CustomPathName);
                Directories.ApplicationData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    Platform.Instance.CustomPathName);
                SetPublicDocumentsFolder(path);
            }
        else
            {
                Directories.MyDocuments = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Platform.Instance.CustomPathName);
                Directories.ApplicationData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    Platform.Instance.CustomPathName);
                SetPublicDocumentsFolder(path);
            }

            // A match at position 0 is handled like no match, so the installed layout below is
            // used.
            if (index > 0)
            {
                if (Utilities.IsMirevex)
                {
                    Directories.KReaderPC = path.Substring(0, index) + @"../../../WPF/kReaderPC/";
                }
                else
                {
                    Directories.KReaderPC = path.Substring(0, index);
                }
                Directories.Images = Directories.KReaderPC + @"Images/";
                Directories.Resources = path.Substring(0, index) + @"../../Core/Core/Bridge/Resources/";
                Directories.Documentation = Directories.KReaderPC + @"../Docs/Sample Documents/";
            }
            else
            {
                // In the installed layout, every folder except Documentation is found relative to
                // the startup folder.
                Directories.KReaderPC = path + @"/";
                Directories.Images = Directories.KReaderPC + @"Images/";
                Directories.Resources = Directories.KReaderPC + @"DefaultSkin/Resources/";
                Directories.Documentation = Path.Combine(Directories.MyDocuments, @"Documentation");
            }

            // Only MyDocuments is created here; the other folders are not checked or created.
            if (!Directory.Exists(Directories.MyDocuments))
            {
                Directory.CreateDirectory(Directories.MyDocuments);
            }
        }

        public static void SetPublicDocumentsFolder(string startupPath)
        {
            // A major version of 6 or higher uses the folder named by the Public environment
            // variable. Lower versions use a folder under the startup path.
            var versionNumber = Environment.OSVersion.Version.Major;
            if (versionNumber >= 6)
            {
                Directories.PublicDocuments = Environment.GetEnvironmentVariable("Public") + @"\" + Platform.Instance.CustomPathName;
            }
            else
            {
                Directories.PublicDocuments = startupPath + @"/PublicDocuments/";
            }
        }
    }
}
