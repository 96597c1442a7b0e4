/*
 * Reads entries from zip archives through Ionic.Zip and packs byte arrays with GZip. Each archive
 * method opens and disposes its own ZipFile, so results are copied out before disposal. ZipBytes
 * and UnZipBytes form a pair around a four-byte length prefix stored inside the compressed data.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Ionic.Crc;

namespace TORVALIX.IO.Compression
{
    public class ZipLibrary
    {
        public static ReadOnlyCollection<string> GetZipEntryFileNames(string zipFilePath)
        {
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipFilePath))
            {
                // The names are copied into a list before the archive is disposed.
                return zip.EntryFileNames.ToList().AsReadOnly();
            }
        }

        public static Stream GetZipEntryStream(string zipFilePath, string entryFileName, string password)
        {
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipFilePath))
            {
                // The entry is found by the position of its name in EntryFileNames and taken from
                // Entries at that position. A name not in the archive gives index -1 and an
                // ArgumentOutOfRangeException. The whole entry is copied into memory so the
                // returned stream outlives the archive, and a null or empty password opens it
                // without decryption.
                int entryIndex = zip.EntryFileNames.ToList().IndexOf(entryFileName);
                ZipEntry entry = zip.Entries.ToList()[entryIndex];
                MemoryStream result = new MemoryStream();
                using (Stream reader = String.IsNullOrEmpty(password)
                    ? entry.OpenReader()
                    : entry.OpenReader(password))
                {
                    reader.CopyTo(result);
                }
                result.Position = 0;
                return result;
            }
        }

        public static void ListZipContents(string zipFilePath)
        {
            using (Ionic.Zip.ZipFile zip1 = Ionic.Zip.ZipFile.Read(zipFilePath))
            {
                foreach (ZipEntry entry in zip1.Entries)
                {
                    // Placeholders start at 1, so the file name, argument 0, prints last after the
                    // date, the sizes, the ratio and the encryption flag.
                    System.Console.WriteLine("{1,-22} {2,8} {3,5:F0}%   {4,8}  {5,3} {0}", entry.FileName, entry.LastModified.ToString("yyyy-MM-dd HH:mm:ss"), entry.UncompressedSize, entry.CompressionRatio, entry.CompressedSize, (entry.UsesEncryption) ? "Y" : "N");
                }

                foreach(string file in zip1.EntryFileNames)
                {
                    System.Console.WriteLine(file);
                }
            }
        }

        public static string StreamToUTF8String(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            // Reads in a loop because Read may return fewer bytes than requested, and decodes only
            // the bytes actually read. Rewinding before and after leaves a seekable stream at its
            // start.
            byte[] buffer = new byte[stream.Length];
            int offset = 0;
            int read;
            while (offset < buffer.Length && (read = stream.Read(buffer, offset, buffer.Length - offset)) > 0)
            {
                offset += read;
            }

            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }

            return new string(UTF8Encoding.UTF8.GetChars(buffer, 0, offset));                    
        }

        public static byte[] ZipBytes(byte[] bytes)
        {
            MemoryStream memorystream = new MemoryStream();

            // The length is stored little-endian, so 300 (0x12C) becomes 2C 01 00 00, and it is
            // compressed along with the data.
            byte[] length = new byte[4];
            int bufferLength = bytes.Length;
            for(int i=0;i<4;i++)
            {
                length[i] = (byte)(bufferLength);
                bufferLength >>= 8;
            }

            GZipStream zipStream = new GZipStream(memorystream, CompressionMode.Compress, false);
            zipStream.Write(length, 0, length.Length);
            zipStream.Write(bytes, 0, bytes.Length);
            zipStream.Close();
            
            return memorystream.ToArray();
        }

        public static byte[] UnZipBytes(byte[] bytes)
        {
            MemoryStream memorystream = new MemoryStream(bytes);
            GZipStream zipStream = new GZipStream(memorystream, CompressionMode.Decompress);

            byte[] uncompressedLength = new byte[4];
            zipStream.Read(uncompressedLength, 0, uncompressedLength.Length);

            int length = 0;
            for(int i=0;i<4;i++)
            {
                // Rebuilds the prefix from byte 3 down to byte 0, so 2C 01 00 00 gives 0x12C,
                // which is 300, matching ZipBytes.
                length = (length << 8) | (uncompressedLength[3 - i] & 0xFF);
            }

            byte[] unzipBuffer = new byte[length];
            int offset = 0;
            int read;
            while (offset < unzipBuffer.Length && (read = zipStream.Read(unzipBuffer, offset, unzipBuffer.Length - offset)) > 0)
            {
                offset += read;
            }

            return unzipBuffer;
        }
    }
}
