/*
 * XmlSerializer shape for a list of Page elements. Count reports zero, rather than failing, when
 * deserialization left PageArray null.
 */
namespace TORVALIX.Data.Documents.Rendering.Xps.PageNumbersXml
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Xml.Serialization;

    #endregion

    public class PageNumberMap
    {
        #region Properties (3) 

        // Public Properties (3) 

        [XmlElement("Page")]
        public List<Page> PageArray { get; set; }
        /// <summary>
        /// Unlike Count, the indexer reads PageArray directly, so it needs a non-null list and an
        /// index inside it.
        /// </summary>
        public Page this[int index]
        {
            get { return PageArray[index]; }
        }
        public int Count
        {
            get { return PageArray != null ? PageArray.Count : 0; }
        }
        #endregion Properties 
    }
}
