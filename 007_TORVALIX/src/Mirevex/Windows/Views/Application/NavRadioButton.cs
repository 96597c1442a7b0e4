/*
 * A navigation radio button that drives its own visual states, shows text content in upper case
 * and treats keyboard focus as selection. Load, check, uncheck, mouse enter and mouse leave each
 * call UpdateVisualState, which picks one of four named states from IsChecked and IsMouseOver and
 * hands it to the VisualStateManager. The Up and Down arrows move focus to a neighbouring element.
 * Because gaining focus checks the button and runs its Command, arrowing onto another button of
 * this type also switches navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVALIX.Mirevex.Windows.Views.Application
{
    public partial class NavRadioButton : RadioButton
    {
        #region public methods
        public NavRadioButton()
        {
            InitializeComponent();
            // Applying the state on Loaded lets a button that starts checked show Selected before
            // any check or mouse event occurs.
            Loaded += new RoutedEventHandler(Button_Loaded);
        }
        #endregion

        #region private enums
        /// <summary>
        /// The member names reach GoToState as strings via ToString, so they must match the state
        /// names the control's template defines.
        /// </summary>
        private enum VisualStates
        {
            Unselected,
            MouseOverSelected,
            MouseOverUnselected,
            Selected
        }
        #endregion
        #region event handlers
        void Button_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateVisualState();
        }
        #endregion

        #region overrides
        /// <summary>
        /// Text content of this button is shown in upper case
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent is string)
            {
                string upperContent = (newContent as string).ToUpperInvariant();
                // Setting Content again raises OnContentChanged a second time. The upper-case text
                // then equals itself, so this check ends the recursion.
                if (upperContent != (string)newContent)
                {
                    // SetCurrentValue changes the value without replacing a binding or local value
                    // already set on Content.
                    SetCurrentValue(ContentProperty, upperContent);
                }
            }
        }

        /// <summary>
        /// When the arrow keys are pressed, respond by moving focus
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // Down moves focus as Right would, and Up as Left would. The key is marked handled
                // so the radio button's own arrow handling does not also run.
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// When this button gets focus, this button gets checked and the command is executed
        /// </summary>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Base handling is not called here. Any focus arrival, by mouse, Tab or the arrows
            // above, checks the button and runs its Command with a null parameter.
            this.IsChecked = true;
            if (this.Command != null)
            {
                this.Command.Execute(null);
            }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            UpdateVisualState();
        }
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            UpdateVisualState();
        }
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            UpdateVisualState();
        }
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            UpdateVisualState();
        }
        #endregion

        #region private methods
        protected void UpdateVisualState()
        {
            string targetState = string.Empty;
            // IsChecked is a nullable bool, and null, the indeterminate state, counts as
            // unselected.
            if (IsChecked != null && IsChecked.Value)
            {
                targetState = IsMouseOver 
                    ? VisualStates.MouseOverSelected.ToString() 
                    : VisualStates.Selected.ToString();
            }
            else
            {
                targetState = IsMouseOver 
                    ? VisualStates.MouseOverUnselected.ToString() 
                    : VisualStates.Unselected.ToString();
            }
            VisualStateManager.GoToState(this, targetState, true);
        }
        #endregion
    }
}
