using TORVALIX.Windows.Views.Reading.SideBar;
using Xunit;

namespace Midezo.Tests.Reading
{
    /// <summary>
    /// Search in the book: the word-by-word KMP search that the search panel runs over each block.
    /// </summary>
    public class ToolsSearchTests
    {
        private static readonly string[] Block = "The quick, brown fox jumps over the lazy dog.".Split(' ');

        [Fact]
        public void AWordOrPhraseInTheBlockIsFoundAtItsFirstWord()
        {
            // Case and punctuation are ignored; a single word may sit inside a text word.
            Assert.Equal(1, KmpSearch.IndexOf(Block, new[] { "QUICK" }));
            Assert.Equal(2, KmpSearch.IndexOf(Block, new[] { "brown", "fox", "jumps" }));
            Assert.Equal(4, KmpSearch.IndexOf(Block, new[] { "ump" }));
        }

        [Fact]
        public void AFallbackAfterAMismatchDoesNotTakeAGreaterWordForAMatch()
        {
            // After a mismatch the search falls back only onto pattern words that are equal: a word
            // that merely sorts after another is no match.
            var words = new[] { "zebra", "apple", "apple", "dog" };
            Assert.Equal(-1, KmpSearch.IndexOf(words, new[] { "zebra", "apple", "dog" }));
            Assert.Equal(1, KmpSearch.IndexOf(new[] { "a", "zebra", "apple", "dog" }, new[] { "zebra", "apple", "dog" }));
        }
    }
}
