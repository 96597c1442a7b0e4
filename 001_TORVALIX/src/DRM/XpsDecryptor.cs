/*
 * Decrypts the encrypted parts of an XPS package for one license and turns them into readable
 * streams and rendered pages. Each part is read whole from the package access object, decrypted in
 * memory by the decryptor the license store returns for the license, and gunzipped into a new
 * memory stream where needed. Page loading decrypts and decompresses the page XAML, lets the
 * package access object build the element tree, then walks the visual tree for image brushes and
 * gives them decrypted bitmaps. The image URI list is read from an encrypted map part and handed
 * back through a ref parameter so callers can reuse it across pages.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using ObvoRa;
using TORVALIX.Data.Documents.Access;
using System.Windows.Media.Imaging;
using TORVALIX.Data;
using System;

namespace TORVALIX.DRM
{
    internal class XpsDecryptor : DrmBase
    {
        public XpsDecryptor(XpsDocumentAccess xpsAccess, License license)
        {
            this.xpsAccess = xpsAccess;
            this.license = license;
        }

        ~XpsDecryptor()
        { }

        public Stream GetDecryptedFlow(string flowName)
        {
            // Flow parts are found under the document path plus the flow sub path, and they are
            // always treated as compressed.
            var decryptedStream = DecryptPart(this.xpsAccess.DocumentPath + FlowSubPath + flowName, true);
            return decryptedStream;
        }

        public Stream GetDecryptedStream(string partPath, bool isCompressed)
            {
                var decryptedStream = DecryptPart(partPath, isCompressed);
                return decryptedStream;
            }

        public FrameworkElement GetDecryptedPage(int pageIndex, ref List<string> imageUris)
        {
            var xamlStream = GetDecryptedPageXaml(pageIndex);
            var pagePath = this.xpsAccess.PagePaths[pageIndex];
            var fe = this.xpsAccess.LoadPage(pageIndex, xamlStream, new Uri(pagePath, UriKind.Relative));

            // If imageUris is null, DecryptImages loads the URI map and writes the list back, so
            // later pages that pass the same list skip that decryption.
            this.DecryptImages(fe, ref imageUris);

            return fe;
        }

        public Stream GetDecryptedPageXaml(int pageIndex)
        {
                var encryptedPagePath = CreateEncryptedPagePath(this.xpsAccess, pageIndex);
                using (var stream = this.xpsAccess.GetStream(encryptedPagePath))
                {
                    var plainXamlStream = DecryptXpsPackagePart(stream);
                    var decompressedXamlStream = plainXamlStream as Stream;

                // Page XAML is always gunzipped here, while DecryptPart decompresses only when
                // asked; the result is rewound so the page loader reads from the first byte.
                var decompressor = new GZipStream(plainXamlStream, CompressionMode.Decompress);
                        decompressedXamlStream = new MemoryStream();
                        CopyStream(decompressor, decompressedXamlStream);
                        decompressor.Close();
                        plainXamlStream.Close();
                        decompressedXamlStream.Position = 0;

                        return decompressedXamlStream;
                    }
        }

        protected Stream DecryptXpsPackagePart(Stream stream)
        {
            // The whole part is buffered into an array sized from stream.Length, so the stream
            // must report its length and be positioned at its start for the array to fill.
            var encryptedBytes = new byte[stream.Length];
            stream.CopyTo(new MemoryStream(encryptedBytes));

            // The decryptor is fetched from the license store singleton on every call, keyed by
            // this decryptor's license.
            var decryptor = LicenseStore.Instance.GetDecryptor(this.license);
            var decrypted = decryptor.DecryptBytes(encryptedBytes);

            return new MemoryStream(decrypted);
        }
       
        protected List<string> GetImageUris()
        {
            using (var stream = DecryptPart(this.xpsAccess.DocumentPath + UriMapSubPath, true))
            {
                var serializer = new XmlSerializer(typeof(List<string>));
                var uris = serializer.Deserialize(stream) as List<string>;
                return uris;
            }
        }

        protected void DecryptImages(FrameworkElement fe, ref List<string> imageUris)
        {
            // The set keeps a brush shared by several elements from being decrypted and assigned
            // more than once.
            var imgBrushes = new HashSet<ImageBrush>();
            this.CollectImageBrushes(fe, imgBrushes);

            if (imageUris == null)
                imageUris = this.GetImageUris();

            foreach (var imgBrush in imgBrushes)
            {
                // Each image brush carries its index into the URI list in its Grid.Row attached
                // property; a brush with row 3 loads imageUris[3] + ".bin", and a brush without
                // the property reads the default 0 and loads the first entry.
                var rowIndex = (int)imgBrush.GetValue(Grid.RowProperty);
                var imgPath = imageUris[rowIndex] + ".bin";
                using (var imgStream = this.xpsAccess.GetStream(imgPath))
                {
                    using (var decryptedStream = DecryptXpsPackagePart(imgStream))
                    {
                                // OnLoad caching reads the whole bitmap before the using block
                                // disposes the decrypted stream.
                                imgBrush.ImageSource = (ImageSource)BitmapFrame.Create(decryptedStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad); 
                }
            }
            }
        }

        /// <summary>
        /// The package part stream is disposed on return, and the returned memory stream belongs to
        /// the caller.
        /// </summary>
        protected Stream DecryptPart(string partPath, bool isCompressed)
            {
            using (var partStream = this.xpsAccess.GetStream(partPath))
                {
                    var decryptedStream = DecryptXpsPackagePart(partStream);

                    if (isCompressed)
                    {
                        var decompresseredStream = new GZipStream(decryptedStream, CompressionMode.Decompress);
                        var plainStream = new MemoryStream();
                    CopyStream(decompresseredStream, plainStream);
                        decompresseredStream.Close();
                        decryptedStream.Close();
                        // The decompressed copy replaces the decrypted stream and is rewound to
                        // position 0.
                        decryptedStream = plainStream;
                        decryptedStream.Position = 0;
                    }

                    return decryptedStream;
                }
            }

        /// <summary>
        /// Compares the first three bytes with the gzip magic 1F 8B and the deflate method byte 08,
        /// then seeks back to the start, so the stream must be seekable; a stream shorter than
        /// three bytes gives false.
        /// </summary>
        private bool IsGZippedStream(Stream stream)
        {
            var bytes = new byte[4];
            bool isGZippedStream = false;

            if (stream.Read(bytes, 0, 3) == 3)
            {
                isGZippedStream = (bytes[0] == 0x1F && bytes[1] == 0x8B && bytes[2] == 0x08);
            }

            stream.Seek(0, SeekOrigin.Begin);
            return isGZippedStream;
        }

        /// <summary>
        /// Brushes are taken from Brush children, from shape fills and opacity masks, and from
        /// control background, foreground and border brushes; recursion continues only through
        /// children that are neither shapes nor controls.
        /// </summary>
        protected void CollectImageBrushes(Visual visual, HashSet<ImageBrush> brushSet)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < childCount; i++)
            {
                var dependencyObject = VisualTreeHelper.GetChild(visual, i);

                if (dependencyObject is Brush)
                {
                    CollectImageBrush(dependencyObject as Brush, brushSet);
                }
                else if (dependencyObject is System.Windows.Shapes.Shape)
                {
                    var shape = dependencyObject as System.Windows.Shapes.Shape;
                    CollectImageBrush(shape.Fill, brushSet);
                    CollectImageBrush(shape.OpacityMask, brushSet);
                }
                else if (dependencyObject is Control)
                {
                    var control = dependencyObject as Control;
                    CollectImageBrush(control.Background, brushSet);
                    CollectImageBrush(control.Foreground, brushSet);
                    CollectImageBrush(control.BorderBrush, brushSet);
                }
                else if (dependencyObject is Visual)
                {
                    this.CollectImageBrushes(dependencyObject as Visual, brushSet);
                }
            }
        }

        /// <summary>
        /// Returns whether the brush was an image brush; null brushes and other brush types are
        /// ignored.
        /// </summary>
        private bool CollectImageBrush(Brush brush, HashSet<ImageBrush> brushSet)
        {
            var imgBrush = brush as ImageBrush;
            if (imgBrush == null)
                return false;

            if (!brushSet.Contains(imgBrush))
                brushSet.Add(imgBrush);

            return true;
        }

        /// <summary>
        /// The package access object supplies part streams, paths and the page loader, and the
        /// license selects the decryptor.
        /// </summary>
        private XpsDocumentAccess xpsAccess;
        private License license;
    }
}
