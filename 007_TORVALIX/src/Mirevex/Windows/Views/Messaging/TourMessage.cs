namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    /// <summary>
    /// Published by the tour when it ends: the start screen then opens a free sample or shows
    /// the sign-up button.
    /// </summary>
    public class TourMessage
    {
        /// <summary>Gets or sets whether the first free sample book is to be opened.</summary>
        public bool OpenSampleBook { get; set; }

        /// <summary>Gets or sets whether the user asked to create an account.</summary>
        public bool CreateAccount { get; set; }
    }
}
