/*
 * Turns one XHTML part of an EPUB into a single HTML string for an Awesomium view that paginates
 * text with CSS columns. PrepareHtml extracts and decrypts the part and parses it. It then
 * rewrites the tree in a fixed order: head (inlined stylesheets, charset meta, script tags), body
 * (wrapped in column containers), audio and video (replaced by placeholder images), images, empty
 * anchors, and finally each visible text node wrapped in a styled span. One StylesheetHelper is
 * shared across these steps: it rewrites CSS, decides whether spans and divs get extra classes,
 * and recognises drop caps. Paths such as [RESOURCE]... are written as plain strings and not
 * resolved here.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Speech.Synthesis;
using System.Windows.Threading;

namespace TORVALIX.Data.Documents.Rendering.Epub
{
    public static class HtmlHelper
    {
        /// <summary>
        /// Gap in pixels between CSS columns; ProcessBody writes it into -webkit-column-gap beside
        /// a column width equal to the view width.
        /// </summary>
        public static int ColumnGap
        {
            get
            {
                return 50;
            }
        }

        /// <summary>
        /// Prepare a piece of HTML to be rendered by Awesomium. Embedded styling, scripts and images
        /// are extracted into the content stream. Paths to javascript comes in the form of 
        /// [RESOURCE]Javascript/jquery-1.6.1.min.js, and paths to images come in the form of [CONTENT]Resources/Images/001.png
        /// </summary>
        /// <param name="epubPart">Epub filename</param>
        /// <param name="stylesheetHelper">Stylesheet helper with shared properties</param>
        /// <param name="viewWidth">Window/frame width</param>
        /// <param name="viewHeight">Window/frame height</param>
        /// <param name="settings">Rendering settings</param>
        /// <returns> PageContent; Text with embedded styling, scripts and images</returns>
        public static string PrepareHtml(EpubPart epubPart, StylesheetHelper stylesheetHelper,
            int viewWidth, int viewHeight, FlowRenderingSettings settings)
        {
            string modifiedXml;
            XDocument xDoc;
            double fontScale;
            XElement body;
            string currentFolder;
            string fontStyle;
            string finalXml;

            // The order of the steps below matters: media placeholders are made before
            // ProcessImages, so they too lose width/height and get the max-size style, and text
            // spans are added last.
            using (Stream stream = epubPart.EpubFile.ExtractDecryptedStream(epubPart.Filename))
            {
                modifiedXml = XmlHelper.PrepareXml(stream);
                modifiedXml = ProcessRedundantNamespace(modifiedXml);
                // Whitespace is preserved so indentation text nodes survive;
                // PrepareTextDescendants recognises them (a newline followed by spaces) and leaves
                // them unwrapped.
                xDoc = XDocument.Parse(modifiedXml, LoadOptions.PreserveWhitespace);
                // Scale is 1.3 times the ratio to the default size: at the default size text is
                // 130%, and at double the default it is 260%.
                fontScale = 1.3 * settings.FontSize / FlowRenderingSettings.DefaultSettings.FontSize;

                ProcessHead(xDoc, epubPart, stylesheetHelper);
                // The returned element is the original body content, now a renamed div deep inside
                // the new wrapper; only it is passed to the text pass below, so head text is
                // untouched.
                body = ProcessBody(xDoc, viewWidth, viewHeight, settings, fontScale, stylesheetHelper);
                // Folder of the part inside the EPUB, e.g. OEBPS/Text for OEBPS/Text/ch1.xhtml,
                // used to make media paths relative to the part.
                currentFolder = Path.GetDirectoryName(epubPart.Filename);

                ProcessAudios(xDoc, currentFolder);
                ProcessVideos(xDoc, currentFolder);
                ProcessImages(xDoc);
                ProcessAnchors(xDoc);

                // With default font size and a line spacing of 1.5 this gives 'font-size: 130.0%;
                // line-height: 1.5em; ' (one decimal from F1).
                fontStyle = string.Format("font-size: {0:F1}%; line-height: {1}em; ", 100 * fontScale, settings.LineSpacing);
                // Foreground colour is written into text spans only when the background isn't
                // close to white; on white, text keeps whatever colour the page CSS or the inner
                // column div gives it.
                if (!Color.AreClose(settings.Background, Colors.White))
                    fontStyle += "color: " + settings.Foreground.ToHtmlColor() + "; ";

                PrepareTextDescendants(body, fontStyle, stylesheetHelper);

                // DisableFormatting keeps the preserved whitespace as it is instead of
                // re-indenting it.
                finalXml = xDoc.ToString(SaveOptions.DisableFormatting);
            }
            return finalXml;
        }

        /// <summary>
        /// Eliminate a redundant namespace defined inside the body element; this will stop 
        /// a single body containing a SVG element from being misinterpreted as a SVG paget
        /// </summary>
        /// <param name="xml">Xml elment</param>
        /// <returns>modified XML</returns>
        private static string ProcessRedundantNamespace(string xml)
        {
            // Only the exact attribute text with double quotes is matched; every occurrence is
            // removed, while a single-quoted or differently spaced declaration is left alone.
            var iStart = xml.IndexOf("xmlns:html=\"http://www.w3.org/1999/xhtml\"", 0, xml.Length - 1);
            if (iStart == -1)
                return xml;
            return xml.Replace("xmlns:html=\"http://www.w3.org/1999/xhtml\"", "");
        }

        private static void ProcessHead(XDocument xDoc, EpubPart epubPart,
            StylesheetHelper stylesheetHelper)
        {
            // New head, style, meta and script elements are created in the root's default
            // namespace, so they match the document's own elements.
            XNamespace ns = xDoc.Root.GetDefaultNamespace();
            var head = xDoc.Root.Element(ns + "head");
            if (head == null)
            {
                head = new XElement(ns + "head");
                XElement htmlElement = xDoc.Root;
                // If the root isn't html, its child html element gets the new head instead.
                if (htmlElement.Name.LocalName != "html")
                    htmlElement = xDoc.Root.Element(ns + "html");

                htmlElement.AddFirst(head);
            }

            XElement ensurePotentialString = null; //We should replace existing content-type element rather than add a new one.

            // Walks head's direct children in order; a stylesheet link is swapped in place for a
            // style element, so the inlined CSS keeps the link's position among the other styles.
            for (var childNode = head.FirstNode; childNode != null; childNode = childNode.NextNode)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    var childElement = childNode as XElement;
                    if (childElement != null)
                    {
                        var childName = childElement.Name.LocalName;
                        var txtContentType = (string)childElement.Attribute("http-equiv");
                        // The http-equiv match ignores case, so content-type also counts; if
                        // several match, the last one in head is the one updated.
                        if (childName == "meta" && "Content-Type".Equals(txtContentType, StringComparison.OrdinalIgnoreCase))
                            ensurePotentialString = childElement;
                        else if (childName == "style")
                        {                            
                            // Inline style blocks go through the shared helper, the same as linked
                            // sheets below.
                            childElement.Value = stylesheetHelper.ProcessCss(childElement.Value ?? "");
                        }
                        else if (childName == "link" && ((string)childElement.Attribute("rel") == "stylesheet"))
                        {
                            var href = (string)childElement.Attribute("href");
                            if (href != null)
                            {
                                // The href is decoded, then combined with the part's folder, e.g.
                                // ../Styles/main.css from OEBPS/Text/ch1.xhtml; the helper loads
                                // and processes that file from the EPUB. A stylesheet link without
                                // href stays as it is.
                                href = EpubFile.DecodeSrcOrHref(href);
                                var currentFolder = Path.GetDirectoryName(epubPart.Filename);
                                var fileName = Path.Combine(currentFolder, href);
                                var css = stylesheetHelper.GetProcessedStylesheet(fileName, epubPart.EpubFile);

                                var newNode = new XElement(ns + "style", new XText("\n" + css + "\n"));
                                childNode.ReplaceWith(newNode);
                                // The replaced link is detached, so its NextNode would end the
                                // loop; continuing from the new node keeps the walk going.
                                childNode = newNode;
                            }
                        }
                    }
                }
            }
            if (ensurePotentialString == null)
            {
                ensurePotentialString = new XElement(ns + "meta", new XAttribute("http-equiv", "Content-Type"));
                head.Add(ensurePotentialString);
            }
            // The charset is set to utf-8 on either the existing meta or the one just appended.
            ensurePotentialString.SetAttributeValue("content", "text/html; charset=utf-8");

            // Scripts are appended last in head, after all inlined styles.
            head.Add(CreateJsNode(ns, "[RESOURCE]Javascript/jquery-1.6.1.min.js"));            
            head.Add(CreateJsNode(ns, "[RESOURCE]Javascript/epub-helpers.js"));
        }

        private static XElement ProcessBody(XDocument xDoc, int viewWidth, int viewHeight,
            FlowRenderingSettings settings, double fontScale,
            StylesheetHelper stylesheetHelper)
        {
            // Rebuilds the body as three layers: a new body with hidden overflow, an inner div
            // with the column layout sized to the view, and the original body renamed to a div
            // with class ReclassedBody. For an 800x600 view the inner div gets height: 600px,
            // -webkit-column-width: 800px and -webkit-column-gap: 50px.
            XNamespace ns = xDoc.Root.Name.Namespace;
            var oldWrapperDiv = xDoc.Root.Element(ns + "body");
            var wrapperDiv = new XElement(ns + "body");
            // ReplaceWith detaches the original body with its attributes and children intact, so
            // it can be reused as the content div below.
            oldWrapperDiv.ReplaceWith(wrapperDiv);

            var body = oldWrapperDiv;
            body.Name = ns + "div";
            
            //Creating an inner element helps display the initial pages, which otherwise would result in blank pages
            //It may be caused by the column-gap and width together causing the column width to be too small
            //(when using inline styles importantly).
            var innerBody = new XElement(ns + "div");
            innerBody.AddFirst(body);

            oldWrapperDiv = wrapperDiv;
            // The new body holds the inner div, which holds the renamed original body.
            oldWrapperDiv.Add(innerBody);

            var innerStyle = (string)oldWrapperDiv.Attribute("style");
            // Any style on the new body is replaced; the original body's attributes stay on the
            // renamed div until they are overwritten below.
            oldWrapperDiv.SetAttributeValue("style", "overflow: hidden; border: 0; padding: 0; margin: 0;");

            // Falls back to the default font when settings has none; the CSS lists Palatino,
            // Georgia and Serif after it as fallbacks.
            var fontFamily = settings.Font != null ? settings.Font.Source : FlowRenderingSettings.DefaultSettings.Font.Source;

            //inner style
            var attributes = string.Format(
                "overflow: hidden; padding: 0; margin: 0; border: 0; " +
                "width: undefined; height: {0}px; -webkit-column-width: {1}px; " +
                "-webkit-column-gap: {2}px; font-family: {3},Palatino,Georgia,Serif; " +
                "ignore-me-line-height: {4}em; color: {5}; background-color: {7}; ",
                viewHeight, viewWidth, ColumnGap, fontFamily, settings.LineSpacing,
                settings.Foreground.ToHtmlColor(), 100 * fontScale,                
                settings.Background.ToHtmlColor()
                );
            // innerBody is newly created and has no style yet, so this sets the style rather than
            // appending to it.
            OverrideNodeCssAttributes(innerBody, attributes);

            //body style
            var newStyle = "padding: 0em 6em;; " +
                            "margin: 0; border: 0;";

            // The original body's class and style are overwritten, not merged.
            body.SetAttributeValue("class", "ReclassedBody");
            body.SetAttributeValue("style", newStyle);

            // Only descendants of the renamed body get the extra classes; the renamed body is not
            // its own descendant, so it never gets ReclassedDiv.
            if (stylesheetHelper.IsReclassedSpan)
            {
                ProcessReclassedElement(body, "span", "ReclassedSpan");
            }
            if (stylesheetHelper.IsReclassedDiv)
            {
                ProcessReclassedElement(body, "div", "ReclassedDiv");
            }

            return body;
        }

        private static void PrepareTextDescendants(XElement element, string fontStyle, StylesheetHelper stylesheetHelper)
        {
            // Recursively wraps each visible text node in a span carrying the font style, so size,
            // line height and, on non-white backgrounds, colour apply at the text level.
            for (var childNode = element.FirstNode; childNode != null; childNode = childNode.NextNode)
            {
                if (childNode.NodeType == XmlNodeType.Text)
                {
                    var childText = childNode as XText;
                    var text = childText.Value;
                    // A node counts as blank only if it is empty, or a newline followed by nothing
                    // but spaces: '\n    ' is skipped, while ' ' or '\t\n' get wrapped.
                    var isEmptyOrWhitespace = (text.Length == 0 || text[0] == '\n');
                    for (var i = 1; isEmptyOrWhitespace && i < text.Length; i++)
                        isEmptyOrWhitespace = (text[i] == ' ');
                    if (!isEmptyOrWhitespace)
                    {
                        var textStyle = fontStyle;
                        var stylizedParentNode = childNode.Parent;
                        var parentName = stylizedParentNode.Name.LocalName;
                        // For text directly inside em, i or b, the drop-cap check looks at the
                        // grandparent, so <span class=x><b>A</b></span> is treated like <span
                        // class=x>A</span>.
                        if (parentName == "em" || parentName == "i" || parentName == "b")
                        {
                            stylizedParentNode = stylizedParentNode.Parent;
                        }
                        //make subsequent span with same style act in paragraph mode
                        var lineText = childText.Value.Trim();
                        var parentSpan = stylizedParentNode as XElement;
                        if (parentSpan != null && parentSpan.Name.LocalName == "span")
                        {
                            var classValue = (string)parentSpan.Attribute("class");
                            // On a drop-cap match 'line-height' becomes 'ignore-this' in the
                            // style, e.g. 'line-height: 1.5em' turns into 'ignore-this: 1.5em', an
                            // unknown property that CSS ignores.
                            if (classValue!=null && stylesheetHelper.DropcapHelper.IsDropCapByClass(classValue, lineText))
                            {
                                //line-height causes offset issue in the span                          
                                textStyle = textStyle.Replace("line-height", "ignore-this");                                   
                            }
                        }
                        var newNode = new XElement(element.Name.Namespace + "span");
                        // The untrimmed text is kept, so spacing around words survives.
                        newNode.SetValue(text);
                        newNode.SetAttributeValue("style", textStyle);
                        childText.ReplaceWith(newNode);
                        childNode = newNode; //No point in dealing with child text nodes we just styled
                    }
                }
                else if (childNode.NodeType == XmlNodeType.Element)
                {
                    //Recursively Prepare children
                    PrepareTextDescendants(childNode as XElement, fontStyle, stylesheetHelper);
                }
            }
        }

        private static void ProcessReclassedElement(XElement body,
            string elementName, string defaultClassName)
        {
            // Prepends the class instead of replacing it, e.g. class='note' becomes 'ReclassedSpan
            // note', and no class becomes 'ReclassedSpan '.
            var elements = body.Descendants(body.Name.Namespace + elementName);
            foreach (var element in elements)
            {
                var existingClassName = (string)element.Attribute("class") ?? "";
                element.SetAttributeValue("class", defaultClassName + " " + existingClassName);
            }
        }

        private static void ProcessAudios(XDocument xDoc, string htmlDirectory)
        {
            XNamespace ns = xDoc.Root.GetDefaultNamespace();
 
            // ToArray takes a snapshot of the matches, because ReplaceWith changes the tree during
            // the loop.
            foreach (var audio in xDoc.Descendants(ns + "audio").ToArray())
            {
                // The source is the audio's src, else the first source child with a src, else
                // empty. It is joined to the part folder without resolving '..' and stored in alt
                // after the __AUDIO__: marker, beside a fixed audio icon.
                var src = (string)audio.Attribute("src")
                    ?? audio.Elements(ns + "source").Select(s => (string)s.Attribute("src")).FirstOrDefault(s => s != null)
                    ?? "";
                src = Path.Combine(htmlDirectory, src);
                audio.ReplaceWith(new XElement(ns + "img",
                    new XAttribute("src", "[RESOURCE]Images/audio.png"),
                    new XAttribute("alt", "__AUDIO__:" + src)));
            }
        }

        private static void ProcessVideos(XDocument xDoc, string htmlDirectory)
        {
            XNamespace ns = xDoc.Root.GetDefaultNamespace();

            foreach (var video in xDoc.Descendants(ns + "video").ToArray())
            {
                var poster = (string)video.Attribute("poster");
                var width = (string)video.Attribute("width");
                var height = (string)video.Attribute("height");
                var src = (string)video.Attribute("src")
                    ?? video.Elements(ns + "source").Select(s => (string)s.Attribute("src")).FirstOrDefault(s => s != null)
                    ?? "";
                src = Path.Combine(htmlDirectory, src);
                                
                // The video becomes an img that shows the poster if there is one; width and height
                // are copied over, but ProcessImages strips them again and leaves only the
                // max-size style.
                video.ReplaceWith(new XElement(ns + "img",
                    poster == null ? null : new XAttribute("src",poster),
                    new XAttribute("alt", "__VIDEO__:" + src),
                    string.IsNullOrEmpty(width) ? null : new XAttribute("width", width),
                    string.IsNullOrEmpty(height) ? null : new XAttribute("height", height)));

            }
        }

        private static void ProcessImages(XDocument xDoc)
        {
            XNamespace ns = xDoc.Root.GetDefaultNamespace();

            // This also reaches the audio and video placeholder images made earlier.
            foreach (var img in xDoc.Descendants(ns + "img"))
            {
                //Strip width and height attributes                
                img.ReplaceAttributes(img.Attributes().Where(a => a.Name != "width" && a.Name != "height"));
                // The caps are appended after any existing inline style, so the 98% values win
                // over an earlier max-width or max-height there.
                OverrideNodeCssAttributes(img, "max-width: 98%; max-height: 98%; ");
            }
        }

        private static void ProcessTables(XDocument xDoc)
        {
            XNamespace ns = xDoc.Root.Name.Namespace; //Name property has namespace since its an element
            foreach (var table in xDoc.Descendants(ns + "table"))
            {
                //Add a max width for all tables, to enable text wrapping
                var style = (string)table.Attribute("style") ?? "";
                // Example: 'width: 800px' becomes 'max-width: 95%; width: 800px; table-layout:
                // fixed; word-wrap: break-word'; the table's own max-width can override the
                // prefix, but nothing before the suffix can override it.
                style = "max-width: 95%; " + style
                    + "; table-layout: fixed; word-wrap: break-word"; //prevent overflow 
                table.SetAttributeValue("style", style);
            }
        }

        private static void ProcessAnchors(XDocument xDoc)
        {
            XNamespace ns = xDoc.Root.GetDefaultNamespace();
            // IsEmpty is true only for an a element with no content, written as <a/>; setting an
            // empty value makes it serialise as <a></a>.
            foreach (var anchor in xDoc.Descendants(ns + "a"))
            {
                //Links with no text messes up following text rendering ( links A with linked text subsequently
                //interact badly with a following empty link)
                if (anchor.IsEmpty)
                    anchor.SetValue("");                
            }
        }

        private static XElement CreateJsNode(XNamespace ns, string src)
        {
            return new XElement(ns + "script",
                new XAttribute("type", "text/javascript"),
                new XAttribute("src", src),
                new XText("") //IMPORTANT: if you use a self-closing tag, Awesomium will treat it as an open tag.
                );
        }

        //Careful not to blanket-apply to every single node in the tree
        private static void OverrideNodeCssAttributes(XElement node, string attributes)
        {
            // Appends with '; ' so existing declarations come first and the new ones override them
            // for the same property, e.g. 'width: 10px' becomes 'width: 10px; max-width: 98%;
            // max-height: 98%; '.
            var styleAttribute = node.Attribute("style");
            if (styleAttribute == null)
                node.SetAttributeValue("style", attributes);
            else styleAttribute.SetValue(styleAttribute.Value + "; " + attributes);
        }

        private static bool IsSingleSvgPage(XDocument xDoc)
        {
            // Only svg elements in the SVG namespace count, anywhere under the root; the check
            // stops at the first match.
            XNamespace ns = "http://www.w3.org/2000/svg";

            var svgElements = xDoc.Root.Descendants(ns + "svg");
            var enumerator = svgElements.GetEnumerator();
            var hasMoveNext = enumerator.MoveNext();
            return hasMoveNext;
        }

        private static string ProcessSingleSvgPage(XDocument xDoc, int viewWidth, int viewHeight)
        {
            ProcessSingleSvgPageHead(xDoc);

            // SaveOptions.None indents the output, unlike the unformatted string PrepareHtml
            // returns.
            return xDoc.ToString(SaveOptions.None);
        }

        private static void ProcessSingleSvgPageHead(XDocument xDoc)
        {
            // Same head setup as ProcessHead, but without inlining stylesheets or rewriting style
            // blocks, and here the Content-Type match is case-sensitive.
            XNamespace ns = xDoc.Root.Name.Namespace;
            var head = xDoc.Root.Element(ns + "head");
            if (head == null)
            {
                head = new XElement(ns + "head");
                XElement htmlElement = xDoc.Root;
                if (htmlElement.Name.LocalName != "html")
                    htmlElement = xDoc.Root.Element(ns + "html");

                htmlElement.AddFirst(head);
            }

            XElement ensurePotentialString = null; //We should replace existing content-type element rather than add a new one.

            for (var childNode = head.FirstNode; childNode != null; childNode = childNode.NextNode)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    var childElement = childNode as XElement;
                    if (childElement != null)
                    {
                        var childName = childElement.Name.LocalName;
                        if (childName == "meta" && (string)childElement.Attribute("http-equiv") == "Content-Type")
                            ensurePotentialString = childElement;
                        if (childName == "meta" && ((string)childElement.Attribute("name") == "viewport"))
                        {
                            // int.Parse throws FormatException if a width or height attribute
                            // isn't an integer; a missing attribute reads as 0.
                            var width = int.Parse((string)childElement.Attribute("width") ?? "0");
                            var height = int.Parse((string)childElement.Attribute("height") ?? "0");
                        }
                    }
                }
            }
            if (ensurePotentialString == null)
            {
                ensurePotentialString = new XElement(ns + "meta", new XAttribute("http-equiv", "Content-Type"));
                head.Add(ensurePotentialString);
            }
            // Same utf-8 charset and script tags as the column-paginated path.
            ensurePotentialString.SetAttributeValue("content", "text/html; charset=utf-8");            
            
            head.Add(CreateJsNode(ns, "[RESOURCE]Javascript/jquery-1.6.1.min.js"));
            head.Add(CreateJsNode(ns, "[RESOURCE]Javascript/epub-helpers.js"));
        }
    }
}    
