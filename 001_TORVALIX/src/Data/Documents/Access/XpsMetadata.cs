using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// The features an XPS book declares in its Metadata.xml part, as
    /// &lt;Feature Name="SOLMELIA" Version="1.1" Required="true"/&gt; elements. A book without the
    /// part declares none.
    /// </summary>
    public class XpsMetadata
    {
        private const string MetadataSubPath = "Other/TORVALIX/Metadata.xml";
        private const string EpubContainerPath = "META-INF/container.xml";

        private readonly XpsDocumentAccess _access;

        public XpsMetadata(XpsDocumentAccess access)
        {
            _access = access;
            var features = new List<Feature>();
            string path = access.DocumentPath + MetadataSubPath;
            if (access.PartExists(path))
            {
                XDocument metadata;
                using (XmlReader reader = XmlReader.Create(access.GetStream(path)))
                {
                    metadata = XDocument.Load(reader);
                }

                foreach (XElement feature in metadata.Descendants("Feature"))
                {
                    features.Add(new Feature((string)feature.Attribute("Name"), (string)feature.Attribute("Version") ?? "1.0",
                        (bool?)feature.Attribute("Required") ?? false));
                }
            }
            Features = features;
        }

        /// <summary>
        /// Every feature the book declares.
        /// </summary>
        public IEnumerable<Feature> Features { get; private set; }

        /// <summary>
        /// The SOLMELIA encryption feature; not required when the book does not declare it.
        /// </summary>
        public Feature SOLMELIA
        {
            get { return GetFeature("SOLMELIA") ?? new Feature("SOLMELIA", "0"); }
        }

        /// <summary>
        /// True when the package holds an EPUB rendition (an EPUB container at its root).
        /// </summary>
        public bool HasEpubContent
        {
            get { return _access.PartExists(EpubContainerPath); }
        }

        /// <summary>
        /// True when the book declares its fixed pages as a second format beside the EPUB (the
        /// XpsPlaceholder feature, named in any case), the rule ReadingViewModel.HasMultipleFormats
        /// offers the choice by.
        /// </summary>
        public bool HasXpsContent
        {
            get { return Features.Any(f => string.Equals(f.Name, "XpsPlaceholder", System.StringComparison.CurrentCultureIgnoreCase)); }
        }

        /// <summary>
        /// True when the book requires its pages to be shown as two-page spreads.
        /// </summary>
        public bool TwoPageSpreadRequired
        {
            get
            {
                Feature feature = GetFeature("TwoPageSpread");
                return feature != null && feature.IsRequired;
            }
        }

        private Feature GetFeature(string name)
        {
            return Features.FirstOrDefault(f => f.Name == name);
        }
    }
}
