using System;
using TORVALIX.Data.Documents.Settings;
namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class DisplayNoteEventArgs : EventArgs
    {
        public DisplayNoteEventArgs(AnnotationInfo note, bool isEditMode)
        {
            this.IsEditMode = isEditMode;
            this.Note = note;
        }
        /// <summary>
        /// The note that will be displayed
        /// </summary>
        public AnnotationInfo Note { get; private set; }
        /// <summary>
        /// If true, the drawer will display the note in watermarked mode
        /// </summary>
        public bool IsEditMode { get; private set; }
    }
}
