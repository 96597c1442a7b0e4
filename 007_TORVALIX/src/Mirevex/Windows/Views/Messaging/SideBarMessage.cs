/*
 * Immutable request naming a sidebar tab, an expand flag and an optional annotation. Both
 * constructors end in the three-argument one, which stores all three values unchanged.
 */
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Windows.Views.Reading.SideBar;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class SideBarMessage
    {
        /// <summary>
        /// Shorthand for a request without an annotation; Annotation is then null.
        /// </summary>
        public SideBarMessage(SideBarTabs activateTab, bool expand)
            : this(activateTab, expand, null)
        {
        }

        public SideBarMessage(SideBarTabs activateTab, bool expand, AnnotationInfo annotation)
        {
            ActivateTab = activateTab;
            Expand = expand;
            Annotation = annotation;
        }

        public SideBarTabs ActivateTab { get; private set; }

        public bool Expand { get; private set; }

        public AnnotationInfo Annotation { get; private set; }
    }
}
