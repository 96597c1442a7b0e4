/*
 * Rewrites an XPS package so that its embedded raster images take less space. Compress walks each
 * part of the source package once: PNG, JPEG and TIFF parts are downscaled and re-encoded as JPEG
 * or PNG, fixed-page markup is held back, and any other part is copied unchanged. The held-back
 * pages are written last, after each old image file name in them has been replaced by its new one.
 * Progress is reported once per re-encoded image, and OnComplete fires after both documents are
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Packaging;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Windows;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace TORVALIX.IO.Compression
{
    public class XPSCompressor
    {
        public delegate void UpdateProgressHandler(int count);
        public event UpdateProgressHandler OnProgressUpdate;

        public delegate void StopProgressHandler();
        public event StopProgressHandler OnComplete;


        private string sourceFilePath;
        private string outFilePath;

        public XPSCompressor(string sourceFilePath, string outFilePath)
        {
            this.sourceFilePath = sourceFilePath;
            this.outFilePath = outFilePath;
        }

        /// <summary>
        /// Sums the image resources of each fixed page across all fixed documents in the source,
        /// opening and closing the document itself; a caller can use it as the total for the counts
        /// passed to OnProgressUpdate.
        /// </summary>
        public int GetImageCount()
        {
            int count = 0;
            XpsDocument xpsDocument = new XpsDocument(this.sourceFilePath, FileAccess.Read);
            IXpsFixedDocumentSequenceReader xpsDocumentSequence = xpsDocument.FixedDocumentSequenceReader;
            foreach (IXpsFixedDocumentReader xpsDocument2 in xpsDocumentSequence.FixedDocuments)
            {
                foreach (IXpsFixedPageReader xpsPage in xpsDocument2.FixedPages)
                {
                    count += xpsPage.Images.Count;
                }
            }
            xpsDocument.Close();

            return count;
        }

        /// <summary>
        /// quality is used twice: to derive the scale factor and as the JPEG quality of a trial
        /// encoding whose size decides the output format. A quality of 0 makes the integer division
        /// throw DivideByZeroException.
        /// </summary>
        public void Compress(int quality)
        {
            XpsDocument sourceXpsDocument = new XpsDocument(this.sourceFilePath, FileAccess.Read, CompressionOption.Maximum);
            // XpsDocument registers its package in PackageStore under its Uri, so the underlying
            // Package can be fetched to enumerate and create raw parts.
            Package sourcePackage = PackageStore.GetPackage(sourceXpsDocument.Uri);

            string destPath = this.outFilePath;

            // Deleting any earlier output lets the ReadWrite XpsDocument start from an empty
            // package, so the CreatePart calls below meet no existing part names.
            if (File.Exists(destPath))
            {
                File.Delete(destPath);
            }

            XpsDocument outXpsDocument = new XpsDocument(destPath, FileAccess.ReadWrite);
            Package destPackage = PackageStore.GetPackage(outXpsDocument.Uri);

            // imageMapping links each original image URI to the URI it was written under. fpages
            // keeps each page's markup, because that markup can only be rewritten once every
            // mapping is known.
            StringDictionary imageMapping = new StringDictionary();
            Dictionary<PackagePart, string> fpages = new Dictionary<PackagePart, string>();


            int count = 0;

            foreach (PackagePart part in sourcePackage.GetParts())
            {
                Console.WriteLine("{0} \t{1}", part.Uri, part.ContentType);

                // The switch uses the lower-cased extension of the part URI, so .PNG and .png are
                // treated alike, while .jpeg or .tiff fall through to the verbatim copy.
                string extension = Path.GetExtension(part.Uri.ToString()).ToLower();
                BitmapDecoder decoder = null;

                string fpageContent = null;

                switch (extension)
                {
                    case ".png":
                        decoder = new PngBitmapDecoder(
                            part.GetStream(),
                            BitmapCreateOptions.PreservePixelFormat,
                            BitmapCacheOption.Default);
                        break;

                    case ".jpg":
                        decoder = new JpegBitmapDecoder(
                            part.GetStream(),
                            BitmapCreateOptions.PreservePixelFormat,
                            BitmapCacheOption.Default);
                        break;

                    case ".tif":
                        decoder = new TiffBitmapDecoder(
                            part.GetStream(),
                            BitmapCreateOptions.PreservePixelFormat,
                            BitmapCacheOption.Default);
                        break;

                    case ".fpage":
                        StreamReader sr = new StreamReader(part.GetStream());
                        fpageContent = sr.ReadToEnd();
                        break;
                }

                if (fpageContent != null)
                {
                    fpages.Add(part, fpageContent);
                }
                else if (decoder != null)
                {
                    Uri outputUri;
                    Stream outputStream;

                    
                    // Integer division: quality 50 gives factor 2 and quality 30 gives 3, while
                    // any quality from 51 to 100 gives 1 and keeps the pixel size. A 2000 by 1000
                    // frame at factor 2 becomes 1000 by 500.
                    double factor = 100 / quality;
                    double width = decoder.Frames[0].PixelWidth / factor;
                    double height = decoder.Frames[0].PixelHeight / factor;


                    // The frame is drawn at its device-independent size, and the render target's
                    // DPI is divided by the same factor, so the result covers the same area with
                    // fewer pixels. A 2000-pixel frame at 192 DPI is 1000 units wide; at factor 2
                    // it becomes 1000 pixels at 96 DPI, still 1000 units.
                    Rect rect = new Rect(0, 0, decoder.Frames[0].Width, decoder.Frames[0].Height);
                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        drawingContext.DrawImage(decoder.Frames[0], rect);
                    }

                    RenderTargetBitmap targetBitmap = new RenderTargetBitmap(
                        (int)Math.Round(width),
                        (int)Math.Round(height),
                        decoder.Frames[0].DpiX / factor,
                        decoder.Frames[0].DpiY / factor,
                        PixelFormats.Default);

                    targetBitmap.Render(drawingVisual);

                    BitmapSource resizedImage = new FormatConvertedBitmap(
                        targetBitmap,
                        decoder.Frames[0].Format,
                        decoder.Frames[0].Palette,
                        0);

                    // This encoding at the requested quality only measures a size; the JPEG
                    // actually written uses quality 95.
                    JpegBitmapEncoder encoder1 = new JpegBitmapEncoder();
                    encoder1.Frames.Add(BitmapFrame.Create(resizedImage));
                    encoder1.QualityLevel = quality;

                    MemoryStream memoryStream = new MemoryStream();
                    encoder1.Save(memoryStream);

                    long originalSize = part.GetStream().Length;
                    outputUri= null;



                    // If even the trial JPEG is not smaller than the original part, the image is
                    // stored as PNG instead. Either way the new part keeps the original path and
                    // compression option, with only the extension changed, so a .tif becomes .jpg
                    // or .png.
                    if (memoryStream.Length < originalSize)
                    {
                 
                        JpegBitmapEncoder encoder2 = new JpegBitmapEncoder();
                        encoder2.Frames.Add(BitmapFrame.Create(resizedImage));
                        encoder2.QualityLevel = 95;

                        outputUri = new Uri(Path.ChangeExtension(part.Uri.ToString(), ".jpg"),
                            (part.Uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative));

                        PackagePart outPart = destPackage.CreatePart(outputUri, "image/jpeg", part.CompressionOption);
                        encoder2.Save(outPart.GetStream());

                    }
                    else
                    {
                        PngBitmapEncoder encoder2 = new PngBitmapEncoder();
                        encoder2.Frames.Add(BitmapFrame.Create(resizedImage));

                        outputUri = new Uri(Path.ChangeExtension(part.Uri.ToString(), ".png"),
                            (part.Uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative));


                        PackagePart outPart = destPackage.CreatePart(outputUri, "image/png", part.CompressionOption);
                        encoder2.Save(outPart.GetStream());
                    }



                    // A mapping is recorded for every re-encoded image, including a .jpg that
                    // keeps its name.
                    imageMapping.Add(part.Uri.ToString(), outputUri.ToString());

                    ++count;
                    if (OnProgressUpdate != null)
                    {
                        OnProgressUpdate(count);
                    }
                }
                else
                {
                    // A part that is neither a recognised image nor page markup is copied byte for
                    // byte under its original URI and content type.
                    PackagePart outPart = destPackage.CreatePart(part.Uri, part.ContentType, part.CompressionOption);
                    Utilities.CopyStream(part.GetStream(), outPart.GetStream());
                }
            }

            // fpages
            foreach (PackagePart fpage in fpages.Keys)
            {
                PackagePart outPart = destPackage.CreatePart(fpage.Uri, fpage.ContentType, fpage.CompressionOption);
                StreamWriter sw = new StreamWriter(outPart.GetStream());
                string txt = fpages[fpage];

                // Replacement uses bare file names and ignores case, so photo.png becomes
                // photo.jpg wherever that name appears in the page. The name is escaped because an
                // unescaped dot would match any character.
                foreach(string key in imageMapping.Keys)
                {
                    txt = Regex.Replace(txt,
                                        Regex.Escape(Path.GetFileName(key)), Path.GetFileName(imageMapping[key]),
                                        RegexOptions.IgnoreCase);
                }

       

                sw.Write(txt);
                sw.Close();
            }

            // Both documents are closed before OnComplete fires, so the output file is released
            // when handlers run.
            sourceXpsDocument.Close();
            outXpsDocument.Close();


            if (OnComplete != null)
            {
                OnComplete();
            }

        }


        private void CopyFont(XpsFont srcFont, XpsFont destFont, bool obfuscate)
        {
            Stream in_stream = srcFont.GetStream();
            byte[] octets = new byte[in_stream.Length];
            in_stream.CopyTo(new MemoryStream(octets));

            if (srcFont.IsObfuscated)
            {
                Guid srcFontGuid = new Guid(Path.GetFileNameWithoutExtension(srcFont.Uri.OriginalString));
                DeobfuscateFontData(octets, srcFontGuid);
            }

            if (obfuscate)
            {
                Guid destFontGuid = new Guid(Path.GetFileNameWithoutExtension(destFont.Uri.OriginalString));
                XpsFont.ObfuscateFontData(octets, destFontGuid);
            }

            Stream out_stream = destFont.GetStream();
            out_stream.Write(octets, 0, octets.Length);
        }

        private void DeobfuscateFontData(byte[] fontData, Guid guid)
        {
            // Reverse the obfuscation by XORing the font data with the GUID.
            string guidAsHex = guid.ToString("N");

            byte[] guidBytes = new byte[16];
            for (int i = 0; i < guidBytes.Length; i++)
            {
                guidBytes[i] = Convert.ToByte(guidAsHex.Substring(i * 2, 2), 16);
            }

            for (int i = 0; i < 32; ++i)
            {
                int gi = guidBytes.Length - ((i % guidBytes.Length) + 1);
                fontData[i] ^= guidBytes[gi];
            }
        }

        private static void CopyStream(Stream src, Stream dest)
        {
            int bufferSize = 1024 * 1024;
            byte[] buffer = new byte[bufferSize];
            long remaining = src.Length;
            while (remaining > 0)
            {
                long chunk = remaining > bufferSize ? bufferSize : remaining;
                src.Read(buffer, 0, (int)chunk);
                dest.Write(buffer, 0, (int)chunk);
                remaining -= chunk;
            }
        }
    }
}
