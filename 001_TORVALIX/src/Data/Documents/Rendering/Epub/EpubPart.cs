/*
 * Holds one part of an EPUB: the EpubFile it comes from, its filename inside that file, and a
 * label, all set only by the constructor.
 */
namespace TORVALIX.Data.Documents.Rendering.Epub
{
    public class EpubPart
    {
        public EpubPart(EpubFile epubFile, string filename, string label)
        {
            EpubFile = epubFile;
            Filename = filename;
            Label = label;
        }

        public EpubFile EpubFile { get; private set; }
        public string Filename { get; private set; }
        public string Label { get; private set; }
    }
}
