/*
 * Holds one alternate format of a title with its keys and price, and derives a format category
 * from the free-text RawFormat by substring matching. The category is computed on every read and
 * never stored, so it always follows the current RawFormat.
 */
using System;
using System.Linq;
using System.Xml.Serialization;



namespace TORVALIX.Data
{
    [SerializableAttribute]
    public class AlternateFormat
    {

        /// <summary>
        /// Starts IsPriceIncluded at false rather than null, so a new instance gives an explicit no
        /// until a caller sets it.
        /// </summary>
        public AlternateFormat()
        {
            IsPriceIncluded = false;
        }

        public string BTKey { get; set; }

        public string PrimaryKey { get; set; }

        public string PrimaryKeyType { get; set; }


        /// <summary>
        /// Tests substrings in a fixed order with case-sensitive ordinal Contains, and the first
        /// hit wins: "Paperback Mini" gives Paperback, never Mini, and "Board Book Hardcover" gives
        /// Hardcover. A null or empty RawFormat counts as eBook, and text that matches nothing
        /// gives Unknown.
        /// </summary>
        public BookDataTypeCode BookDataType
        {
            get
            {
                if (String.IsNullOrEmpty(RawFormat))
                {
                    return BookDataTypeCode.eBook;
                }

                if (RawFormat.Contains("Digital Download"))
                {
                    return BookDataTypeCode.eBook;
                }

                if (RawFormat.Contains("Paperback"))
                {
                    return BookDataTypeCode.Paperback;
                }

                if (RawFormat.Contains("Hardcover"))
                {
                    return BookDataTypeCode.Hardcover;
                }

                // Any of the three media markers maps to Audiobook, so a "DVD" format is also
                // treated as audio.
                if (RawFormat.Contains("Compact Disc") || RawFormat.Contains("MP3") || RawFormat.Contains("DVD"))
                {
                    return BookDataTypeCode.Audiobook;
                }

                if (RawFormat.Contains("Board Book"))
                {
                    return BookDataTypeCode.BoardBook;
                }

                if (RawFormat.Contains("Mini"))
                {
                    return BookDataTypeCode.Mini;
                }

                if (RawFormat.Contains("Wall"))
                {
                    return BookDataTypeCode.Wall;
                }

                if (RawFormat.Contains("Reinforced"))
                {
                    return BookDataTypeCode.Reinforced;
                }

                if (RawFormat.Contains("Puzzle"))
                {
                    return BookDataTypeCode.Puzzle;
                }

                if (RawFormat.Contains("Toy"))
                {
                    return BookDataTypeCode.Toy;
                }

                if (RawFormat.Contains("Bath Book"))
                {
                    return BookDataTypeCode.BathBook;
                }

                if (RawFormat.Contains("Cards"))
                {
                    return BookDataTypeCode.Cards;
                }

                if (RawFormat.Contains("Booklet"))
                {
                    return BookDataTypeCode.Booklet;
                }

                return BookDataTypeCode.Unknown;
            }
        }


        public string RawFormat{ get; set; }

        public double Price { get; set; }
        public string UserSellingPriceString { get; set; }
        public bool? IsPriceIncluded { get; set; }

       


    }
}
