using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Net;
using TORVALIX.Configuration;
using TORVALIX.Windows.Controls;

namespace TORVALIX.Globalization
{
    /// <summary>
    /// Holds catalog titles keyed by catalog id for the current UI language. Catalogs stays null
    /// until Update first succeeds, and lookups return null until then.
    /// </summary>
    public class LocalizedStoreStrings
    {
        // Currently, the localized catalogs are disabled, i.e., the catalogs are always presented in en-us,
        // but leaving this code here for now for ease of activating this again, if needed.
        public const bool UseLocalizedCatalogs = false;

        public static string UICulture;
        // Cache dir is hard coded within UserSettings.WorkingDirectory\Cache\Catalogs
        public static string CatalogCacheDir
        {
            get
            {
                return TORVALIX.Configuration.UserSettings.WorkingDirectory + "\\Cache\\Catalogs\\";
            }
        }
        public static Dictionary<string, CatalogTitle> Catalogs;

        /// <summary>
        /// Returns null when nothing has been loaded yet or the id is unknown.
        /// </summary>
        public static CatalogTitle Lookup(string id)
        {
            if (Catalogs == null || !Catalogs.ContainsKey(id))
            {
                return null;
            }
            return Catalogs[id];
        }

        // Localize a set of catalogs
        public static void Localize(IEnumerable<XElement> xCatalogs)
        {
            // Does nothing before Update has loaded any catalogs. Elements whose CatalogId is
            // unknown or that have no CatalogTitle child are left as they are.
            if (Catalogs == null)
                return;

            foreach (XElement element in xCatalogs)
            {
                string catalogId = (string)element.Element("CatalogId");

                CatalogTitle c = Lookup(catalogId);
                if (c != null)
                {
                    XElement t = element.Element("CatalogTitle");
                    if (t != null)
                    {
                        t.Value = c.Title;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the catalog file for the UI language, refreshes the on-disk cache and rebuilds
        /// Catalogs. Any failure is swallowed, so callers get no error and keep the previous
        /// Catalogs.
        /// </summary>
        public static void Update(string catalogsUrl)
        {
            try
            {
                // Only the two-letter language part is used, e.g. "fr-FR" gives "fr". A culture
                // shorter than two characters throws here and ends the update.
                string uiCultureLanguage = TORVALIX.Configuration.UserSettings.Instance.UICulture.Substring(0, 2); 

                string catalogsFilename = "Catalogs-" + uiCultureLanguage + ".xml";
                // The download goes to a separate "Temp" file, e.g. "TempCatalogs-fr.xml", so it
                // can be compared with the cached "Catalogs-fr.xml".
                string newCatalogsFile = CatalogCacheDir + "Temp" + catalogsFilename;

                /* Check to see if cache folder exists. Create it first time*/
                if (!Directory.Exists(CatalogCacheDir))
                {
                    Directory.CreateDirectory(CatalogCacheDir);
                }

                string url = catalogsUrl + catalogsFilename;

                WebClient client = new WebClient();
                client.DownloadFile(url, newCatalogsFile);

                string metaData = client.ResponseHeaders.ToString();

                // Read the latest catalogs that were downloaded
                string newCatalogsText = File.ReadAllText(newCatalogsFile);

                string catalogsText = null;

                // Check to see if the catalogs were already cached.
                string oldCatalogsFile = CatalogCacheDir + catalogsFilename;
                // This is the first time through : just copy over the downloaded asset
                if (!System.IO.File.Exists(oldCatalogsFile))
                {
                    catalogsText = newCatalogsText;
                    File.WriteAllText(oldCatalogsFile, catalogsText);
                }
                else
                {
                    catalogsText = File.ReadAllText(oldCatalogsFile);
                    if (catalogsText != newCatalogsText)
                    {
                        /*Replace the new cache file with the file downloaded from the server */
                        File.WriteAllText(oldCatalogsFile, newCatalogsText);
                    }
                }

                // Set up the catalogs using the text
                SetupCatalogs(catalogsText);
                // Must run after SetupCatalogs, because substitutions are applied to the
                // dictionary that call has just built.
                CustomizeCatalogs(catalogsUrl);
                
            }   // of try
            catch (Exception)
            {
            }
        }   // of method

        /// <summary>
        /// Catalogs is replaced only after the whole document has been parsed. A parse error or a
        /// duplicate Id throws from Add and leaves the previous dictionary in place.
        /// </summary>
        private static void SetupCatalogs(string xml)
        {
            Dictionary<string, CatalogTitle> newCatalogs = new Dictionary<string, CatalogTitle>(32);

            XDocument xdoc = XDocument.Load(new StringReader(xml));
            // each Catalog in the group..
            foreach (XElement xCatalog in xdoc.Root.Element("Catalogs").Descendants("Catalog"))
            {
                CatalogTitle newCatalog = new CatalogTitle();

                newCatalog.Id = (string)xCatalog.Attribute("Id");
                // A catalog with no Type attribute is treated as "Text".
                newCatalog.Type = ((string)xCatalog.Attribute("Type")) ?? "Text";
                // Value joins all descendant text, so any markup inside a Catalog element is
                // flattened into the title.
                newCatalog.Title = xCatalog.Value;
                newCatalogs.Add(newCatalog.Id, newCatalog);
            }

            // Swapping in the finished dictionary means readers never see a half-filled one.
            Catalogs = newCatalogs;
        }

        /// <summary>
        /// Applies substitutions from SiteCustomization.xml for the current platform's SiteKey.
        /// This edits Catalogs in place.
        /// </summary>
        private static void CustomizeCatalogs(string catalogsUrl)
        {
            XDocument xdoc = XDocument.Load(catalogsUrl + "SiteCustomization.xml");

            foreach (XElement xSite in xdoc.Root.Descendants("Site"))
            {
                // Only the first Site whose SiteKey matches is applied. The break below stops the
                // search.
                if ((string)xSite.Attribute("SiteKey") == Platform.Instance.SiteKey)
                {
                    foreach (XElement xSub in xSite.Descendants("Substitution"))
                    {
                        var oldId = (string)xSub.Attribute("Id");
                        if (Catalogs.ContainsKey(oldId)) 
                        {
                            Catalogs.Remove(oldId);
                        }
                        var newId = (string)xSub.Attribute("SubstituteId");
                        // After this, oldId points at the same CatalogTitle object as
                        // SubstituteId. An unknown SubstituteId throws KeyNotFoundException, which
                        // leaves the substitutions made so far in place.
                        Catalogs.Add(oldId, Catalogs[newId]);
                    }
                    break;
                }
            }
        }
    } // of class
} // of namespace
