using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace TORVALIX.Behaviors
{
    /// <summary>
    /// Submits the TextBox's text as the command parameter on Return, clears the box, and shows
    /// DefaultTextAfterCommandExecution as placeholder text while the box is empty and unfocused.
    /// </summary>
    public class ReturnCommandBehavior : CommandBehaviorBase<TextBox>
    {
        public object Parameter { get; set; }
        public ReturnCommandBehavior(TextBox textBox)
            : base(textBox)
        {
            // Keeps Return from inserting a newline.
            textBox.AcceptsReturn = false;
            // PreviewKeyDown tunnels, so it runs before the TextBox handles the key. These lambdas
            // are never removed, so the box keeps this behavior alive.
            textBox.PreviewKeyDown += (s, e) => KeyPressed(e.Key);
            textBox.GotFocus += (s, e) => GotFocus();
            textBox.LostFocus += (s, e) => LostFocus();
        }

        //
        // Property which if set the new text after the command
        // is executed when a focus or lost focus event occurs and
        // the text box content is nothing but the original system
        // text.
        //
        public string DefaultTextAfterCommandExecution { get; set; }

        //
        // Is the key pressed in the text box?
        //       
        protected void KeyPressed(Key key)
        {
            if (key == Key.Return)
            {
                if (TargetObject != null)
                {
                    // The text is captured before the box is cleared. Empty text is still
                    // submitted. Setting it also re-evaluates CanExecute.
                    CommandParameter = TargetObject.Text;
                    ExecuteCommand();

                    ResetText();
                }
            }
        }

        void GotFocus()
        {
            // An exact match counts, so text the user typed that equals the placeholder is also
            // cleared.
            if (TargetObject != null &&
                TargetObject.Text == DefaultTextAfterCommandExecution)
            {
                //
                // Remove all text on focus
                //

                ResetText();
            }
        }

        /// <summary>
        /// Callers check TargetObject for null first.
        /// </summary>
        void ResetText()
        {
            TargetObject.Text = string.Empty;
        }

        void LostFocus()
        {
            //
            // If we have not text, the default value was no nothing
            // and the default text contain something
            //

            if (TargetObject != null &&
                string.IsNullOrEmpty(TargetObject.Text) &&
                DefaultTextAfterCommandExecution != null)
            {
                TargetObject.Text = DefaultTextAfterCommandExecution;
            }
        }
    }
}
