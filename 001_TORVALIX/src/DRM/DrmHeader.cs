namespace TORVALIX.DRM
{
    /// <summary>
    /// The PlayReady content header of a protected book, handed to the native licence calls.
    /// </summary>
    public class DrmHeader
    {
        /// <summary>
        /// The header as the native library reads it.
        /// </summary>
        public byte[] RawBytes { get; set; }
    }
}
