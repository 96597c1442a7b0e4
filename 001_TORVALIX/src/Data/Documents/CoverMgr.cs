/*
 * Opens a book through a document access object, takes its cover bitmap and writes it to disk as a
 * single-frame JPEG, reporting success as a bool.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using TORVALIX.Data.Documents.Access;


namespace TORVALIX.Data.Documents
{
    public static class CoverMgr
    {
        /// <summary>
        /// Saves the cover of the given book as a JPEG file.
        /// </summary>
        /// <param name="bookFilename"></param>
        /// <param name="outputFilename"></param>
        public static bool CreateCover(string bookFilename, string isbn, string outputFilename)
        {
            // Every failure, from opening the book to encoding or writing the file, is caught here
            // and turned into a false result, so callers never see an exception.
            try
            {
                using (var access = DocumentAccessFactory.CreateDocumentAccess(bookFilename, isbn, null))
                {
                    //
                    // get Cover TITLE JPEG
                    //                    
                    BitmapSource cover = access.GetCover();
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(cover));
                    // FileMode.Create replaces any existing file at outputFilename.
                    using (FileStream stream = File.Open(outputFilename, FileMode.Create))
                    {
                        encoder.Save(stream);
                        stream.Close();
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
