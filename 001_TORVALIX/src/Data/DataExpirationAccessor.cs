/*
 * Caches objects as XML files named after a key, with a lifetime set by subclasses. SaveData
 * serializes a value with XmlSerializer into one file per key. GetData returns that value only
 * while the file's last write time is within Expiration and deletes stale files as it finds them.
 * Both methods locate the file through GetFileInfo.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace TORVALIX.Data
{
    public abstract class DataExpirationAccessor
    {
        public TimeSpan Expiration { get; private set; }

        /// <summary>
        /// With this constructor Expiration stays TimeSpan.Zero, so GetData treats any file written
        /// before the current instant as expired.
        /// </summary>
        protected DataExpirationAccessor() { }

        protected DataExpirationAccessor(TimeSpan expiration)
        {
            Expiration = expiration;
        }

        /// <summary>
        /// Overwrites any earlier file for the same key; the key is used directly as the file name,
        /// so it must be valid in a path.
        /// </summary>
        public void SaveData<T>(string key, T data)
        {
            StringBuilder xmlDoc = new StringBuilder();
            XmlWriter xmlWriter = XmlWriter.Create(xmlDoc);
            XmlSerializer ser = new XmlSerializer(typeof(T));
            ser.Serialize(xmlWriter, data);

            File.WriteAllText(GetFileInfo(key).FullName, xmlDoc.ToString());
        }

        public T GetData<T>(string key)
        {
            FileInfo fileInfo = GetFileInfo(key);

            if (!fileInfo.Exists) return default(T);

            // With a one-day Expiration, for example, a file last written 25 hours ago is deleted
            // and default(T) is returned; a failed delete is ignored and still returns default.
            if (DateTime.Now.Subtract(fileInfo.LastWriteTime) > Expiration)
            {
                try
                {
                    fileInfo.Delete();
                }
                catch (Exception)
                { }

                return default(T);
            }

            T book = default(T);
            try
            {
                string data = File.ReadAllText(fileInfo.FullName);
                if (data != null) {
                    StringReader sreader = new StringReader(data);
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // DTD processing is prohibited and no resolver is set, so the cached XML
                    // cannot pull in external entities.
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    XmlReader xreader = XmlReader.Create(sreader, readerSettings);
                    XmlSerializer ser = new XmlSerializer(typeof(T));
                    book = (T)ser.Deserialize(xreader);
                }                
            }
            catch
            {
                // Any read or deserialization failure, such as a file that holds a different type,
                // yields default(T) instead of an exception.
                book = default(T);
            } 
            return book;
        }

        //--------------- Private Methods --------------------

        private FileInfo GetFileInfo(string key)
        {
            string directoryname;

            // First check initialization from App.xaml.cs initialization.
            if (LibraryHelper.LibraryDirectory != null)
            {
                directoryname = LibraryHelper.LibraryDirectory.FullName;
            }
            else
            {
                // Otherwise fall back to the temp directory.
                directoryname = Path.GetTempPath();
            }

            string accessorDir = Path.Combine(directoryname, "DataExpirationAccessor.store");

            if (!Directory.Exists(accessorDir))
            {
                // The store folder is created on demand, so the first SaveData or GetData call
                // works in a new location.
                Directory.CreateDirectory(accessorDir);
            }

            FileInfo fileInfo = new FileInfo(Path.Combine(accessorDir , key + ".xml"));

            return fileInfo;
        }

        private string GetDataFromFile(string key)
        {
            FileInfo fileInfo = GetFileInfo(key);
            
            if (!fileInfo.Exists)
                return null;

            return File.ReadAllText(fileInfo.FullName);
        }

        private void SaveDataToFile(string key, string content)
        {
            FileInfo fileInfo = GetFileInfo(key);

            File.WriteAllText(fileInfo.FullName, content);
            File.SetLastAccessTime(fileInfo.FullName, DateTime.Now);
        }
    }
}
