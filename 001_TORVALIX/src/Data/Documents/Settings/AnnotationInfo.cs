/*
 * Holds one highlight or note: its text range, excerpt, colour, note text, sharing flags and link
 * and image attachments. Setters raise change notifications so bound views and the owning
 * collection can react. Identity rests only on the Created time, because Equals compares Created
 * and nothing else. Two instances with the same Created count as the same annotation even when
 * their ranges differ. A new instance starts with an invalid range and empty attachment lists. Its
 * location is the start of its text range. Clone copies most fields and builds new attachment
 * lists from each attachment's own Clone.
 */
using System;
using System.Collections.ObjectModel;
using TORVALIX.Data.Documents.Structure;
using System.Windows.Media;

namespace TORVALIX.Data.Documents.Settings
{
    public class AnnotationInfo : BookLocation, IEquatable<AnnotationInfo>
    {
        private TextRange textRange;
        private string text;
        private Color color;
        private string note;

        private bool _isSharedOnFacebook;
        private bool _isSharedOnTwitter;

        public AnnotationInfo()
        {
            // Starting Invalid marks a note-less annotation as dead until a real range is set, and
            // the owning collection removes dead items on insert.
            TextRange = TextRange.Invalid;
            LinkAttachments = new ObservableCollection<LinkAttachment>();
            ImageAttachments = new ObservableCollection<ImageAttachment>();
            // Created doubles as identity for Equals. Two annotations built at the same
            // DateTime.Now value therefore compare equal.
            Created = DateTime.Now;
        }

        public DateTime Created { set; get; }

        public TextRange TextRange
        {
            get { return textRange; }
            set
            {
                // The check stops a repeat assignment of the same range from raising a
                // notification.
                if (textRange != value)
                {
                    textRange = value;
                    RaisePropertyChanged("TextRange");
                }
            }
        }

        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    RaisePropertyChanged("Text");
                    // HasExcerpt is derived from Text, so it is announced together with it.
                    RaisePropertyChanged("HasExcerpt");
                }
            }
        }

        public bool HasExcerpt
        {
            get { return !String.IsNullOrEmpty(Text); }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    RaisePropertyChanged("Color");
                }
            }
        }

        public string Note
        {
            get { return note; }
            set
            {
                if (note != value)
                {
                    note = value;
                    RaisePropertyChanged("Note");
                    // HasNote is derived from Note, so both change notifications go out together.
                    RaisePropertyChanged("HasNote");
                }
            }
        }

        public bool IsSharedOnFacebook
        {
            get { return _isSharedOnFacebook; }
            set
            {
                // No equality check is made here. Every assignment raises both notifications,
                // including IsShared, which is derived from both flags.
                _isSharedOnFacebook = value;
                RaisePropertyChanged("IsSharedOnFacebook");
                RaisePropertyChanged("IsShared");
            }
        }

        public bool IsSharedOnTwitter
        {
            get { return _isSharedOnTwitter; }
            set
            {
                _isSharedOnTwitter = value;
                RaisePropertyChanged("IsSharedOnTwitter");
                RaisePropertyChanged("IsShared");
            }
        }

        public bool IsShared
        {
            get { return (IsSharedOnFacebook || IsSharedOnTwitter); }
        }

        public bool HasNote
        {
            get { return !String.IsNullOrEmpty(Note); }
        }

        /// <summary>
        /// The part is read from the range start, so a range that spans parts reports its first
        /// part.
        /// </summary>
        public override int PartIndex
        {
            get { return TextRange.Start.PartIndex; }
        }

        public override TextPosition GetTextPosition(IDocumentStructure documentStructure)
        {
            return TextRange.Start;
        }

        public ObservableCollection<LinkAttachment> LinkAttachments { get; set; }

        public ObservableCollection<ImageAttachment> ImageAttachments { get; set; }

        /// <summary>
        /// Only Created is compared. This is why the collection gives a split-off half a fresh
        /// Created.
        /// </summary>
        public bool Equals(AnnotationInfo that)
        {
            return (this.Created == that.Created);
        }

        public AnnotationInfo Clone()
        {
            // Created is copied, so the clone equals the original until a caller assigns it a new
            // Created.
            AnnotationInfo clone = new AnnotationInfo()
                                       {
                                           PageIndex = this.PageIndex,
                                           Created = this.Created,
                                           TextRange = this.TextRange,
                                           Text = this.Text,
                                           Color = this.Color,
                                           Note = this.Note,
                                           IsSharedOnFacebook = this.IsSharedOnFacebook,
                                           LinkAttachments = this.CloneLinks(),
                                           ImageAttachments = this.CloneImages()
                                       };
            return clone;
        }

        private ObservableCollection<LinkAttachment> CloneLinks()
        {
            ObservableCollection<LinkAttachment> cloneLinks = new ObservableCollection<LinkAttachment>();
            foreach (LinkAttachment link in this.LinkAttachments)
            {
                cloneLinks.Add(link.Clone());
            }
            return cloneLinks;
        }

        private ObservableCollection<ImageAttachment> CloneImages()
        {
            ObservableCollection<ImageAttachment> cloneImages = new ObservableCollection<ImageAttachment>();
            foreach (ImageAttachment image in this.ImageAttachments)
            {
                cloneImages.Add(image.Clone());
            }
            return cloneImages;
        }
    }
}
