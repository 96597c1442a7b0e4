/*
 * Holds one catalog title: an Id, the Title text, a Type meant to be TextTitle or ImageTitle, and
 * an ImageSize; nothing enforces the Type values.
 */
using System;
using System.Drawing.Imaging;

namespace TORVALIX.Globalization
{
    public class CatalogTitle
    {
        public const string TextTitle = "Text";
        public const string ImageTitle = "Image";
        public string Id;
        public string Type; // "Text" or "Image"
        public System.Drawing.Size ImageSize;
        public string Title;
    }
}
