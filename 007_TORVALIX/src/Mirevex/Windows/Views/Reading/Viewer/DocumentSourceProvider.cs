namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// This class is not a true service locator in that we require objects to explicitly
    /// set the DataContext sources we use in the service locator.  The DataContext property is 
    /// not very practical to use with ServiceLocator objects since we still have to write code 
    /// to assign the data context to these objects. Instead this class uses a more 
    /// traditional pattern of setting the data context source via code.
    /// </summary>
    public sealed class DocumentSourceProvider
    {
        /// <summary>
        /// Holds only DocumentSource. Nothing here assigns it, so it stays null until code sets it,
        /// as the class summary describes.
        /// </summary>
        public DocumentSourceProvider()
        {
        }

        /// <summary>
        /// Gets or sets the DocumentSource bound to the ViewerPage.
        /// </summary>
        public IDocumentSource DocumentSource { get; set; }
    }
}
