using System;
using System.Windows;

namespace TORVALIX.Behaviors
{
    /// <summary>
    /// Shows an activated view in a dialog host made by CreateWindow and owned by HostControl, and
    /// closes the host when the view is deactivated. One view is shown at a time.
    /// </summary>
    public abstract class DialogActivationBehavior
    {
        private IWindow _contentDialog;

        /// <summary>
        /// The element that owns the dialog host.
        /// </summary>
        public DependencyObject HostControl { get; set; }

        /// <summary>
        /// The style given to the dialog host.
        /// </summary>
        public Style WindowStyle { get; set; }

        /// <summary>
        /// Closes any shown view, then shows the view in a new host.
        /// </summary>
        public void Activate(object view)
        {
            CloseContentDialog();
            _contentDialog = CreateWindow();
            _contentDialog.Content = view;
            _contentDialog.Owner = HostControl;
            _contentDialog.Style = WindowStyle;
            _contentDialog.Closed += OnContentDialogClosed;
            _contentDialog.Show();
        }

        /// <summary>
        /// Closes the host when it shows the view.
        /// </summary>
        public void Deactivate(object view)
        {
            if (_contentDialog != null && _contentDialog.Content == view)
            {
                CloseContentDialog();
            }
        }

        /// <summary>
        /// Makes the host a view is shown in.
        /// </summary>
        protected abstract IWindow CreateWindow();

        private void OnContentDialogClosed(object sender, EventArgs e)
        {
            // Closed by the user: forget the host without closing it again.
            _contentDialog.Closed -= OnContentDialogClosed;
            _contentDialog.Content = null;
            _contentDialog = null;
        }

        private void CloseContentDialog()
        {
            if (_contentDialog != null)
            {
                IWindow dialog = _contentDialog;
                dialog.Closed -= OnContentDialogClosed;
                _contentDialog = null;
                dialog.Close();
                dialog.Content = null;
            }
        }
    }
}
