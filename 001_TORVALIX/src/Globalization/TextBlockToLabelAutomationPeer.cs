namespace TORVALIX.Globalization
{
    using System;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;

    /// <summary>
    /// A TextBlock peer that reports class name "Text" and is always a control element, so it shows
    /// in the UI Automation control view.
    /// </summary>
    public class TextBlockToLabelAutomationPeer : TextBlockAutomationPeer
    {        
        public TextBlockToLabelAutomationPeer(TextBlock owner) : base(owner) {}

        /// <summary>
        /// Returns the name of this peer class.
        /// </summary>
        /// <returns>The name of the peer.</returns>
        protected override String GetClassNameCore()
        {
            return "Text";
        }

        /// <summary>
        /// Indicates to the UIAutomation core whether or not this peer produces a control element.
        /// </summary>
        /// <returns>True</returns>
        protected override Boolean IsControlElementCore()
        {
            return true;
        }
    }
}
