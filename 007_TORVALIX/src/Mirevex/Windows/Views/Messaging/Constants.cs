/*
 * Enumerates messaging actions: view changes (size constraint and guided zoom toggles, zoom exit)
 * and book actions (open, close, audio toggle).
 */
namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    /// <summary>
    /// View change action
    /// </summary>
    public enum ViewChangeAction
    {
        ToggleSizeConstraint,                
        ToggleGuidedZoom,
        ExitGuidedZoom
    }

    public enum BookActions
    {
        Open,
        Close,
        ToggleAudio
    }
}
