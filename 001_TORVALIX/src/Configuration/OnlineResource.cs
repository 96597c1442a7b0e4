/*
 * Reads and writes the list of online lookup resources, each a display name paired with a search
 * URL, as XML. Load collects every OnlineResource element under an OnlineResources element and
 * falls back to Defaults when there is no root or no entry. Save writes the same shape back.
 * Defaults and the private Add turn localized string keys into names and URLs.
 */
namespace TORVALIX.Configuration
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using System.Xml.Linq;
	using TORVALIX;
	
    public class OnlineResource
    {
        public string FriendlyName { get; set; }
        public string SearchUrl { get; set; }
        /// <summary>
        /// Not read from or written to XML; every constructor call fills it with the localized text
        /// for reference_default.
        /// </summary>
        public string Default { get; set; }

        public OnlineResource(string friendlyName, string searchUrl)
        {
            FriendlyName = friendlyName;
            SearchUrl = searchUrl;
            Default = LocalStringExtension.Lookup("reference_default");
        }
    }

    /// <summary>
    /// As an ObservableCollection it raises change notifications for each item added, including
    /// those added by Defaults.
    /// </summary>
    public class OnlineResources : ObservableCollection<OnlineResource>
    {
        public OnlineResources(List<OnlineResource> list)
            : base(list)
        {
        }

        public static OnlineResources Load(XElement root)
        {
            List<OnlineResource> onlineResourceList = new List<OnlineResource>();
            if (root != null)
            {
                // Descendants is used at both levels, so matching elements at any depth are picked
                // up. An entry without FriendlyName or SearchUrl makes Attribute return null, and
                // reading Value then throws NullReferenceException.
                onlineResourceList =
                    (from e in root.Descendants("OnlineResources").Descendants("OnlineResource")
                     select new OnlineResource(e.Attribute("FriendlyName").Value,
                         e.Attribute("SearchUrl").Value)).ToList();
            }
            // An empty result counts as missing data: saving an empty collection and loading it
            // back gives the default list, not an empty one.
            if (onlineResourceList.Count == 0)
            {
                return Defaults();
            }
            return new OnlineResources(onlineResourceList);
        }

        public static XElement Save(OnlineResources onlineResources)
        {
            if (onlineResources == null)
            {
                return new XElement("OnlineResources");
            }

            // Only the two attributes are written; Default is rebuilt from localized text when the
            // list is loaded again.
            return new XElement("OnlineResources", from onlineResource in onlineResources
                                                   select new XElement("OnlineResource",
                                                                       new XAttribute("FriendlyName", onlineResource.FriendlyName),
                                                                       new XAttribute("SearchUrl", onlineResource.SearchUrl)));
        }

        public static OnlineResources Defaults()
        {
            // Capacity 5 matches the largest list built here: three entries are always added, and
            // two more when the platform allows the web search providers.
            OnlineResources defaultList = new OnlineResources(new List<OnlineResource>(5));
            defaultList.Add("reference_provider_1", "reference_dictionary_url");
            defaultList.Add("reference_provider_2", "reference_thesaurus_url");
            if (Platform.Instance.AllowGoogleorBing)
			{
				// Search providers should appear at the bottom
                defaultList.Add("reference_provider_5", "reference_bing_url");   
                defaultList.Add("reference_provider_3", "reference_google_url");
            }
            defaultList.Add("reference_provider_4", "reference_wikipedia_url");
            return defaultList;
        }

        private void Add(string friendlyNameKey, string searchUrlKey)
        {
            string friendlyName = LocalStringExtension.Lookup(friendlyNameKey);
            string searchUrl = LocalStringExtension.Lookup(searchUrlKey);

            this.Add(new OnlineResource(friendlyName, searchUrl));
        }
    }
}
