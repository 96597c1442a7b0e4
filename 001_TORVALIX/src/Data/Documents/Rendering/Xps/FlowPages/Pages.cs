/*
 * XmlSerializer object model for nested pages, blocks and words, with read-only helpers that turn
 * the raw attributes into usable values. Flags are stored as the attribute strings and converted
 * to bool on each read. A word's rectangle is stored as comma-separated text and parsed into a
 * System.Windows.Rect on demand. Because XmlSerializer only writes public read/write properties
 * and collections, the helper properties are never serialized.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TORVALIX.Data.Documents.Rendering.Xps.FlowPages
{
    /// <summary>
    /// nested class structure of page, then block, then word
    /// Seriailzabale as well
    /// </summary>
    public class Pages
    {
        [XmlElement("Page")]
        public List<Page> PageArray { get; set; }

        public Page this[int index]
        {
            get { return PageArray[index]; }
        }

        /// <summary>
        /// If PageArray was never set, Count reports 0 instead of throwing. The indexer above has
        /// no such guard and throws on a null list.
        /// </summary>
        public int Count
        {
            get 
            { 
                if (PageArray != null)
                {
                    return PageArray.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
    }

    public class Page
    {
        [XmlAttribute]
        public int PageIndex { get; set; }

        [XmlElement("Block")]
        public List<Block> BlockArray { get; set; }

        public Block this[int index]
        {
            get { return BlockArray[index]; }
        }

        /// <summary>
        /// BlockCount returns 0 for a null BlockArray, the same way Count does for pages.
        /// </summary>
        public int BlockCount
        {
            get
            {
                if (BlockArray != null)
                {
                    return BlockArray.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
    }

    public class Block
    {
        [XmlAttribute]
        public int ID { get; set; }

        /// <summary>
        /// The raw string is what gets serialized, so an absent attribute stays null and NoAudio
        /// reads false rather than failing.
        /// </summary>
        [XmlAttribute(AttributeName = "NoAudio")]
        public string _NoAudio { get; set; }

        public bool NoAudio
        {
            // bool.Parse accepts True or False in any case, with surrounding whitespace. It throws
            // FormatException for other text such as 1 or yes.
            get { return ((_NoAudio != null) && (bool.Parse(_NoAudio))); }
        }

        [XmlAttribute(AttributeName = "Surround")]
        public string _Surround { get; set; }

        public bool Surround
        {
            get { return ((_Surround != null) && (bool.Parse(_Surround)));  }
        }

        [XmlAttribute(AttributeName = "Folio")]
        public string _Folio { get; set; }

        public bool Folio
        {
            get { return ((_Folio != null) && (bool.Parse(_Folio))); }
        }
        
        /// <summary>
        /// With XmlElement, words appear directly as repeated Word children inside Block, with no
        /// wrapper element.
        /// </summary>
        [XmlElement("Word")]
        public List<Word> WordArray { get; set; }

        public Word this[int index]
        {
            get { return WordArray[index]; }
        }

        /// <summary>
        /// WordCount returns 0 for a null WordArray.
        /// </summary>
        public int WordCount
        {
            get
            {
                if (WordArray != null)
                {
                    return WordArray.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
    }

    public class Word
    {
        [XmlAttribute]
        public string Text { get; set; }

        [XmlAttribute]
        public string Rect { get; set; }

        [XmlAttribute]
        public int ID { get; set; }

        /// <summary>
        /// Stored as a string for the same reason as the Block flags: a missing attribute reads
        /// false.
        /// </summary>
        [XmlAttribute(AttributeName = "StartOfParagraph")]
        public string _StartOfParagraph { set; get; }
        public bool StartOfParagraph
        {
            get
            {
                return ((_StartOfParagraph != null) && (bool.Parse(_StartOfParagraph)));
            }
        }

        [XmlAttribute(AttributeName = "StartOfLine")]
        public string _StartOfLine { set; get; }
        public bool StartOfLine
        {
            get
            {
                return ((_StartOfLine != null) && (bool.Parse(_StartOfLine)));
            }
        }

        [XmlAttribute(AttributeName = "EndOfLine")]
        public string _EndOfLine { set; get; }

        public bool EndOfLine
        {
            get
            {
                return ((_EndOfLine != null) && (bool.Parse(_EndOfLine)));
            }
        }

        /// <summary>
        /// Rect is split on commas, and the first four pieces become X, Y, Width and Height. For
        /// example, "10,20,30,40" gives a Rect at (10,20) with size 30 by 40.
        /// </summary>
        public System.Windows.Rect Rectangle
        {
            get
            {
                // A null Rect throws NullReferenceException here. Fewer than four pieces throw
                // IndexOutOfRangeException, and any extra pieces are ignored.
                var Rects = Rect.Split(',');
                // Non-integer text such as 1.5 makes int.Parse throw FormatException. A negative
                // width or height makes the Rect constructor throw ArgumentException.
                System.Windows.Rect Rectangle = new System.Windows.Rect(int.Parse(Rects[0]),
                int.Parse(Rects[1]),
                int.Parse(Rects[2]),
                int.Parse(Rects[3]));
                return Rectangle;
            }
        }
    }
}
