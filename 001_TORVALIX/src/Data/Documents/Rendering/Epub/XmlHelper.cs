using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace TORVALIX.Data.Documents.Rendering.Epub {
  /// <summary>
  /// Utilities to prepare XML for consumption by Awesomium.
  /// </summary>
  public static class XmlHelper {
    private static readonly Regex xmlVersionRegex = new Regex(
      @"\<\?xml\s+version=""1.1""",
      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex docTypeRegex = new Regex(
      @"<!DOCTYPE[^>]*(<!ATTLIST[^>]*>)[^>]*>",
      RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static readonly Regex textEntityRegex = new Regex(
      @"\&[a-z][a-z0-9]*\;",
      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// The whole stream is read, and the reader disposes it. Only the first 100 characters are
    /// searched for the version and DOCTYPE, and each is replaced at most once.
    /// </summary>
    public static string PrepareXml(Stream stream) {
      using (var sr = new StreamReader(stream)) {
        var xml = sr.ReadToEnd();
        var headerLength = Math.Min(100, xml.Length);
        if (xml.IndexOf(@"version=""1.1""", 0, headerLength) != -1) {
          // System.Xml parses only XML 1.0, so a 1.1 declaration is relabelled.
          xml = xmlVersionRegex.Replace(xml, @"<?xml version=""1.0""", 1);
        }

        if (xml.IndexOf(@"DOCTYPE", 0, headerLength) != -1) {
          // Only a DOCTYPE containing an ATTLIST declaration is removed. A plain DOCTYPE stays.
          xml = docTypeRegex.Replace(xml, String.Empty, 1);
        }

        // Named entities other than the five XML ones are undefined without a DTD, so they are
        // turned into text here. Numeric forms like &#160; do not match and are left to the
        // parser.
        xml = textEntityRegex.Replace(xml, ReplaceTextEntity);
        return xml;
      }
    }

    private static string ReplaceTextEntity(Match match) {
      var textValue = match.Value;
      switch (textValue) {
        case "&amp;": return match.Value;
        case "&apos;": return match.Value;
        case "&gt;": return match.Value;
        case "&lt;": return match.Value;
        case "&quot;": return match.Value;
      }
      var s = HttpUtility.HtmlDecode(textValue);
      // HtmlDecode leaves unknown names unchanged. These become a space, except &num;. Example:
      // &nbsp; gives U+00A0, &foo; gives " ".
      if (s == textValue) {
        switch (textValue) {
          case "&num;": return "#";
        }
        return " ";
      }
      if (s.Length == 0) {
        return String.Empty;
      }
      return s;
    }
  }
}
