using System;
using System.Xml.Serialization;
using TORVALIX.Data;

namespace TORVALIX.Store.Services.DTO
{
    /// <summary>
    /// A &lt;Book&gt; of an &lt;ArrayOfBook&gt; reply (recommendations, browse). The Product* values stay
    /// the strings received.
    /// </summary>
    [XmlType("Book")]
    public class BrowseBook
    {
        public int QueryingCategoryId { get; set; }
        public string PublisherKey { get; set; }
        public string Title { get; set; }
        public string ISBN { get; set; }
        public decimal Price { get; set; }
        public string ProductListPrice { get; set; }
        public string Author { get; set; }
        public string PublisherName { get; set; }
        public string PhysicalKey { get; set; }
        public ProductAvailability ProductAvailability { get; set; }
        public string ProductAvailabilityInfo { get; set; }
        public string ProductTSN { get; set; }
        public DateTime? PublishedDate { get; set; }
        public double PromoDiscount { get; set; }
        public string PromoText { get; set; }
        public string PromoDescription { get; set; }
        public bool HasPromo { get; set; }
        public AlternateFormat[] AlternateFormats { get; set; }
        public string ProductAddToCart { get; set; }
        public string ProductVideoTrailers { get; set; }
        public bool IsCPSIAWarnings { get; set; }
        public string CPSIAWarning { get; set; }
        public int? CPSIA_WarningCode { get; set; }
        public int? CPSIA_WarningAge { get; set; }
        public string CPSIA_WarningShortDesc { get; set; }
        public string CPSIA_WarningLongDesc { get; set; }
        public string CPSIA_WarningHtmlDesc { get; set; }
        public string ProductFormat { get; set; }
        public string ProductReviewCount { get; set; }
        public string ProductLength { get; set; }
        public string ProductPreviewAvailable { get; set; }
        public string ProductRating { get; set; }
        public string ProductDescription { get; set; }
    }
}
