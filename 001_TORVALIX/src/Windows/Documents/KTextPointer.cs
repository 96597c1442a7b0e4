namespace TORVALIX.Windows.Documents
{
    /// <summary>
    /// A stored place in a book's text: a page and a character span on it, with the text found
    /// there.
    /// </summary>
    public class KTextPointer
    {
        public int Page { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public string Text { get; set; }
    }
}
