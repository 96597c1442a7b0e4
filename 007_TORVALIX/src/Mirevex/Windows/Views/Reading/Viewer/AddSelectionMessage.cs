/*
 * Wraps a text range selection in a message object whose Selection is assigned only at
 * construction.
 */
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    public class AddSelectionMessage
    {
        public AddSelectionMessage(TextRange selection)
        {
            Selection = selection;
        }

        public TextRange Selection { get; private set; }
    }
}
