/*
 * An AttachmentInfo that also carries a Link string. Clone builds a new instance with the same
 * Link, Data and Type values.
 */
namespace TORVALIX.Data.Documents.Settings
{
    public class LinkAttachment: AttachmentInfo
    {
        public string Link { get; set; }

        public LinkAttachment Clone()
        {
            LinkAttachment cloned = new LinkAttachment();

            cloned.Link = this.Link;
            cloned.Data = this.Data;
            cloned.Type = this.Type;

            return cloned;
        }
    }
}
