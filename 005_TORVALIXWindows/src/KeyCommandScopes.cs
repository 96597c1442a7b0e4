namespace TORVALIX.Windows
{
    /// <summary>
    /// Where a key command applies; KeyCommandManager groups its key descriptions by these.
    /// </summary>
    public enum KeyCommandScopes
    {
        Global,
        Library,
        Store,
        Book_Detail_Page,
        Book_Reading_View,
        Settings_Page
    }
}
