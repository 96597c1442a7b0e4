/*
 * Keeps process-wide library folder settings that other code assigns, derives a Downloads folder
 * under the library folder and builds file names for books. It also finds or removes .xps files in
 * the public library that were created before a fixed cutoff date.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using TORVALIX.Configuration;

namespace TORVALIX.Data
{
    public static class LibraryHelper
    {
        private static DirectoryInfo _libraryDirectory;
        private static DirectoryInfo _publicLibraryDirectory;

        public static DirectoryInfo LibraryDirectory
        {
            get { return _libraryDirectory; }
            set { _libraryDirectory = value; }
        }

        public static DirectoryInfo PublicLibraryDirectory
        {
            get { return _publicLibraryDirectory; }
            set { _publicLibraryDirectory = value; }
        }

        /// <summary>
        /// Rebuilt on each read and created if missing; reading it while LibraryDirectory is null
        /// throws NullReferenceException.
        /// </summary>
        public static DirectoryInfo DownloadDirectory
        {
            get
            {
                string downloadDir = Path.Combine(LibraryDirectory.ToString(), "Downloads");

                if (!Directory.Exists(downloadDir))
                {
                    Directory.CreateDirectory(downloadDir);
                }
                return new DirectoryInfo(downloadDir);
            }
            set
            {
                // This does nothing!
            }
        }

        /// <summary>
        /// Joins author and title with " - " only when both are present, then keeps letters,
        /// digits, spaces, hyphens and commas. For example, author "A.B." and title "Q&amp;A: Part
        /// 1" give "A.B. - Q&amp;A: Part 1", which becomes "AB - QA Part 1". If both are empty, the
        /// result is an empty string.
        /// </summary>
        public static string CreateFileName(Book book)
        {
            string name = book.Author;

            bool hasAuthor = !String.IsNullOrEmpty(book.Author);
            bool hasTitle = !String.IsNullOrEmpty(book.Title);

      
            name = book.Author + (hasAuthor && hasTitle ? " - " : "") + book.Title;
           

            //remove illegal file name characterrs
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; ++i)
            {
                char c = name[i];
                if (Char.IsLetterOrDigit(c) || c==' ' || c=='-' || c==',')
                {
                    sb.Append(c); 
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Deletes .xps files in the public library created before the fixed cutoff, skipping any
        /// file that cannot be read or deleted. PublicLibraryDirectory must be set first.
        /// </summary>
        public static void DeleteOldPublicBooks()
        {
            if (PublicLibraryDirectory.Exists)
            {               
                string[] files = System.IO.Directory.GetFiles(PublicLibraryDirectory.FullName,"*.xps");
                foreach (string fileName in files)
                {

                    try {
                        DateTime oldDate = new DateTime(2010,7,15);
                        System.IO.FileInfo fi = new FileInfo(fileName);
                        if (fi.CreationTime < oldDate)
                        {
                            fi.Delete();
                        }
                    }
                    catch {}
                }
            }

        }


        /// <summary>
        /// Uses the same cutoff and file pattern as DeleteOldPublicBooks. It returns true at the
        /// first match, and false when the folder is missing or no file qualifies.
        /// </summary>
        public static bool OldBooksPresent()
        {
           
            if (PublicLibraryDirectory.Exists)
            {
                string[] files = System.IO.Directory.GetFiles(PublicLibraryDirectory.FullName,"*.xps");
                foreach (string fileName in files)
                {

                    try
                    {
                        DateTime oldDate = new DateTime(2010, 7, 15);
                        System.IO.FileInfo fi = new FileInfo(fileName);
                        if (fi.CreationTime < oldDate)
                        {
                            return true;
                        }
                    }
                    catch { }
                }
            }
            return false;

        }

    }
}
