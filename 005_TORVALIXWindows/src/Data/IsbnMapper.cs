/*
 * Keeps one process-wide table that redirects an ISBN string to a replacement. Add inserts or
 * overwrites a redirect, and Map returns the stored replacement, or the input unchanged when there
 * is none.
 */
using System.Collections.Generic;

namespace TORVALIX.Windows.Data
{
    public class IsbnMapper
    {
        public static void Add(string isbnOld, string isbnNew)
        {
            if (isbnMaps.ContainsKey(isbnOld))
            {
                isbnMaps[isbnOld] = isbnNew;
            }
            else
            {
                isbnMaps.Add(isbnOld, isbnNew);
            }
        }

        public static string Map(string isbnOld)
        {
            if (isbnMaps.ContainsKey(isbnOld))
            {
                return isbnMaps[isbnOld];
            }
            return isbnOld;
        }

        public static Dictionary<string, string> isbnMaps = new Dictionary<string, string>();
    }
}
