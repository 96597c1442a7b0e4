namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Kind of an embedded media element.
    /// </summary>
    public enum MediaType
    {
        Audio,
        Video
    }
}
