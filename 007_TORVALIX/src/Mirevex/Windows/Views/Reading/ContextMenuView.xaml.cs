using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Data.Documents.Structure;
using Microsoft.Practices.ServiceLocation;
using TORVALIX.Messaging;
using TORVALIX.Windows.Views.Reading;
using TORVALIX.Configuration;
using TORVALIX.Windows.Views;
using System.ComponentModel;

namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    /// <summary>
    /// Overlay menu for one text range. When it loads, it places itself above or below the point
    /// where it was requested.
    /// </summary>
    public class ContextMenuView : ApplicationView
    {
        /// <summary>
        /// This is the horizontal offset in pixels to the context menu
        /// display. This is dependent upon the width and shape of the
        /// context menu control and was determined empirically by
        /// <seealso cref="OnContextMenuViewLoaded"/>
        /// </summary>
        private const double HorizontalOffset = 130;

        /// <summary>
        /// The point at which the context menu overlay was requested
        /// </summary>
        private Point _displayPoint;

        /// <summary>
        /// Creates an instance of the <see cref="ContextMenuView"/> for overlay display
        /// at the specified point.
        /// </summary>
        /// <param name="textRange">
        /// The text range contained in the context menu. This is usually
        /// the text range added to the <see cref="DocumentSettings"/> for
        /// the current document, but can differ in the case where more than
        /// one text range is clumped into one.
        /// <seealso cref="SettingsContextProvider.Annotate(TextRange, Point)"/>
        /// </param>
        /// <param name="text">
        /// The text contained in the context menu.
        /// <seealso cref="SettingsContextProvider.Annotate(TextRange, Point)"/>
        /// </param>
        /// <param name="displayPoint">
        /// The point at which to display the context menu. This will be the point
        /// on the viewer that the user requested the context menu, rather than
        /// the bottom-left corner.
        /// <seealso cref="SettingsContextProvider.Annotate(TextRange, Point)"/>
        /// </param>
        public ContextMenuView(TextRange textRange, string text, Point displayPoint)
            : base()
        {
            // Set before the design-mode check, so the designer still picks up the style.
            this.DefaultStyleKey = typeof(ContextMenuView);

            //if we are in design mode then we don't want the others stuff to run
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Nothing below runs in design mode: there is no view model, no placement and no
            // Escape handling.
            _displayPoint = displayPoint;
            var viewModel = new ContextMenuViewModel(textRange, text);
            // Adding a note raises NoteSelected, which hides this overlay.
            viewModel.NoteSelected += this.ForceClose;
            DataContext = viewModel;
            this.MaximumObscureTimeAllowed = TimeSpan.FromMilliseconds(200);
            this.Loaded += OnContextMenuViewLoaded;
            this.PreviewKeyUp += OnPreviewKeyUp;
        }

        /// <summary>
        /// This is invoked when the Esc key is released and it forces the context
        /// menu to close.
        /// </summary>
        /// <param name="sender">a reference to the calling object</param>
        /// <param name="e">the event args for the key-up event</param>
        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes the menu, then requests focus on the element named "PageViewer".
            if (e.Key == Key.Escape)
            {
                this.ForceClose(this, null);
                ServiceLocator.Current.GetInstance<IEventAggregator>().Publish(new FocusMessage()
                {
                    ElementName = "PageViewer"
                });
            }
        }

        /// <summary>
        /// This will hide the context menu
        /// </summary>
        /// <param name="sender">a reference to the calling object, in this case the
        /// note select event</param>
        /// <param name="e">The event args we have no use for this</param>
        private void ForceClose(object sender, EventArgs e)
        {
            // Ignores sender and args, so it serves both as the NoteSelected handler and as a
            // direct call with null.
            var viewModel = this.ViewModel as ContextMenuViewModel;
            RegionView.HideOverlay(viewModel);
        }

        /// <summary>
        /// Applies the template to the overlay and resolves all references.
        /// After this call returns all named user interface elements are guaranteed
        /// to not be null. <seealso cref="GetTemplateChild(string)"/>
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are attached only when the template provides this part.
            var highlightColor = GetTemplateChild("HighlightComboBox") as ComboBox;
            if (highlightColor != null)
            {
                highlightColor.SelectionChanged += OnHighlightChanged;
                highlightColor.KeyUp += OnHighlightKeyUp;
            }

            bool isAccessible = UserSettings.Instance.EnableAccessibleMode;
            if (isAccessible)
            {
                highlightColor.Focus();
            }
        }

        /// <summary>
        /// Handles the KeyUp event raised on the highlight combo box
        /// </summary>
        /// <param name="sender">the combo box</param>
        /// <param name="e">event args containing the key information</param>
        private void OnHighlightKeyUp(object sender, KeyEventArgs e)
        {
            // In accessible mode, selection changes do not apply a color (see OnHighlightChanged).
            // Return applies SelectedHighlightColor instead.
            if (e.Key == Key.Return)
            {
                var viewModel = this.ViewModel as ContextMenuViewModel;
                if (viewModel.AddHighlightCommand.CanExecute(viewModel.SelectedHighlightColor))
                {
                    viewModel.AddHighlightCommand.Execute(viewModel.SelectedHighlightColor);
                }
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event raised by the highlight combo.
        /// Closes the context menu and calls the highlight command on the
        /// view model with the selected highlight color.
        /// </summary>
        /// <param name="sender">The object that sent the event</param>
        /// <param name="e">The event information</param>
        private void OnHighlightChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(this.ViewModel is ContextMenuViewModel viewModel))
            {
                return;
            }

            // Empty when a selection is cleared, so there is no color to apply.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var isAccessible = UserSettings.Instance.EnableAccessibleMode;
            // Outside accessible mode, each new selection applies its color at once.
            if (!isAccessible && viewModel.AddHighlightCommand.CanExecute(e.AddedItems[0]))
            {
                viewModel.AddHighlightCommand.Execute(e.AddedItems[0]);
            }
        }        

        /// <summary>
        /// When the context menu is loaded we determine it's final size
        /// and move it so that the arrow is displayed directly over the
        /// point where the user triggered the context menu (at the point
        /// specified in the constructor)
        /// </summary>
        /// <param name="sender">
        /// The context menu that has been loaded
        /// </param>
        /// <param name="e">
        /// Not used - event argument for the <see cref="FrameworkElement"/>
        /// Loaded event
        /// </param>
        private void OnContextMenuViewLoaded(object sender, RoutedEventArgs e)
        {
            // have to use the Mouse.GetPosition coordinates because the _displayPoint
            // has been translated when this event occurs
            var mousePosition = Mouse.GetPosition(this.Parent as UIElement);
            
            // Top left is (130, 24), so center the context menu there
            if (_displayPoint.Y < (this.ActualHeight + 20))
            {
                this.RenderTransform = new TranslateTransform(mousePosition.X - HorizontalOffset, _displayPoint.Y + 20);
            }
            else
            {
                this.RenderTransform = new TranslateTransform(mousePosition.X - HorizontalOffset, _displayPoint.Y - this.ActualHeight - 20);
            }
        }
    }
}
