using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace TORVALIX.Windows.Themes
{
    /// <summary>
    /// A look of the application: its resources and view timings. Every theme is exported to MEF,
    /// so the application finds the themes in the Midezo assemblies.
    /// </summary>
    [InheritedExport(typeof(ApplicationTheme))]
    public abstract class ApplicationTheme
    {
        /// <summary>
        /// The theme's key.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The theme's display name.
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// The styles and resources merged into the application's resources.
        /// </summary>
        public abstract ResourceDictionary Resources { get; }

        /// <summary>
        /// How long the library view waits before it is built.
        /// </summary>
        public virtual TimeSpan LibraryDelayCreation
        {
            get { return TimeSpan.Zero; }
        }

        /// <summary>
        /// How long the store view waits before it is built.
        /// </summary>
        public virtual TimeSpan StoreDelayCreation
        {
            get { return TimeSpan.Zero; }
        }

        /// <summary>
        /// True when the main window uses the single-border window style (with WindowChrome on Aero).
        /// </summary>
        public virtual bool IsSingleBorderWindowStyle
        {
            get { return false; }
        }
    }
}
