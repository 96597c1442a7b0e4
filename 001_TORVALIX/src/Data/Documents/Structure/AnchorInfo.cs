/*
 * Pairs an anchor identifier string with its TextPosition. Both are fixed by the constructor and
 * cannot be changed afterwards.
 */
using TORVALIX.Data.Documents.Rendering;

namespace TORVALIX.Data.Documents.Structure
{
    public class AnchorInfo
    {
        public string Id { get; private set; }
        public TextPosition TextPosition { get; private set; }

        #region Constructors

        public AnchorInfo(string id, TextPosition textPosition)
        {
            Id = id;
            TextPosition = textPosition;
        }

        #endregion
    }
}
