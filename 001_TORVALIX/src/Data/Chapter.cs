/*
 * Holds one chapter entry of a book: its number, its title and its text position, stored as a
 * KTextPointer.
 */
using System;
using TORVALIX.Windows.Documents;

namespace TORVALIX.Data
{
    public class Chapter
    {
        #region Members
        public Int32 Number
        {
            get;
            set;
        }

        public String Title
        {
            get;
            set;
        }

        public KTextPointer Location
        {
            get;
            set;
        }
        #endregion
    }
}
