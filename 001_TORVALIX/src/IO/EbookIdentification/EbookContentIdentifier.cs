/*
 * Classifies the content at a URL as XPS, EPUB or PDF by downloading it and inspecting its bytes.
 * Each check downloads the whole resource again through PerformTest, so an unrecognized file costs
 * three downloads. When more than one test would pass, the order XPS, EPUB, PDF decides the
 * result.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Net;

namespace TORVALIX.IO.EbookIdentification
{
    public class EbookContentIdentifier
    {
        /// <summary>
        /// Returns Unknown when no test passes, including when every download fails.
        /// </summary>
        public IdentifiedContentType IdentifyFromUrl(string url)
        {
            if (this.IsXpsFromUrl(url))
                return IdentifiedContentType.Xps;
            else if (this.IsEpubFromUrl(url))
                return IdentifiedContentType.Epub;
            else if (this.IsPdfFromUrl(url))
                return IdentifiedContentType.Pdf;

            return IdentifiedContentType.Unknown;
        }

        /// <summary>
        /// Compares fixed byte values at offsets 0 to 9; data shorter than ten bytes throws
        /// IndexOutOfRangeException, which PerformTest turns into false.
        /// </summary>
        private bool IsPdfFromUrl(string url)
        {
            return this.PerformTest(url, (data) =>
                (data[0] == 0x25
                && data[1] == 0x50
                && data[2] == 0x44
                && data[3] == 0x46


                && data[4] == 0x2d
                && (data[5] == 0x31 || data[5] == 0x32)
                && data[6] == 0x2e
                && (data[8] == 0x0a || data[8] == 0x0d)
                && (data[9] == 0x25 || data[9] == 0x0a)));
        }

        /// <summary>
        /// Compares fixed bytes at offsets 0 to 9 and 30 to 59; data shorter than 60 bytes fails
        /// the same way as in the PDF test.
        /// </summary>
        private bool IsEpubFromUrl(string url)
        {
            return this.PerformTest(url, (data) =>
                (data[0] == 0x50
                && data[1] == 0x4b
                && data[2] == 0x03
                && data[3] == 0x04
                && data[4] == 0x14
                && data[5] == 0x00
                && data[6] == 0x00
                && data[7] == 0x00
                && data[8] == 0x00
                && data[9] == 0x00

                && data[30] == 0x6d
                && data[31] == 0x69
                && data[32] == 0x6d
                && data[33] == 0x65
                && data[34] == 0x74
                && data[35] == 0x79
                && data[36] == 0x70
                && data[37] == 0x65
                && data[38] == 0x61
                && data[39] == 0x70
                && data[40] == 0x70
                && data[41] == 0x6c
                && data[42] == 0x69
                && data[43] == 0x63
                && data[44] == 0x61
                && data[45] == 0x74
                && data[46] == 0x69
                && data[47] == 0x6f
                && data[48] == 0x6e
                && data[49] == 0x2f
                && data[50] == 0x65
                && data[51] == 0x70
                && data[52] == 0x75
                && data[53] == 0x62
                && data[54] == 0x2b
                && data[55] == 0x7a
                && data[56] == 0x69
                && data[57] == 0x70
                && data[58] == 0x50
                && data[59] == 0x4b));
        }

        /// <summary>
        /// Opens the downloaded bytes as an OPC package and looks for a part with the
        /// fixed-document content type. Bytes that are not a valid package make Package.Open throw,
        /// which PerformTest reports as false.
        /// </summary>
        private bool IsXpsFromUrl(string url)
        {
            return this.PerformTest(url, (data) =>
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    Package package = Package.Open(ms, FileMode.Open);
                    foreach (PackagePart part in package.GetParts())
                    {
                        if (part.ContentType == "application/vnd.ms-package.xps-fixeddocument+xml")
                        {
                            return true;
                        }
                    }
                }

                return false; ;
            });
        }

        /// <summary>
        /// Downloads the full resource into memory and runs the test on it. Null or empty data
        /// gives false without running the test, and any download or test exception also gives
        /// false.
        /// </summary>
        private bool PerformTest(string url, Func<byte[], bool> fnTestData)
        {
            try
            {
                using (WebClient downloader = new WebClient())
                {
                    bool retVal = false;
                    byte[] data = downloader.DownloadData(url);
                    if (data != null && data.Length > 0)
                    {
                        retVal = fnTestData(data);
                    }

                    return retVal;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
