/*
 * An empty message; publishing it makes subscribed settings objects save.
 */
namespace TORVALIX.Data.Documents.Settings
{
    public class SaveDocumentSettingsMessage
    {
    }
}
