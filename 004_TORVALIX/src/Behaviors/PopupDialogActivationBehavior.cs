/*
 * Swaps the dialog host for an in-panel overlay: PopupDialogActivationBehavior overrides
 * CreateWindow so dialog content goes into a PopupWrapper rather than a window. The wrapper holds
 * a non-focusable ContentControl, sizes it to its owner's actual size, and keeps it matched
 * through the owner's SizeChanged event. Show and Close add and remove that container from the
 * owner's Children, so Owner must be set to a Panel before Show.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace TORVALIX.Behaviors {
    #region Using

    using System;
    using System.Windows;

    #endregion

    public class PopupDialogActivationBehavior : DialogActivationBehavior {
        #region Methods

        protected override IWindow CreateWindow() {
            return new PopupWrapper();
        }

        #endregion Methods
    }

    public class PopupWrapper : IWindow {

        #region Fields

        private readonly ContentControl container;
        private FrameworkElement owner;

        #endregion Fields

        #region Constructors and Destructors

        public PopupWrapper() {
            this.container = new ContentControl {
                Focusable = false
            };
        }

        #endregion Constructors and Destructors

        #region Public Events

        /// <summary>
        /// Handlers added here are not stored, so subscribers to Closed are never called by this
        /// wrapper.
        /// </summary>
        public event EventHandler Closed {
            add {}
            remove {}
        }

        #endregion Public Events

        #region Public Properties

        public object Content {
            get {
                return this.container.Content;
            }

            set {
                if (value != null) {
                    this.container.Content = value;
                } else {
                    this.container.Content = null;
                }                
            }
        }

        public object Owner {
            get {
                return this.owner;
            }

            set {
                // Unhooking the previous owner first stops an old element from resizing this
                // container after Owner is reassigned.
                if (this.owner != null) {
                    this.owner.SizeChanged -= this.OwnerSizeChanged;
                }

                // A value that is not a FrameworkElement leaves the owner null, so no size is
                // copied and Show and Close do nothing.
                this.owner = value as FrameworkElement;
                if (this.owner != null) {
                    this.container.Width = this.owner.ActualWidth;
                    this.container.Height = this.owner.ActualHeight;
                    this.owner.SizeChanged += this.OwnerSizeChanged;
                }
            }
        }

        public Style Style {
            get {
                return this.container.Style;
            }

            set {
                this.container.Style = value;
            }
        }

        #endregion Public Properties

        #region Public Methods and Operators

        public void Show() {
            // Owners that are not Panels are skipped without error, and the content is then never
            // displayed.
            if (this.Owner is Panel) {
                (this.Owner as Panel).Children.Add(container);
            }
        }

        public void Close() {
            if (this.Owner is Panel) {
                (this.Owner as Panel).Children.Remove(container);
            }
        }

        #endregion Public Methods and Operators
        #region Private Methods

        /// <summary>
        /// Besides copying the owner's size, for example 800 by 600, this pins the container's
        /// alignment to the top-left corner.
        /// </summary>
        private void OwnerSizeChanged(object sender, SizeChangedEventArgs e) {
            if (this.container != null) {
                this.container.HorizontalAlignment = HorizontalAlignment.Left;
                this.container.VerticalAlignment = VerticalAlignment.Top;
                this.container.Width = this.owner.ActualWidth;
                this.container.Height = this.owner.ActualHeight;
            }
        }

        #endregion Methods
    }
}
