using System;

namespace TORVALIX.Mirevex.Windows.Views.GetStarted
{
    public class ComboBoxItemString
    {
        /// <summary>
        /// String to display in the combo box.
        /// </summary>
        public string DisplayString { get; set; }

        /// <summary>
        /// Underlying value of the designated combo box item.
        /// </summary>
        public string ValueString { get; set; }

        /// <summary>
        /// A ComboBox with no template or DisplayMemberPath shows this text for the item.
        /// </summary>
        public override string ToString()
        {
            return DisplayString;
        }
    }
}
