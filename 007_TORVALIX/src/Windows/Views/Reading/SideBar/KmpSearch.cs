using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
namespace TORVALIX.Windows.Views.Reading.SideBar {
    /// <summary>
    /// Knuth–Morris–Pratt algorithm implementation
    /// see http://en.wikipedia.org/wiki/Knuth-Morris-Pratt_algorithm
    /// </summary>
    public static class KmpSearch {
        #region Fields
        /// <summary>
        /// Doing KmpSearch, on a word by word basis
        /// </summary>
        private static readonly WordComparer _comparer =
            new WordComparer(
                CompareOptions.IgnoreCase | CompareOptions.IgnoreSymbols
                );
        #endregion
        #region Nested Types
        /// <summary>
        /// Compares whole words using the en-US culture, ignoring case and symbols, so punctuation
        /// next to a word does not prevent a match.
        /// </summary>
        private class WordComparer : IComparer<string> {
            #region Fields
            private readonly CompareInfo _compareInfo;
            private readonly CompareOptions _options;
            #endregion
            #region Methods
            public WordComparer(CompareOptions options)
                : this(CompareInfo.GetCompareInfo("en-US"), options) {
            }
            public WordComparer(CompareInfo compareInfo, CompareOptions options) {
                _compareInfo = compareInfo;
                _options = options;
            }
            /// <summary>
            /// Compares two strings.
            /// </summary>
            /// <param name="x">A string.</param>
            /// <param name="y">A string.</param>
            /// <returns>A signed integer that indicates the relative values of <code>x</code> and <code>y</code>, as shown in the following table.
            /// Value Meaning Less than zero <code>x</code> is less than <code>y</code>, with the respect to the comparison options.
            /// Zero <code>x</code> is equal to <code>y</code>, with the respect to the comparison options.
            /// Greater than zero <code>x</code> is greater than <code>y</code>, with the respect to the comparison options.
            /// </returns>
            public int Compare(string x, string y) {
                // Equal references, including two nulls, short-circuit to 0.
                if (x == y)
                    return 0;
                // A null or empty argument on either side yields -1, so it never equals a
                // differing word.
                if (string.IsNullOrEmpty(x))
                    return -1;
                if (string.IsNullOrEmpty(y))
                    return -1;

                return _compareInfo.Compare(x, y, _options);
            }

            /// <summary>
            /// Determines whether the end of the source string matches the specified string. 
            /// </summary>
            /// <param name="source">A string to search within.</param>
            /// <param name="suffix">The string to search for.</param>
            /// <returns>true if the <code>suffix</code> parameter appears at the end of <code>source</code>, that is, if the comparison of <code>suffix</code> to an equal-length substring of <code>source</code> at the end of the string returns <code>0</code>; otherwise, false.</returns>
            public bool EndsWith(string source, string suffix) {
                return _compareInfo.IsSuffix(source, suffix, _options);
            }

            /// <summary>
            /// Determines whether the beginning of the string matches the specified string.
            /// </summary>
            /// <param name="source">A string to search within.</param>
            /// <param name="prefix">The string to search for.</param>
            /// <returns>true if the <code>prefix</code> parameter appears at the start of <code>source</code>, that is, if the comparison of <code>prefix</code> to an equal-length substring of <code>source</code> at the start of the string returns <code>0</code>; otherwise, false.</returns>
            public bool StartsWith(string source, string prefix) {
                return _compareInfo.IsPrefix(source, prefix, _options);
            }

            /// <summary>
            /// Determines whether the string contains the specified substring.
            /// </summary>
            /// <param name="source">A string to search within.</param>
            /// <param name="substring">The string to search for.</param>
            /// <returns>true if the <code>substring</code> parameter appears at anywhere in <code>source</code>; otherwise, false.</returns>
            public bool Contains(string source, string substring) {
                return _compareInfo.IndexOf(source, substring, _options) >= 0;
            }
            #endregion
        }
        /// <summary>
        /// Gives the rule for matching a pattern word by its place in the pattern. A single word
        /// may appear anywhere in a text word. In a multi-word pattern the first word must end a
        /// text word, the last must start one, and middle words must match whole.
        /// </summary>
        private enum PatternPosition {
            Single,
            First,
            Middle,
            Last,
            Outside,
        }
        #endregion
        #region Methods
        /// <summary>
        /// Searches a given string array for a given pattern and returns the first occurrence.

