// Stand-in for AwesomiumSharp.ResourceResponse (Awesomium 1.6), with only the members the program
// calls.
namespace AwesomiumSharp
{
    /// <summary>
    /// The answer to a resource request: its bytes and MIME type.
    /// </summary>
    public class ResourceResponse
    {
        /// <summary>
        /// Creates an answer from the given bytes.
        /// </summary>
        public ResourceResponse(byte[] data, string mimeType)
        {
            Data = data;
            MimeType = mimeType;
        }

        /// <summary>
        /// The resource's bytes.
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// The resource's MIME type.
        /// </summary>
        public string MimeType { get; private set; }
    }
}
