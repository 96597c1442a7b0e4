/*
 * Wraps one AnnotationInfo, set in the constructor and read-only afterwards, so it can be passed
 * around as a message.
 */
namespace TORVALIX.Data.Documents.Settings
{
    public class InvalidateHighlightMessage
    {
        public InvalidateHighlightMessage( AnnotationInfo annotation)
        {
            Annotation = annotation;
        }

        public AnnotationInfo Annotation { get; private set; }
    }
}