        /// In each step the length of the portion of the string that has matched
        /// is at least the last value in the pre-kit array for the current position:
        /// kit[i]. Therefore the check-starting position always is just after the
        /// end of the last known match, located at or after position i-kit[i].
        /// This guarantees that the algorithm will never go backwards.
        /// </summary>
        /// <param name="data">The string array to search within</param>
        /// <param name="pattern">The pattern to search for</param>
        /// <returns>The index of the first occurance, 
        /// or -1 if pattern doesn't exist in array</returns>
        public static int IndexOf(string[] data, string[] pattern) {
            // The failure table depends only on the pattern, so it is built once before scanning.
            var kit = ComputeFailure(pattern);// kit matching information
            int k = 0; // the position in the kit
            var patternPosition = ComputePatternPosition(pattern, k);
            // An empty word array never matches.
            if (data.Length == 0) {
                return -1;
            }
            for (int i = 0; i < data.Length;) {
                // On a mismatch k falls back through the table while i stays put, so each text
                // word is revisited only after such a fallback.
                while (k > 0 && !Compare(data[i], pattern[k], patternPosition)) {
                    k = kit[k - 1];
                    patternPosition = ComputePatternPosition(pattern, k);
                }
                if (Compare(data[i], pattern[k], patternPosition)) {
                    k++;
                    patternPosition = ComputePatternPosition(pattern, k);
                }
                // The start index is recovered from the end. For example, a 3-word pattern
                // completed at i = 7 starts at 5.
                if (k == pattern.Length) {
                    //We found the pattern in the word array
                    return i - pattern.Length + 1;
                }
                else {
                    i++;
                }
            }

            return -1;
        }
        /// <summary>
        /// Outside is returned only when index is at or past the pattern's end, which happens just
        /// after a full match. It falls through to exact comparison.
        /// </summary>
        private static PatternPosition ComputePatternPosition(string[] pattern, int index) {
            if (pattern == null) {
                throw new ArgumentNullException("pattern");
            }
            if (pattern.Length == 1) {
                return PatternPosition.Single;
            }
            if (index == 0) {
                return PatternPosition.First;
            }
            if (index == (pattern.Length - 1)) {
                return PatternPosition.Last;
            }
            if (index > 0 && index < (pattern.Length - 1)) {
                return PatternPosition.Middle;
            }
            return PatternPosition.Outside;
        }

        /// <summary>
        /// Example: pattern {"quick", "brown"} matches {"the", "aquick", "brownie"} at index 1,
        /// because "aquick" ends with "quick" and "brownie" starts with "brown".
        /// </summary>
        private static bool Compare(string text, string searchPattern, PatternPosition position) {
            switch (position) {
                case PatternPosition.Single:
                    return _comparer.Contains(text, searchPattern);
                case PatternPosition.First:
                    return _comparer.EndsWith(text, searchPattern);
                case PatternPosition.Last:
                    return _comparer.StartsWith(text, searchPattern);
                default:
                    return _comparer.Compare(text, searchPattern) == 0;
            }
        }
        
        private static bool Compare(string text, string searchPattern) {
            return _comparer.Compare(text, searchPattern) == 0;
        }
        /// <summary>
        /// Builds an array. That array contains, for each position in the passed array,
        /// the length of the longest proper prefix of the pattern array
        /// at that position that is also a suffix of the pattern array at 
        /// the current position.
        /// It follows that the values in the kit can never exceed the 
        /// length of the pattern array.
        /// 
        /// For a pattern consisting of identical elements, the kit will
        /// consist of a series of ascending values 0, 1 ,2 .... N-1.
        /// At the other extreme, a pattern without any internal repetitions
        /// will consist entirely of zeroes.
        /// </summary>
        /// <param name="pattern">a collection of words to be searched for</param>
        private static int[] ComputeFailure(IList<String> pattern) {
            // kit[0] is always 0, because a one-word prefix has no proper prefix.
            int[] kit = new int[pattern.Count];
            int k = 0;
            for (int i = 1; i < pattern.Count; i++) {
                // Pattern words are compared here without the position rules used during the
                // search.
                while (k > 0 && !Compare(pattern[k], pattern[i])) {
                    k = kit[k - 1];
                }
                if (Compare(pattern[k],pattern[i])) {
                    k++;
                }
                kit[i] = k;
            }
            return kit;
        }
        #endregion
    }           
}
