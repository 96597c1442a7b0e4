/*
 * Writes registry entries under HKEY_CLASSES_ROOT so that a file extension opens with the running
 * executable, and builds frozen WPF bitmaps from files or streams. RegisterMirevex can ask the
 * user first, and it logs any failure instead of throwing. All CreateBitmapImage overloads end in
 * the three-argument form, which decodes the stream fully and then closes it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using TORVALIX.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TORVALIX.Data.Documents.Resources
{
    public class ResourceMgr
    {
        /// <summary>
        /// For extension xps this maps .xps to the ProgID xpsfile, points
        /// xpsfile\shell\open\command at the quoted entry-assembly path followed by "%1", and
        /// records .xps under the application/Midezo MIME type. With bAsk set, the user is prompted
        /// only when the existing command is missing or differs. Any answer but Yes returns before
        /// the extension mapping is written, although the command key chain has already been
        /// created by then. Any exception, such as lacking rights to HKEY_CLASSES_ROOT, is logged
        /// and swallowed.
        /// </summary>
        public static void RegisterMirevex(string extension, bool bAsk)
        {
            string ext = "." + extension;
            string file = extension + "file";
            try
            {
                RegistryKey key = null;
                if (bAsk)
                {
                    key = Registry.ClassesRoot.OpenSubKey(ext);

                    key = Registry.ClassesRoot.CreateSubKey(file);
                    key = key.CreateSubKey("shell");
                    key = key.CreateSubKey("open");
                    key = key.CreateSubKey("command");

                    if (key.GetValue("") == null || key.GetValue("").ToString() != String.Format("\"{0}\" \"%1\"", Assembly.GetEntryAssembly().Location))
                    {
                        if (MessageBox.Show(LocalStringExtension.Lookup("mirevex_default_xps_reader"), "XPS file handler found", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                        {
                            return;
                        }
                    }

                }
                key = Registry.ClassesRoot.CreateSubKey(ext);
                key.SetValue("", file);
                key = Registry.ClassesRoot.CreateSubKey(file);
                key = key.CreateSubKey("shell");
                key = key.CreateSubKey("open");
                key = key.CreateSubKey("command");
                key.SetValue("", String.Format("\"{0}\" \"%1\"", Assembly.GetEntryAssembly().Location));

                key = Registry.ClassesRoot.CreateSubKey(@"MIME\Database\Content Type");
                var newKey = key.CreateSubKey(@"application/Midezo");
                newKey.SetValue("Extension", ext);
            }
            catch (Exception ex)
            {
                LogHelper.WriteToLog(ex);
            }
        }

        public static BitmapImage CreateBitmapImage(string filePath)
        {
            return CreateBitmapImage(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        public static BitmapImage CreateBitmapImage(Stream stream)
        {
            return CreateBitmapImage(stream, null, null);
        }

        /// <summary>
        /// The stream must be seekable because it is rewound first. BitmapCacheOption.OnLoad makes
        /// EndInit read all pixels, so the stream can be closed afterwards, and Freeze lets other
        /// threads use the image. If only one decode dimension is set, WPF keeps the aspect ratio.
        /// </summary>
        public static BitmapImage CreateBitmapImage(Stream stream, int? decodeWidth, int? decodeHeight)
        {
            stream.Position = 0;
            var image = new BitmapImage();

            image.BeginInit();
            if (decodeWidth.HasValue)
                image.DecodePixelWidth = decodeWidth.Value;
            if (decodeHeight.HasValue)
                image.DecodePixelHeight = decodeHeight.Value;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            image.StreamSource = stream;
            image.EndInit();
            image.Freeze();

            stream.Close();
            return image;
        }

    }
}
