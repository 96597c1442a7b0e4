namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// What the running application offers to the rest of the program through
    /// Application.Current.
    /// </summary>
    public interface IMirevexApplication
    {
        /// <summary>
        /// The tag passed on the command line as "-lt:tag".
        /// </summary>
        string LaunchTag { get; set; }

        /// <summary>
        /// True when the production services are used, false for the test services.
        /// </summary>
        bool IsUsingProduction { get; }

        /// <summary>
        /// Shows a message to the user.
        /// </summary>
        void Alert(string message);
    }
}
