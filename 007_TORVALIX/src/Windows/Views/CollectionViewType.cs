namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// The kind of collection view the main view shows. No caller reads a value yet.
    /// </summary>
    public enum CollectionViewType
    {
    }
}
