using System;
using System.Windows;

namespace TORVALIX.Behaviors
{
    /// <summary>
    /// A window-like host in which DialogActivationBehavior shows a view.
    /// </summary>
    public interface IWindow
    {
        /// <summary>
        /// Raised when the host has closed.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// The view shown.
        /// </summary>
        object Content { get; set; }

        /// <summary>
        /// The element or window the host belongs to.
        /// </summary>
        object Owner { get; set; }

        /// <summary>
        /// The style of the host.
        /// </summary>
        Style Style { get; set; }

        void Show();

        void Close();
    }
}
