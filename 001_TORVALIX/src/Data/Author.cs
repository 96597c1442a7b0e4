/*
 * Carries author profile data together with the author's books, shaped for XmlSerializer under an
 * Author root element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace TORVALIX.Data
{
    [Serializable]
    [XmlRoot("Author")]
    public class Author
    {
        public string GoodreadsAuthorId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The Uri-typed members are marked XmlIgnore, so they are left out of the XML and come
        /// back null after deserialization, while the other public members round-trip.
        /// </summary>
        [XmlIgnoreAttribute]
        public Uri GoodreadsAuthorLink { get; set; }

        public int FansCnt { get; set; }

        [XmlIgnoreAttribute]
        public Uri ImageUrl { get; set; }

        [XmlIgnoreAttribute]
        public Uri SmallImageUrl { get; set; }

        public string About { get; set; }

        public string Influences { get; set; }

        public int? WorksCnt { get; set; }

        public string Gender { get; set; }

        public string Hometown { get; set; }

        public string Born { get; set; }

        public string Died { get; set; }

        public double? Rating { get; set; }

        public int? RatingCnt { get; set; }

        public int? ReviewCnt { get; set; }

        [XmlIgnoreAttribute]
        public Uri Website { get; set; }
       
        public string Genre { get; set; }

        public List<Book> books = new List<Book>();

      
    }

}
