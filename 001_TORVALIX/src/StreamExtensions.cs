/*
 * Copies everything from the stream's current position to its end into a new byte array. It reads
 * chunks of up to 20,000 bytes into a list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TORVALIX
{
    public static class StreamExtensions
    {
        public static byte[] ToArray(this Stream stream)
        {
            var readBytes = new List<byte>();

            byte[] readBuffer = new byte[20 * 1000];
            int bytesRead;
            // Read may return fewer bytes than requested before the end, so the loop stops only
            // when Read returns 0.
            while ((bytesRead = stream.Read(readBuffer, 0, readBuffer.Length)) > 0)
            {
                if (bytesRead == readBuffer.Length)
                {
                    readBytes.AddRange(readBuffer);
                }
                else
                {
                    // Only the bytes just read are copied; the rest of the buffer still holds
                    // bytes from the previous read.
                    readBytes.AddRange(readBuffer.Take(bytesRead));
                }
            }
            return readBytes.ToArray();
        }
    }
}
