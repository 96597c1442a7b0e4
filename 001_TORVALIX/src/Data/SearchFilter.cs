/*
 * Holds a search text and a book type code, and decides whether a book matches them by a
 * case-insensitive substring search of its title, then its author; Compare reports whether two
 * filters are equivalent.
 */
using System;
using System.Linq;

namespace TORVALIX.Data
{
    public class SearchFilter
    {
        public string Text { get; set; }
        public BookDataTypeCode Type { get; set; }

        public static bool IsMatch(SearchFilter filter, Book book)
        {
            if (filter != null)
            {
                string searchText = filter.Text;
                // Null text becomes empty, and every string contains the empty string, so a filter
                // with no text matches any book of its type that has a non-null title or author.
                if (searchText == null)
                {
                    searchText = string.Empty;
                }
                searchText = searchText.ToLower();

                if (book.BookDataTypeCode == filter.Type)
                {
                    // Title
                    if (book.Title != null
                    && book.Title.ToLower().Contains(searchText))
                    {
                        return true;
                    }
                    // Author
                    if (book.Author != null
                        && book.Author.ToLower().Contains(searchText))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static int Compare(SearchFilter filter1, SearchFilter filter2)
        {
            // Returns 0 only when both filters exist, their types match and their texts are equal
            // ignoring case, with null text counted as empty; otherwise 1, even for two null
            // filters.
            if (filter1 != null && filter2 != null
            &&  GetCompareText(filter1.Text) == GetCompareText(filter2.Text)
            &&  filter1.Type == filter2.Type)
            {
                return 0;
            }
            return 1;
        }

        private static string GetCompareText(string text)
        {
            if (text == null)
            {
                text = string.Empty;
            }
            return text.ToLower();
        }
    }
}
