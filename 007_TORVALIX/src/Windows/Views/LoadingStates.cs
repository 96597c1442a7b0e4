namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// Visual state names that views enter while they load, refresh or show their content.
    /// Each name is a state of the view's template.
    /// </summary>
    public enum LoadingStates
    {
        /// <summary>Nothing loaded yet.</summary>
        Initial,
        /// <summary>First load of the content.</summary>
        FirstLoad,
        /// <summary>Loading.</summary>
        Loading,
        /// <summary>Content loaded.</summary>
        Loaded,
        /// <summary>Loading finished.</summary>
        LoadingComplete,
        /// <summary>Loading again.</summary>
        Refreshing,
        /// <summary>Busy with an operation.</summary>
        Busy,
        /// <summary>Ready for input.</summary>
        Ready,
        /// <summary>Operation finished.</summary>
        Completed,
        /// <summary>Changes are being applied.</summary>
        ApplyingChanges,
        /// <summary>The operation succeeded.</summary>
        OperationCompletedSuccessfully,
        /// <summary>The loading indicator shown.</summary>
        Show,
        /// <summary>The loading indicator hidden.</summary>
        Hide,
        /// <summary>Media placeholder while media loads.</summary>
        RubberSheeting,
        /// <summary>Only the buttons shown.</summary>
        buttonsOnly,
        /// <summary>Disabled.</summary>
        disabled
    }
}
