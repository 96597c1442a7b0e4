using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using TORVALIX.Windows.Controls;
using System.Windows.Controls;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// An RTB derived automation peer that surface itself as an edit box, supports the value
    /// service and reports that its value can be set via that service
    /// </summary>
    public class AccessibleRichTextBoxAutomationPeer
        : RichTextBoxAutomationPeer, IValueProvider
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">RTB instance owning this peer</param>
        public AccessibleRichTextBoxAutomationPeer(AccessibleRichTextBox owner)
             : base(owner)
        {
        }
        #endregion

        #region AutomationPeer Overrides
        /// <summary>
        /// An edit control type thanks
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as an edit control so screen readers treat the rich text box as an edit
            // field.
            return AutomationControlType.Edit;
        }

        /// <summary>
        /// The value clients will retrieve when querying for our value provider service
        /// In this case the value provider service is an interface that the peer implements
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // This peer serves the Value pattern itself. Every other pattern comes from
            // RichTextBoxAutomationPeer.
            if (patternInterface == PatternInterface.Value)
            {
                return this;
            }
            else
            {
                return base.GetPattern(patternInterface);
            }
        }

        #endregion AutomationPeer Overrides

        #region IValueProvider Interface
        /// <summary>
        /// Is our value read only
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Mirrors the owning control, so clients see the value as settable only while the
                // box is editable.
                return ((RichTextBox)Owner).IsReadOnly;
            }
        }

        /// <summary>
        /// Set our value
        /// </summary>
        /// <param name="value">Value to set</param>
        public void SetValue(string value)
        {
            // Nothing happening because when we started using Text to
            // present text we got into a circular reference.
        }

        /// <summary>
        /// The value we are returning as the value of our control
        /// </summary>
        public string Value
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion IValueProvider Interface
    }
}
