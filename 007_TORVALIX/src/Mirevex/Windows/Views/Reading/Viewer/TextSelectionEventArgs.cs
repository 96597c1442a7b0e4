/*
 * Holds one AnnotationInfo for an event about selected text; only the constructor sets it, since
 * the setter is private.
 */
namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    using System;
    using TORVALIX.Data.Documents.Settings;

    public class TextSelectionEventArgs : EventArgs
    {
        public TextSelectionEventArgs(AnnotationInfo annotation)
        {
            Annotation = annotation;
        }

        public AnnotationInfo Annotation { get; private set; }
    }
}
