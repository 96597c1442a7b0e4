using System.IO;
using System.Text;
using System.Xml.Linq;
using TORVALIX.Data.Documents.Rendering.Epub;
using Xunit;

namespace Midezo.Tests.Reading
{
    /// <summary>
    /// The CSS and XML rewriting that prepares EPUB parts for the web view.
    /// </summary>
    public class EpubStylesheetTests
    {
        [Fact]
        public void BookCssIsRewrittenForTheReclassedBodyAndColumns()
        {
            var helper = new StylesheetHelper();
            var css = helper.ProcessStylesheet("OEBPS/book.css",
                "/* chapter { } */ body { color: #123456; line-height: 1.5em }\n" +
                "span { font-size: 2em }\n" +
                "h1 { page-break-before: always; column-count: 2 }");

            Assert.DoesNotContain("chapter", css);
            Assert.Contains(".ReclassedBody { color: #123456; line-height: 1.5em }", css);
            Assert.Contains(".ReclassedSpan { font-size: 2em }", css);
            Assert.True(helper.IsReclassedSpan);
            Assert.False(helper.IsReclassedDiv);
            Assert.Contains("-webkit-column-break-before: always; column-count: 2", css);
        }

        [Fact]
        public void FontFacesOfUnusableFamiliesAreDroppedOthersKept()
        {
            var css = new StylesheetHelper().ProcessCss(
                "@font-face { font-family: \"Charis SIL\"; src: url(c.ttf) }\n" +
                "@font-face { font-family: Lora; src: url(l.ttf) }");

            Assert.DoesNotContain("Charis", css);
            Assert.Contains("font-family: Lora", css);
        }

        [Fact]
        public void AdobePageTemplateBecomesContentPaddingWithDefaultsForMissingMargins()
        {
            var xpgt = "<ade:template xmlns:ade=\"http://ns.adobe.com/2006/ade\" xmlns:fo=\"http://www.w3.org/1999/XSL/Format\">" +
                "<fo:layout-master-set><fo:simple-page-master master-name=\"single_column\">" +
                "<fo:region-body margin-top=\"2em\" margin-left=\"3em\"/></fo:simple-page-master></fo:layout-master-set></ade:template>";

            var css = new StylesheetHelper().ProcessStylesheet("OEBPS/page-template.xpgt", xpgt);

            Assert.Equal(".contentPadding {padding: 2em 1em 1em 3em;}", css);
        }

        [Fact]
        public void DropCapsAreFoundByClassAndText()
        {
            var dropCaps = new DropCapHelper();
            Assert.True(dropCaps.IsDropCapByClass("chapter-DropCap", "T"));
            Assert.True(dropCaps.IsDropCapByClass("char-style-override-3", "\u201CW"));
            Assert.False(dropCaps.IsDropCapByClass("char-style-override-3", "The"));
        }

        [Fact]
        public void PrepareXmlMakesPartsParseableWithoutTheirDtd()
        {
            var xhtml = "<?xml version=\"1.1\"?><!DOCTYPE html [<!ATTLIST p a CDATA #IMPLIED>]>" +
                "<html><body><p>a&nbsp;b &amp; c&hellip;&foo;&num;1</p></body></html>";

            var xml = XmlHelper.PrepareXml(new MemoryStream(Encoding.UTF8.GetBytes(xhtml)));

            Assert.StartsWith("<?xml version=\"1.0\"?><html>", xml);
            Assert.Equal("a\u00A0b & c\u2026 #1", XDocument.Parse(xml).Root.Value);
        }
    }
}
