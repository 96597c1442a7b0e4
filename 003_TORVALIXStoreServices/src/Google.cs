/*
 * Fetches autocomplete suggestions for a typed query over HTTP and returns them as strings.
 * MakeApiRequest URL-encodes the input into the query string, sends a GET that accepts gzip or
 * deflate, and loads the reply as XML. GetAutoComplete then picks the data attribute of each
 * suggestion element under the toplevel root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;

using System.Web;
using TORVALIX.Net;
using TORVALIX.Windows.Controls;

namespace TORVALIX.Store.Services
{
    public class Google
    {
        public static XDocument GetAutoCompleteDocumnent(string inputString)
        {
            return MakeApiRequest(inputString);
        }

        public static IEnumerable<string> GetAutoComplete(string inputString)
        {
            var doc = GetAutoCompleteDocumnent(inputString);
            
            // The request runs right away, but this query is deferred, so the attributes are read
            // only when the caller enumerates the result.
            var result = 
                from suggestion in doc.Element("toplevel").Descendants("CompleteSuggestion")
                select suggestion.Element("suggestion").Attribute("data").Value;

            return result;
        }
        
        public static XDocument MakeApiRequest(string path)
        {
            string url = string.Format("http://google.com/complete/search?ds=bo&output=toolbar&q={0}", HttpUtility.UrlEncode(path));

            HttpWebRequest req = ConnectionHelper.CreateHttpWebRequest(url);
            
            req.Method = "GET";
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            
            using (WebResponse resp = req.GetResponse())
            {
                using (Stream stream = resp.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        XDocument doc = null;
                        try
                        {
                            doc = XDocument.Load(reader);
                        }
                        catch
                        {
                            // A reply that isn't well-formed XML shows a localized alert and
                            // leaves doc null, which is what gets returned.
                            IMirevexApplication app = Application.Current as IMirevexApplication;

                            app.Alert(LocalStringExtension.Lookup("goodreads_error"));
                        }
                        return doc;
                    }
                }
            }
        }
    }
}
