/*
 * Rewrites EPUB stylesheets before they are rendered and caches the result per part path. CSS goes
 * through three passes: comments are removed, then rules are rewritten, then page-break-
 * properties become -webkit-column-break-. An Adobe page template is turned into a single
 * contentPadding class. Rewriting span, div and body rules into classes sets flags that other code
 * can read. HasPageBreak searches the cached CSS for a class rule, so it only sees stylesheets
 * processed before it is called. DropCapHelper decides from a class name, text or position whether
 * a span is a drop cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using TORVALIX.Data.Documents.Access;

namespace TORVALIX.Data.Documents.Rendering.Epub {
  /// <summary>
  /// Epub stylesheet (css and xpgt) utility.  Includes some hacks to fix broken or less than ideal stylesheets
  /// </summary>
  public class StylesheetHelper {
    /// <summary>
    /// Class names that replace bare span, div and body selectors, so those rules apply only where
    /// these classes are set.
    /// </summary>
    public const string ReclassedBody = "ReclassedBody";
    public const string ReclassedDiv = "ReclassedDiv";
    public const string ReclassedSpan = "ReclassedSpan";
    public const string ContentPaddingClass = "contentPadding";
    /// <summary>
    /// Padding used when a page template gives no usable single_column margins or fails to parse.
    /// </summary>
    public const string DefaultContentPadding = "padding: 0em 6em;";

    /// <summary>
    /// emit drop cap info 
    /// </summary>
    public DropCapHelper DropcapHelper = new DropCapHelper();

    /// <summary>
    /// set to true required to handle tags that are of type "div.tagname"
    /// </summary>
    public bool IsReclassedDiv;

    /// <summary>
    /// set to true when required to handle tags that are of form "span.tagname"
    /// </summary>
    public bool IsReclassedSpan;

    /// <summary>
    /// processed stylesheets, keyed by the stylesheet part path
    /// </summary>
    private readonly Dictionary<string, string> processedStylesheets = new Dictionary<string, string>(4);

    /// <summary>
    /// Caches the first matching rule text per class name, or "" when none was found, for
    /// HasPageBreak.
    /// </summary>
    private readonly Dictionary<string, string> styleClasses = new Dictionary<string, string>(10);

    /// <summary>
    /// Created lazily on first use and shared by all instances. fontFamilyRegex is created together
    /// with cssRuleRegex, which IsBadFontFamily depends on.
    /// </summary>
    private static Regex removeCommentsRegex;
    private static Regex cssRuleRegex;
    private static Regex fontFamilyRegex;
    /// <summary>
    /// Matched as substrings of the font-family value, so "Gentium Plus" counts as bad.
    /// </summary>
    private static string[] badFontFamilies = new[] { "Charis", "Gentium", "ArialUni" };

    /// <summary>
    /// A cache hit returns the stored text without reading the part again. A miss reads it through
    /// the EpubFile and stores the processed result.
    /// </summary>
    public string GetProcessedStylesheet(string styleSheetPartPath, EpubFile epubFile) {
      if (processedStylesheets.ContainsKey(styleSheetPartPath)) {
        return processedStylesheets[styleSheetPartPath];
      }

      string stylesheet = epubFile.ExtractText(styleSheetPartPath);
      stylesheet = ProcessStylesheet(styleSheetPartPath, stylesheet);

      return stylesheet;
    }

    public string ProcessStylesheet(string stylesheetPartPath, string stylesheet) {
      if (stylesheetPartPath.EndsWith(".css")) {
        stylesheet = ProcessCss(stylesheet);
      }

      if (stylesheetPartPath.EndsWith(".xpgt")) {
        stylesheet = ProcessAdobePageTemplate(stylesheet);
      }

      // Add rejects a key that is already present. GetProcessedStylesheet checks the cache first,
      // so through it each path is added once.
      processedStylesheets.Add(stylesheetPartPath, stylesheet);
      return stylesheet;
    }

    /// <summary>
    /// some stylesheets declare pagebreaks in them which causes the page to always open on a left page
    /// or a right page, this method checks the processed css stylesheets for those conditions
    /// </summary>
    /// <remarks>
    /// <para>example of a class that causes this issue
    /// .lin 
    /// {page-break-before: always;} 
    /// </para>
    /// </remarks>
    public bool HasPageBreak(string className) {
      string style = "";
      if (!styleClasses.ContainsKey(className)) {
        foreach (var kvp in processedStylesheets) {
          if (kvp.Key.EndsWith(".css")) {
            // Matches ".name { … }" and takes the first match from the first .css entry found
            // during enumeration.
            var classStyleRegex = new Regex(@"\." + Regex.Escape(className) + @"\s*\{\s*([^}]*)\s*}");
            var matches = classStyleRegex.Matches(kvp.Value);
            if (matches.Count > 0) {
              style = matches[0].Value;
              break;
            }
          }
        }
        styleClasses[className] = style;
      } else {
        style = styleClasses[className];
      }
      // Looks for the rewritten form, because ProcessPageBreak has already replaced page-break-.
      // For example, ".lin {page-break-before: always;}" is stored as ".lin
      // {-webkit-column-break-before: always;}", which gives true.
      return style.IndexOf("-webkit-column-break-") != -1;
    }

    private string ProcessAdobePageTemplate(string xpgt) {
      string contentMargin = DefaultContentPadding;

      try {
        // The declaration is prepended so the template text parses as an XML document.
        xpgt = "<?xml version=\"1.0\"?>" + xpgt;
        var doc = XDocument.Parse(xpgt);
        var fo = doc.Root.GetNamespaceOfPrefix("fo");
        var simplePageMasters = doc.Root.Descendants(fo + "simple-page-master");
        foreach (var simplePageMaster in simplePageMasters) {
          string masterName = (string)simplePageMaster.Attribute("master-name");
          // Only single_column masters are used. When there are several, the last one with a
          // region-body wins.
          if (masterName != "single_column") {
            continue;
          }

          var regionBody = simplePageMaster.Element(fo + "region-body");
          if (regionBody == null) {
            continue;
          }

          // An attribute-less region-body makes the margins come from the simple-page-master
          // itself.
          if (!regionBody.HasAttributes) {
            regionBody = simplePageMaster;
          }

          const string zero = "1em";
          string marginLeft = (string)regionBody.Attribute("margin-left") ?? zero;
          string marginTop = (string)regionBody.Attribute("margin-top") ?? zero;
          string marginBottom = (string)regionBody.Attribute("margin-bottom") ?? zero;
          string marginRight = (string)regionBody.Attribute("margin-right") ?? zero;
          // margin-top="2em" with no other margins gives "padding: 2em 1em 1em 1em;".
          contentMargin = string.Format(
            "padding: {0} {1} {2} {3};",
            marginTop, marginRight, marginBottom, marginLeft);
        }
      }
      catch {
      }

      // Any parse or lookup exception leaves DefaultContentPadding in place.
      return "." + ContentPaddingClass + " {" + contentMargin + "}";
    }

    /// <summary>
    /// remove comments, rewrite selected rules and replace page-break- 
    /// properties with -webkit-column-break-
    /// </summary>
    /// <returns>the updated Css content</returns>
    public string ProcessCss(string css) {
      // Comments are removed first, so braces inside them cannot break rule matching. Page breaks
      // are replaced last, across the whole text, selectors included.
      css = ProcessRemoveComments(css);
      css = ProcessCssRules(css);
      css = ProcessPageBreak(css);

      return css;
    }
    
    private string ProcessRemoveComments(string css) {
      if (removeCommentsRegex == null) {
        removeCommentsRegex = new Regex(@"/\*[\w\W]*?\*/", RegexOptions.Compiled);
      }

      css = removeCommentsRegex.Replace(
        css,
        match => {
          return "";
        });

      return css;
    }

    private string ProcessCssRules(string css) {
      if (cssRuleRegex == null) {
        // The selector is an at-rule name, "*", or any text without '{' or ';'. The declarations
        // are everything up to the first '}', and leading whitespace is part of the match.
        cssRuleRegex = new Regex(@"\s*(?<Selector>@[a-z\-]*|\*|[^{;]*?)\s*\{(?<Declarations>[^}]*)\}", RegexOptions.Compiled);
        fontFamilyRegex = new Regex(@"font-family\s*:\s*(?<FontFamily>[^;}]+)\s*", RegexOptions.Compiled);
      }
      
      // Each rule is replaced by whatever UpdateCssRule returns for it.
      css = cssRuleRegex.Replace(css, UpdateCssRule);

      return css;
    }

    /// <summary>
    /// Selectors are compared exactly, so "div" is reclassed but "div p" or "div, p" is not.
    /// </summary>
    private string UpdateCssRule(Match ruleMatch) {
      var selector = ruleMatch.Groups["Selector"].Value;
      var declarations = ruleMatch.Groups["Declarations"].Value;

      // Removing a @font-face rule that uses a listed font drops that font for the whole book.
      if (selector == "@font-face" && IsBadFontFamily(declarations)) {
        return "";
      }
      
      // The set flag records that span rules were moved to the ReclassedSpan class.
      if (selector == "span") {
        IsReclassedSpan = true;
        var newSelectorSpan = "\n." + ReclassedSpan + " {" + declarations + "}";
        return newSelectorSpan;

      }
      if (selector == "div") {
        IsReclassedDiv = true;
        var newSelectorDiv = "\n." + ReclassedDiv + " {" + declarations + "}";
        return newSelectorDiv;
      }
      
      // body rules are reclassed like span and div, but no flag is set.
      if (selector == "body") {
        var newSelectorBody = "\n." + ReclassedBody + " {" + declarations + "}";
        return newSelectorBody;
      }

      string extra = null;
      // A non-null result rebuilds the rule from the selector and the fixed declarations, with any
      // extra rule appended after it.
      var fixedDeclarations = FixStyleProgramaticallyInsteadOfHandEditigBook(selector, declarations, ref extra);
      if (fixedDeclarations != null) {
        var updatedRule = selector + " {\n" + fixedDeclarations + "}";
        if (extra != null) {
          updatedRule += '\n' + extra + '\n';
        }
        return updatedRule;
      }

      // Unchanged rules keep their original text, including the leading whitespace.
      return ruleMatch.Value;
    }

    private string FixStyleProgramaticallyInsteadOfHandEditigBook(
      string selector, string declarations, ref string extra
    ) {
      string newDeclarations = null;

      // Here "margin-top: -4em" becomes "margin-top: -3.5em", and only for p.center01.
      if (selector.StartsWith("p.") && (selector == "p.center01")) {
        newDeclarations = declarations.Replace(
          "margin-top: -4em",
          "margin-top: -3.5em"
        );
      }

      // Applies to .calibre selectors ending in 14 or 18 with decimal list style. It removes
      // "padding-left: 0" and appends a .calibre16 colour rule.
      if (selector.StartsWith(".calibre")) {
        if (selector.EndsWith("14") || selector.EndsWith("18")) {
          if (declarations.Contains("list-style-type: decimal")) {
            newDeclarations = declarations.Replace(
              "padding-left: 0",
              ""
            );
            extra = ".calibre16 { color: inherit; }";
          }
        }
      }

      return newDeclarations;
    }

    /// <summary>
    /// With no font-family in the declarations, the group value is empty and no listed name
    /// matches.
    /// </summary>
    private bool IsBadFontFamily(string declarations) {
      var fontMatch = fontFamilyRegex.Match(declarations);
      if (fontMatch != null) {
        var fontFamily = fontMatch.Groups["FontFamily"].Value;
        foreach (var badFontFamily in badFontFamilies) {
          if (fontFamily.Contains(badFontFamily)) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// A plain text replacement, so it also rewrites any selector or value that contains
    /// "page-break-".
    /// </summary>
    private string ProcessPageBreak(string css) {
      return css.Replace("page-break-", "-webkit-column-break-");
    }
  }

  public class DropCapHelper {

    /// <summary>
    /// Most tests use the lowercased name, but "DC" is compared as written: "DC" gives true and
    /// "dc" gives false. char-style-override classes also need the text test.
    /// </summary>
    public bool IsDropCapByClass(string className, string text) {
      var s = className.ToLower(); // for case-incensitive match
      if (s.Contains("dropcap")) { return true; }
      if (s.Contains("initial-cap")) { return true; }
      if (s.Contains("drop-cap")) { return true; }
      if (s.StartsWith("dcap")) { return true; }
      if (s.StartsWith("char-style-override") && IsDropCapByText(text)) { return true; }
      if (className == "DC") { return true; }
      if (s == "firstletter") { return true; }
      if (s == "drop") { return true; }
      return false;
    }

    /// <summary>
    /// return true if matches conditions
    /// a single character that is upper case
    /// a puncuation followed by a a character that is in upper case
    /// </summary>
    public bool IsDropCapByText(string text) {
      // "A" and "(A" give true after trimming, while "Ab" and "a" give false.
      text = text.Trim();
      if (text.Length == 1 && char.IsUpper(text[0])) {
        return true;
      }
      if ((text.Length == 2) &&
        char.IsPunctuation(text[0]) &&
        char.IsUpper(text[1])) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// True only when the span is the first child of a p or div, apart from one leading
    /// whitespace-only text node. For example, &lt;p&gt; &lt;span&gt; gives true and &lt;p&gt;Hi
    /// &lt;span&gt; gives false.
    /// </summary>
    public bool IsDropCapByParent(XElement span) {
      var parent = span.Parent;
      if (parent == null) { return false; }

      var elmName = parent.Name.LocalName;
      if (elmName != "p" && elmName != "div") { return false; }

      var textNode = parent.FirstNode;
      // Only one leading text node is skipped, and only if it is blank.
      if (textNode.NodeType == XmlNodeType.Text) {
        var xtext = textNode as XText;
        var text = xtext.Value;
        if (text.Trim() != String.Empty) { return false; }
        textNode = textNode.NextNode;
      }
      if (textNode != null && (textNode == span)) {
        return true;
      }
      return false;
    }
  }
}
