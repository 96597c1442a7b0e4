/*
 * An AttachmentInfo that also carries an Image string. Clone builds a new instance with the same
 * Image, Data and Type values.
 */
namespace TORVALIX.Data.Documents.Settings
{
    public class ImageAttachment: AttachmentInfo
    {
        public string Image { get; set; }

        public ImageAttachment Clone()
        {
            ImageAttachment cloned = new ImageAttachment();

            cloned.Image = this.Image;
            cloned.Data = this.Data;
            cloned.Type = this.Type;

            return cloned;
        }
    }
}
