using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using System.Reflection;


namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// An RTB whos automation peer signifies that it is an edit box
    /// and supports setting text
    /// </summary>
    public class AccessibleRichTextBox : RichTextBox
    {
        /// <summary>
        /// Determines whether the read-only caret is visible.
        /// This property is used to suppress the caret and selection is a read-only text control.
        /// </summary>

        public bool IsReadOnlyCaretVisible
        {
            // The property change callback hands every new value to SetIsReadOnlyCaretVisible.
            get { return (bool)GetValue(IsReadOnlyCaretVisibleProperty); }
            set { SetValue(IsReadOnlyCaretVisibleProperty, value); }
        }

        /// <summary>
        /// The metadata default is false. No change callback runs for a value left at that default,
        /// which is one reason the Loaded handler re-applies it.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyCaretVisibleProperty =
            DependencyProperty.Register("IsReadOnlyCaretVisible", typeof(bool), typeof(AccessibleRichTextBox),
            new PropertyMetadata(IsReadOnlyCaretVisiblePropertyChanged));

        private static void IsReadOnlyCaretVisiblePropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type, so the cast holds for every object it
            // receives.
            var rtb = (AccessibleRichTextBox)obj;
            bool val = (bool)e.NewValue;

            SetIsReadOnlyCaretVisible(rtb, val);
        }

        /// <summary>
        /// This new Document hides base.Document behind a dependency property so that it can be
        /// bound. The change callback forwards each new value to base.Document.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(System.Windows.Documents.FlowDocument), typeof(AccessibleRichTextBox),
            new PropertyMetadata((s, e) => (s as AccessibleRichTextBox).SetDocument(e.NewValue as System.Windows.Documents.FlowDocument)));


        private void SetDocument(FlowDocument document)
        {
            // Don't know why binding updates when you call Document from your own class
            // but it causes circular references.
            base.Document = document;
        }

        public new FlowDocument Document
        {
            get { return GetValue(DocumentProperty) as FlowDocument; }
            // The setter goes through the dependency property, so base.Document is updated only by
            // SetDocument.
            set { SetValue(DocumentProperty, value); }
        }

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AccessibleRichTextBox()
        {
            this.Loaded += new RoutedEventHandler(AccessibleRichTextBox_Loaded);
        }
        #endregion

        #region OnCreateAutomationPeer
        /// <summary>
        /// CreateAutomationPeer override to return an instance of the automation peer class
        /// </summary>
        /// <returns>An instance of AccessibleRichTextBoxAutomationPeer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AccessibleRichTextBoxAutomationPeer(this);
        }
        #endregion

        private void AccessibleRichTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Pushes the current value once the control is loaded, because the change callback
            // never runs for a value left at its default.
            SetIsReadOnlyCaretVisible(this, IsReadOnlyCaretVisible);
        }

        /// <summary>
        /// Tries the public TextBoxBase.IsReadOnlyCaretVisible property first and stops there if it
        /// exists. Otherwise it sets the same-named non-public property on the internal TextEditor
        /// object. Any lookup that fails ends the method silently, so the setting simply has no
        /// effect.
        /// </summary>
        private static void SetIsReadOnlyCaretVisible(TextBoxBase textBoxBase, bool isReadOnlyCaretVisible)
        {
            PropertyInfo property = typeof(TextBoxBase).GetProperty("IsReadOnlyCaretVisible");
            if (property != null)
            {
                property.SetValue(textBoxBase, isReadOnlyCaretVisible, null);
                return;
            }

            PropertyInfo textEditorProperty = typeof(TextBoxBase).GetProperty("TextEditor",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (textEditorProperty == null)
            {
                return;
            }

            object textEditor = textEditorProperty.GetValue(textBoxBase, null);
            if (textEditor == null)
            {
                return;
            }

            property = textEditor.GetType().GetProperty("IsReadOnlyCaretVisible",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (property != null)
            {
                property.SetValue(textEditor, isReadOnlyCaretVisible, null);
            }
        }
    }
}
