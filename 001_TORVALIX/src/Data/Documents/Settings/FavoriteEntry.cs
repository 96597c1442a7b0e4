/*
 * Represents a saved reading location. It records when it was created, its text position, its page
 * index, an optional thumbnail and a short text excerpt. Each settable property raises a change
 * notification only when the new value differs from the old one. The full constructor stamps the
 * current time and stores the position, page and thumbnail. It then builds the excerpt from the
 * first words of that page through DocumentStructureHelper. The parameterless constructor leaves
 * everything unset, which XML deserialization needs.
 */
using System;
using System.Text;
using System.Windows.Media;
using System.Xml.Serialization;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Data.Documents.Settings
{
    public class FavoriteEntry : BookLocation
    {
        private DateTime _created;
        private ImageSource _thumbnailImage;
        private TextPosition _position;
        private string _excerpt;

        public DateTime Created
        {
            get { return _created; }
            set
            {
                if (_created != value)
                {
                    _created = value;
                    RaisePropertyChanged("Created");
                }
            }
        }

        /// <summary>
        /// The thumbnail is excluded from XML serialization, so an entry loaded from XML has no
        /// thumbnail until one is assigned again.
        /// </summary>
        [XmlIgnore]
        public ImageSource ThumbnailImage
        {
            get { return _thumbnailImage; }
            set
            {
                if (_thumbnailImage != value)
                {
                    _thumbnailImage = value;
                    RaisePropertyChanged("ThumbnailImage");
                }
            }
        }

        public TextPosition Position
        {
            get { return _position; }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    RaisePropertyChanged("Position");
                }
            }
        }

        public string Excerpt
        {
            get { return _excerpt; }
            set
            {
                if (_excerpt != value)
                {
                    _excerpt = value;
                    RaisePropertyChanged("Excerpt");
                }
            }
        }

        /// <summary>
        /// The part index is read from Position, so Position must be set before this is used.
        /// </summary>
        public override int PartIndex
        {
            get { return Position.PartIndex; }
        }

        #region Constructors

        public FavoriteEntry()
        {
        }

        public FavoriteEntry(IDocumentStructure documentStructure, TextPosition position, int pageIndex, ImageSource thumbnail)
        {
            // PageIndex must be assigned before CalculateExcerpt runs, because the excerpt lookup
            // reads PageIndex.Value to find the page text.
            Created = DateTime.Now;
            Position = position;
            PageIndex = pageIndex;
            ThumbnailImage = thumbnail;
            CalculateExcerpt(documentStructure);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Calculate a text snippet that can be displayed in the UI to distinguish this entry from others.
        /// </summary>
        private void CalculateExcerpt(IDocumentStructure document)
        {
            // Get a portion of text from the current page
            TextRange pageTextRange = DocumentStructureHelper.GetTextRangeForPage(document, PageIndex.Value);

            // Collects at most 25 words from the start of the page, each followed by a space, and
            // trims the trailing space at the end. Image words add their Word text too.
            StringBuilder sb = new StringBuilder();
            const int maxWords = 25;
            int wordCount = 0;
            foreach (TextPosition wordPos in DocumentStructureHelper.GetWordPositions(document, pageTextRange))
            {
                WordInfo wi = DocumentStructureHelper.GetWordInfo(document, wordPos);
                sb.Append(wi.Word).Append(" ");

                wordCount++;
                if (wordCount == maxWords)
                {
                    break;
                }
            }

            Excerpt = sb.ToString().Trim();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns the stored Position and ignores the structure argument.
        /// </summary>
        public override TextPosition GetTextPosition(IDocumentStructure documentStructure)
        {
            return Position;
        }

        #endregion
    }
}
