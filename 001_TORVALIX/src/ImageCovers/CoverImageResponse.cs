/*
 * Result of one cover download, passed to the callback of every chained request;
 * RetrievedFromServer is true whenever a server URL is set.
 */
namespace TORVALIX.ImageCovers
{
    public class CoverImageResponse
    {
        #region Properties

        public string ISBN { get; set; }

        public bool RetrievedFromServer
        {
            get { return !string.IsNullOrEmpty(ImageCoverUrlOnServer); }
        }

        public string ImageCoverUrlOnServer { get; set; }

        public string CoverImageLocalFilePath { get; set; }

        #endregion
    }
}
