/*
 * A templated drop-down toggle control exposing a title, an optional title icon, a toggle template
 * and an open flag as dependency properties. Its default style is looked up by its own type. When
 * the template is applied, the control finds the Popup named PART_Popup and installs a custom
 * placement callback. That callback offers two positions: the control's own top-left relative to
 * the main window, scaled by UiState, and the current mouse position in the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

namespace TORVALIX.Mirevex.Windows.Views.Shared
{
    public class OptionsToggle
        : UserControl
    {
        #region DependencyProperties
        public static readonly DependencyProperty ToggleTemplateProperty =
            DependencyProperty.Register("ToggleTemplate", typeof(ControlTemplate), typeof(OptionsToggle));
        public static readonly DependencyProperty TitleIconProperty =
            DependencyProperty.Register("TitleIcon", typeof(ImageSource), typeof(OptionsToggle), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(String), typeof(OptionsToggle), new PropertyMetadata("Title"));
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(Boolean), typeof(OptionsToggle), new PropertyMetadata(false));
        #endregion

        public OptionsToggle()
        {
            // WPF then looks up the implicit style keyed by OptionsToggle, and that style must
            // supply a template containing PART_Popup.
            this.DefaultStyleKey = typeof(OptionsToggle);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template has no element named PART_Popup, GetTemplateChild returns null and
            // the next line throws a NullReferenceException. A part of another type makes the cast
            // throw an InvalidCastException.
            var popup = (Popup)GetTemplateChild("PART_Popup");

            // WPF calls this callback only while the popup's Placement is Custom.
            popup.CustomPopupPlacementCallback = OnGetPopupPlacement;
        }

        #region Properties
        public ControlTemplate ToggleTemplate
        {
            get { return (ControlTemplate)GetValue(ToggleTemplateProperty); }
            set { SetValue(ToggleTemplateProperty, value); }
        }

        public ImageSource TitleIcon
        {
            get { return (ImageSource)GetValue(TitleIconProperty); }
            set { SetValue(TitleIconProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Boolean IsDropDownOpen
        {
            get { return (Boolean)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }
        #endregion

        /// <summary>
        /// WPF tries the returned placements in order, preferring the first one that keeps the
        /// popup on screen.
        /// </summary>
        CustomPopupPlacement[] OnGetPopupPlacement(Size popupSize, Size targetSize, Point offset)
        {
            // The matrix's OffsetX and OffsetY give this control's top-left corner in main-window
            // coordinates.
            var matrix = (TransformToVisual(System.Windows.Application.Current.MainWindow) as Transform).Value;
            // Matrix.Scale also multiplies the offsets. For example, with InverseSystemScale 0.8
            // the factor is 1.25, so an offset of (100, 40) becomes (125, 50).
            matrix.Scale(1 / TORVALIX.Windows.UiState.Instance.InverseSystemScale, 1 / TORVALIX.Windows.UiState.Instance.InverseSystemScale);

            var verticalPlacement = new CustomPopupPlacement(new Point(matrix.OffsetX, matrix.OffsetY), PopupPrimaryAxis.Vertical);
            // The mouse position fallback is taken relative to the main window and is not scaled.
            var horizontalPlacement = new CustomPopupPlacement(Mouse.GetPosition(System.Windows.Application.Current.MainWindow), PopupPrimaryAxis.Horizontal);

            return new CustomPopupPlacement[] { verticalPlacement, horizontalPlacement };
        }
    }
}
