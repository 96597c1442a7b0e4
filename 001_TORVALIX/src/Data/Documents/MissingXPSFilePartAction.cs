namespace TORVALIX.Data.Documents
{
    /// <summary>
    /// What ZipDocument does when a requested part is not in the package.
    /// </summary>
    public enum MissingXPSFilePartAction
    {
        /// <summary>Throws a FileNotFoundException.</summary>
        AlwaysThrow,
        /// <summary>Returns null.</summary>
        ReturnNull
    }
}
