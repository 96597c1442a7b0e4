/*
 * Opens an EPUB package through an IDocumentAccess and builds its reading order and table of
 * contents. The constructor reads META-INF/container.xml to find the OPF package document, loads
 * it into an OpfData, and turns the spine's idrefs into manifest hrefs. The package version then
 * picks a builder: EPUB 2 reads the NCX, and EPUB 3 reads the nav document. Parts must be built
 * before the table of contents, because each entry stores an index into Parts. Once the document
 * access is disposed, the stream and text accessors return null or false instead of reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Data.Documents.Rendering.Epub {
  /// <summary>
  /// Holds the parsed OPF package and the elements the part and table-of-contents builders need, so
  /// they are looked up only once.
  /// </summary>
  public class OpfData {
    public string directory;
    public XDocument document;
    public XNamespace xNamespace;
    public XElement package;
    public XElement manifest;
    public IEnumerable<XElement> items;
    public XElement spine;
    public IEnumerable<XElement> itemRefs;
    /// <summary>
    /// A lazy LINQ query over items, so the manifest lookup runs again on every enumeration.
    /// </summary>
    public IEnumerable<string> spineFileNames;

    public bool isEpub3;
  }

  public class EpubFile {
    IDocumentAccess _documentAccess;
    OpfData opf;

    /// <summary>
    /// Gets the OpfDirectory path (that is, the directory the OpfDocument is in).
    /// </summary>
    public string OpfDirectory { get; private set; }

    public BookLocationCollection<TableOfContentsEntry> TableOfContents { get; private set; }

    public IList<EpubPart> Parts { get; private set; }

    /// <summary>
    /// Everything is loaded eagerly here, so Parts and TableOfContents are set once the constructor
    /// returns.
    /// </summary>
    public EpubFile(IDocumentAccess documentAccess) {
      _documentAccess = documentAccess;
      var xContainer = ExtractDocument(@"META-INF/container.xml");
      XNamespace nsContainer = xContainer.Root.Name.Namespace;

      IEnumerable<XElement> xRootfiles = xContainer.Descendants(nsContainer + "rootfile");
      IEnumerable<XAttribute> xOpfPaths = xRootfiles.Select(e => e.Attribute("full-path"));
      // Takes the first rootfile whose full-path ends in .opf, compared case-insensitively; First
      // throws if there is none.
      string opfPath = xOpfPaths.First(a => a != null && a.Value.EndsWith(".opf", StringComparison.OrdinalIgnoreCase)).Value;

      opf = new OpfData();
      // For a full-path of "OEBPS/content.opf" this is "OEBPS"; every part and nav path is
      // combined with it.
      opf.directory = System.IO.Path.GetDirectoryName(opfPath);

      // extract document
      var document = ExtractDocument(opfPath);
      opf.document = document;

      var package = document.Root;
      opf.package = package;

      XNamespace ns = document.Root.Name.Namespace;
      opf.xNamespace = ns;

      XElement manifest = document.Descendants(ns + "manifest").FirstOrDefault();
      opf.manifest = manifest;

      IEnumerable<XElement> items = manifest.Elements(ns + "item");
      opf.items = items;

      XElement spine = document.Descendants(ns + "spine").FirstOrDefault();
      opf.spine = spine;

      IEnumerable<XElement> itemRefs = spine.Elements(ns + "itemref");
      opf.itemRefs = itemRefs;

      IEnumerable<string> idrefs = itemRefs.Select(e => (string)e.Attribute("idref"));
      // Maps each itemref idref to the href of the manifest item with that id, e.g. idref "c1"
      // with item id="c1" href="ch1.xhtml" gives "ch1.xhtml". An idref with no such item makes
      // First throw when enumerated.
      opf.spineFileNames = idrefs.Select(
        idref => (string)items.First(e => (string)e.Attribute("id") == idref).Attribute("href"));

      string versionString = (string)package.Attribute("version") ?? "";
      var version = new Version(versionString);
      // "2.0" selects the NCX path, while "3.0" or higher selects the nav document path.
      opf.isEpub3 = version >= new Version(3, 0);
      if (opf.isEpub3) {
        SetupPartsAndTableOfContentsEpub3(opf);
      } else {
        SetupPartsAndTableOfContentsEpub2(opf);
      }
    }

    private void SetupPartsAndTableOfContentsEpub2(OpfData opf) {
      // The spine's toc attribute names the NCX manifest item, with "ncx" as the fallback id. With
      // no matching item, labels stay as file names and the table of contents lists the parts
      // flat.
      string tocId = (string)opf.spine.Attribute("toc") ?? "ncx";
      var tocItem = opf.items.FirstOrDefault(e => (string)e.Attribute("id") == tocId);
      string tocFilename = null;
      if (tocItem != null) {
        tocFilename = (string)tocItem.Attribute("href");
      }

      var parts = new List<EpubPart>();
      string ncxPath = null;
      XDocument ncxDocument = null;
      XNamespace ncxNamespace = null;
      XElement ncxNavMap = null;
      if (tocFilename != null) {
        ncxPath = System.IO.Path.Combine(opf.directory, tocFilename);
        ncxDocument = ExtractDocument(ncxPath);
        ncxNamespace = ncxDocument.Root.Name.Namespace;
        ncxNavMap = ncxDocument.Descendants(ncxNamespace + "navMap").First();
      }

      foreach (var spineHref in opf.spineFileNames) {
        string spineFilename = DecodeSrcOrHref(spineHref);
        string label = spineFilename;

        if (tocFilename != null) {
          // Matches on the whole decoded src, so a navPoint pointing at "ch1.xhtml#s2" does not
          // label the part "ch1.xhtml".
          var navLabel =
            ncxNavMap
              .Descendants(ncxNamespace + "navPoint")
              .FirstOrDefault(e => e.Elements(ncxNamespace + "content").Any(e2 => DecodeSrcOrHref((string)e2.Attribute("src")) == spineFilename));
          if (navLabel != null) {
            var textLabel = navLabel.Elements(ncxNamespace + "navLabel").FirstOrDefault();
            if (textLabel != null) {
              label = (string)textLabel.Elements(ncxNamespace + "text").FirstOrDefault();
            }
          }
        }

        // Part file names are OPF-relative paths built with Path.Combine; the table-of-contents
        // lookups below compare against this exact string.
        var filename = System.IO.Path.Combine(opf.directory, spineFilename);

        parts.Add(new EpubPart(this, filename, label));
      }
      this.Parts = parts;

      var tableOfContents = new BookLocationCollection<TableOfContentsEntry>();
      if (tocFilename != null) {
        XPathNavigator navMap = null;
        XmlNamespaceManager namespaceManager = null;

        navMap = ncxDocument.CreateNavigator();
        namespaceManager = new XmlNamespaceManager(navMap.NameTable);
        // The XPath queries only see navPoints in this exact NCX namespace URI.
        namespaceManager.AddNamespace("def", "http://www.daisy.org/z3986/2005/ncx/");

        // Selects every navPoint that has a content child, nested ones included, in document
        // order, so entries keep the reading sequence.
        var navPoints = navMap.Select("//def:navPoint[def:content]", namespaceManager);
        foreach (XPathNavigator navPoint in navPoints) {
          var uri = navPoint.SelectSingleNode("def:content", namespaceManager).GetAttribute("src", String.Empty);
          var uriOrig = uri;
          uri = DecodeSrcOrHref(uri);
          var navLabel =
            navPoint.SelectSingleNode("def:navLabel/def:text", namespaceManager).Value.Trim();

          // A src that still decodes as HTML after URL decoding, e.g. "a&amp;b.xhtml", stops
          // loading with InvalidDataException.
          if (uri != HttpUtility.HtmlDecode(uri)) {
            string message =
              "EPUB navigation point '" + navLabel +
              "' has special character entity in source URL '" + uriOrig +
              "'.";
            throw new System.IO.InvalidDataException(
              message + "  Processing will be terminated");
          }

          // Counts navPoint ancestors, excluding self: a top-level navPoint gets level 0 and one
          // nested inside it gets 1.
          var parents = navPoint.SelectAncestors("navPoint", namespaceManager.LookupNamespace("def"), false);
          var level = parents.Count;

          // Resolved against the NCX's own directory, so a part is found only when this gives the
          // same string as the part's OPF-based Filename.
          var navSource = System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(ncxPath),
            uri);
          var anchor = (string)null;

          // The fragment is split off after combining, e.g. "ch2.xhtml#s1" gives anchor "s1" and
          // the file path alone.
          var hPos = navSource.IndexOf('#');
          if (hPos >= 0) {
            anchor = navSource.Substring(hPos + 1);
            navSource = navSource.Substring(0, hPos);
          }

          var matchingPart =
            Parts.FirstOrDefault(p => p.Filename == navSource);
          // An entry with no matching part keeps index -1 rather than being dropped.
          int num = matchingPart != null ? Parts.IndexOf(matchingPart) : -1;
          tableOfContents.Add(new TableOfContentsEntry(level, navLabel, num, anchor));
        }
      } else {
        // Without an NCX, each part becomes a level-0 entry with its own label and no anchor.
        for (int i = 0; i < Parts.Count; i++) {
          tableOfContents.Add(new TableOfContentsEntry(0, Parts[i].Label, i, null));
        }
      }
      this.TableOfContents = tableOfContents;
    }

    /// <summary>
    /// Performs URL decoding on a URI string.
    /// </summary>
    /// <remarks>Spaces are removed from the decoded string.</remarks>
    public static string DecodeSrcOrHref(string src) {
      if (src == null) {
        return null;
      }
      // "Chapter%201.xhtml" decodes to "Chapter 1.xhtml" and then becomes "Chapter1.xhtml". Spine
      // and nav hrefs both pass through here, so they still compare equal.
      src = Uri.UnescapeDataString(src);
      if (src.IndexOf(" ") >= 0) {
        src = src.Replace(" ", "");
      }
      return src;
    }

    private void SetupPartsAndTableOfContentsEpub3(OpfData opf) {
      // Needs a manifest item whose properties attribute is exactly "nav"; First throws if none
      // exists.
      var tocItem = opf.items.First(e => (string)e.Attribute("properties") == "nav");
      var tocFilename = (string)tocItem.Attribute("href");
      tocFilename = DecodeSrcOrHref(tocFilename);
      var tocID = (string)tocItem.Attribute("id");

      // The nav document is read through the decrypted stream, with the gzip flag taken from its
      // extension.
      var contentsStream = ExtractDecryptedStream(opf.directory + "/" + tocFilename);

      var preparedXML = XmlHelper.PrepareXml(contentsStream);
      var doc = XDocument.Parse(preparedXML);
      var ns = doc.Root.Name.Namespace;
      var navs = doc.Descendants(ns + "nav");
      // Prefers the nav whose id equals the manifest item's id and otherwise falls back to the
      // first nav.
      var toc = navs.FirstOrDefault(e => (string)e.Attribute("id") == tocID);
      if (toc == null) {
        toc = navs.FirstOrDefault();
      }

      var navToc = new List<NavTocEntry>(64);
      // Flattens the nav tree into a depth-first list. Parts must be created before the table of
      // contents, because the table looks up indexes in Parts.
      ProcessNav(navToc, toc, 0);
      CreateParts(opf, navToc);
      CreateTableOfContents(opf, navToc);
    }

    /// <summary>
    /// Walks only the direct children of the nav. Headings become entries with no href, and ol
    /// lists are descended into at the same level.
    /// </summary>
    private void ProcessNav(List<NavTocEntry> navToc, XElement li, int level) {
      foreach (var element in li.Elements()) {
        var name = element.Name.LocalName.ToLower();
        if (name == "hgroup") {
          var childElement = element.Elements().FirstOrDefault();
          if (childElement != null) {
            var navElement =
              new NavTocEntry
            {
              level = level, href = null, label = childElement.Value ?? ""
            };
            navToc.Add(navElement);
          }
        } else if (name[0] == 'h' && char.IsDigit(name[1]) && name.Length == 2) {
          // Reached for element names of 'h' followed by a digit, such as h1 or h2.
          var navElement =
            new NavTocEntry { level = level, href = null, label = element.Value ?? "" };
          navToc.Add(navElement);
        } else if (name == "ol") {
          ProcessOl(navToc, element, level);
        }
      }
    }

    /// <summary>
    /// Adds one entry per span or a child of each li, and a nested ol raises the level by one, e.g.
    /// a link inside ol &gt; li &gt; ol gets level + 1.
    /// </summary>
    private void ProcessOl(
      List<NavTocEntry> navToc, XElement ol, int level) {
      foreach (XElement li in ol.Elements()) {
        var name = li.Name.LocalName.ToLower();
        if (name != "li") {
          continue;
        }
        foreach (var element in li.Elements()) {
          // Unlike the li check above, this name is not lowercased, so only lowercase span, a and
          // ol are recognised.
          name = element.Name.LocalName;
          if (name == "span") {
            // Uses the text of the whole li, including any nested list under it.
            var navElement =
              new NavTocEntry { level = level, href = null, label = li.Value ?? "" };
            navToc.Add(navElement);
          } else if (name == "a") {
            var navElement =
              new NavTocEntry
            {
              level = level, href = (string)element.Attribute("href"), label = element.Value ?? ""
            };
            navElement.href = DecodeSrcOrHref(navElement.href);
            navToc.Add(navElement);
          } else if (name == "ol") {
            // Nested entries are appended right after their parent's, which keeps the list in
            // document order.
            ProcessOl(navToc, element, level + 1);
          }
        }
      }
    }

    /// <summary>
    /// Creates one part per spine entry in spine order. The label is the text of the first nav link
    /// whose href equals the spine file name, or the file name itself.
    /// </summary>
    private void CreateParts(OpfData opf, List<NavTocEntry> navToc) {
      var parts = new List<EpubPart>();
      foreach (var idref in opf.spineFileNames) {
        string spineFileName = DecodeSrcOrHref(idref);
        // Entries with a null href decode to null and never match, and hrefs carrying a fragment
        // do not match either.
        var navEntry =
          navToc.FirstOrDefault(
            e => DecodeSrcOrHref(e.href) == spineFileName);
        string label = (navEntry == null) ? spineFileName : navEntry.label;
        var filename = System.IO.Path.Combine(opf.directory, spineFileName);
        parts.Add(new EpubPart(this, filename, label));
      }
      this.Parts = parts;
    }

    private void CreateTableOfContents(OpfData opf, List<NavTocEntry> navToc) {
      var tableOfContents = new BookLocationCollection<TableOfContentsEntry>();
      foreach (var navTocItem in navToc) {
        // Heading and span entries have no href, so they are left out of the table of contents.
        if (navTocItem.href == null) {
          continue;
        }
        // With directory "OEBPS" and href "text/ch2.xhtml#s1", this gives the OEBPS-relative file
        // path plus fragment "s1", which is matched against part file names.
        var navHref = System.IO.Path.Combine(opf.directory, navTocItem.href);
        string fragment = null;
        int hPos = navHref.IndexOf('#');
        if (hPos >= 0) {
          fragment = navHref.Substring(hPos + 1);
          navHref = navHref.Substring(0, hPos);
        }
        var matchingPart = Parts.FirstOrDefault(p => p.Filename == navHref);
        int partIndex = (matchingPart != null) ? Parts.IndexOf(matchingPart) : -1;
        tableOfContents.Add(
          new TableOfContentsEntry(navTocItem.level, navTocItem.label, partIndex, fragment));
      }
      this.TableOfContents = tableOfContents;
    }

    /// <summary>
    /// Returns null when access is disposed. Otherwise it reads the whole decrypted part as text,
    /// with decompression chosen from the extension.
    /// </summary>
    public string ExtractText(string partPath) {
      string text = null;

      if (!_documentAccess.IsDisposed) {
        using (var stream = _documentAccess.GetDecryptedStream(partPath, IsGZippedPriorToEncryption(partPath))) {
          using (var reader = new StreamReader(stream)) {
            text = reader.ReadToEnd();
          }
        }
      }

      return text;
    }

    public bool PartExists(string filename) {
      if (_documentAccess.IsDisposed) { return false; }
      return _documentAccess.PartExists(filename);
    }

    public Stream ExtractStream(string filename) {
      if (_documentAccess.IsDisposed) { return null; }
      return _documentAccess.GetStream(filename);
    }


    /// <summary>
    /// The gzip flag comes from the file extension through IsGZippedPriorToEncryption.
    /// </summary>
    public Stream ExtractDecryptedStream(string filename) {
      return ExtractDecryptedStream(filename, IsGZippedPriorToEncryption(filename));
    }

    protected Stream ExtractDecryptedStream(string filename, bool isCompressed) {
      if (_documentAccess.IsDisposed) { return null; }
      return _documentAccess.GetDecryptedStream(filename, isCompressed);
    }

    /// <summary>
    /// Reads the container, OPF and NCX through the plain stream, not the decrypted one. PrepareXml
    /// normalises the text before parsing, and null is returned when access is disposed.
    /// </summary>
    private XDocument ExtractDocument(string filename) {
      XDocument doc = null;

      if (!_documentAccess.IsDisposed) {
        using (var stream = ExtractStream(filename)) {
          var preparedXML = XmlHelper.PrepareXml(stream);
          doc = XDocument.Parse(preparedXML);
        }
      }

      return doc;
    }

    /// <summary>
    /// Only the listed text and font extensions return true. The listed media types and any other
    /// extension return false, e.g. "Text/CH1.XHTML" gives true and "Images/cover.JPG" gives false.
    /// </summary>
    public static bool IsGZippedPriorToEncryption(string partName) {
      partName = partName.ToLower();
      string ext = Path.GetExtension(partName);
      switch (ext) {
        case ".xml":
        case ".xhtml":
        case ".opf":
        case ".xpgt":
        case ".css":
        case ".html":
        case ".htm":
        case ".ncx":
        case ".ttf":
        case ".rtx":
          return true;
        case ".jpg":
        case ".gif":
        case ".png":
        case ".mobi":
        case ".mp4":
        case ".mp3":
          break;
      }
      return false;
    }

    /// <summary>
    /// One flattened nav entry. href is null for headings and span items and already URL-decoded
    /// for links.
    /// </summary>
    internal class NavTocEntry {
      public int level;
      public string href;
      public string label;
    }
  }
}
