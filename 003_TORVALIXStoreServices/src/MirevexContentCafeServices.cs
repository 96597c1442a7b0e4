/*
 * Looks up a book by ISBN in the content service and builds a LibraryBook from the title and
 * author in the reply. The cover address is built from the ISBN rather than read from the
 * response. Any failure returns null instead of throwing, so callers must check for null.
 */
using System;
using System.Linq;
using TORVALIX.Data;
using System.Net;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using TORVALIX.Configuration;
namespace TORVALIX.Store.Services
{
	public class MirevexContentCafeServices
	{
		private const string ContentCafeServicelNamespaceUri =
			 "http://ContentCafe2.btol.com";

        /// <summary>
        /// Get the book details for the specified ISBN
        /// </summary>
        /// <param name="isbn"></param>
        /// <returns></returns>
		static public LibraryBook GetBookDetails(string isbn)
		{
			XDocument json = null;
			LibraryBook book = null;
			try
			{
				var cafeUrl = Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetContentCafeUrl(isbn);
				var request = WebRequest.Create(cafeUrl);
				// The timeout is 10000 ms, so a slow service gives up after ten seconds and lands
				// in the catch.
				request.Timeout = 10000;

				using (var response = request.GetResponse())
				using (var respStream = response.GetResponseStream())
				using (var reader = XmlReader.Create(respStream))
				{
					json = XDocument.Load(reader);
				}

				if (json == null)
				{
					return null;
				}

				// New cafe service is no not returning cover image URL in response 
				string coverURL = string.Format("http://images.btol.com/cc2images/Image.aspx?SystemID=torvalix&IdentifierID=I&IdentifierValue={0}&Source=BT&Category=FC&Sequence=1&Size=L&NotFound=S", isbn);

				// Missing Title or Author elements become empty strings, so a reply with neither
				// still yields a book. The book is always marked archived and not local.
				book = new LibraryBook()
				{
					Title = (string)json.Descendants(XName.Get("Title", ContentCafeServicelNamespaceUri)).FirstOrDefault() ?? "",
					Author = (string)json.Descendants(XName.Get("Author", ContentCafeServicelNamespaceUri)).FirstOrDefault() ?? "",
					Isbn = isbn,
                    OnlineCover = coverURL,
					IsArchived = true,
					IsLocal = false
				};

				return book;
			}

			catch (Exception)
			{
				return null;
			}

		}
	}
}
