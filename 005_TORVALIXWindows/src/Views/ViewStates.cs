namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// The visual states every application view has: shown and hidden.
    /// </summary>
    public enum ViewStates
    {
        Reveal,
        Obscure
    }
}
