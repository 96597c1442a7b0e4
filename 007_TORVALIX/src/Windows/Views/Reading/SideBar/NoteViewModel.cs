/*
 * Wraps one annotation as an item in the side bar's note list, with an IsEditing flag that sets
 * the item's look: while editing it has a minimum height of 60 and a light fill and border, and
 * otherwise a minimum height of 0 and transparent brushes. Its commands switch edit mode, move
 * keyboard focus into the item's text box, or remove the annotation from the current document's
 * settings. NotesPanelViewModel listens to that collection and drops the matching item.
 */
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Windows.Media;
using TORVALIX.Windows.Views;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class NoteViewModel : ApplicationViewModel
    {
        #region Constructors

        public NoteViewModel(AnnotationInfo bookNote)
        {
            Note = bookNote;
        }
        #endregion

        #region Properties

        public AnnotationInfo Note { get; set; }

        /// <summary>
        /// One transparent brush serves as both the background and the border when the note is not
        /// being edited.
        /// </summary>
        private readonly SolidColorBrush transparentBrush = new SolidColorBrush(Colors.Transparent);
        private readonly SolidColorBrush editingBackground = new SolidColorBrush(ColorHelper.ConvertFromString("#fafafa"));
        private readonly SolidColorBrush editingBorder = new SolidColorBrush(ColorHelper.ConvertFromString("#cccccc"));

        private bool isEditing;
        /// <summary>
        /// The setter raises change notices for MinHeight and both brushes because those getters
        /// have no setters and are derived only from this flag, so this is what makes the view
        /// restyle.
        /// </summary>
        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                isEditing = value;
                NotifyPropertyChanged(() => IsEditing);
                NotifyPropertyChanged(() => MinHeight);
                NotifyPropertyChanged(() => BackgroundBrush);
                NotifyPropertyChanged(() => BorderBrush);
            }
        }

        public double MinHeight
        {
            get { return IsEditing ? 60 : 0; }
        }

        public SolidColorBrush BackgroundBrush
        {
            get { return IsEditing ? editingBackground : transparentBrush; }
        }

        public SolidColorBrush BorderBrush
        {
            get { return IsEditing ? editingBorder : transparentBrush; }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Each read of this command property, and of the other command properties here, builds a
        /// new RelayCommand.
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    IsEditing = true;
                });
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    IsEditing = false;
                });
            }
        }

        public ICommand DeleteCommmand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    DeleteNote();
                });
            }
        }

        public ICommand ViewFocusedCommand
        {
            get
            {
                // Expects the item's Border as the parameter; any other value, or a template with
                // no element named NoteBox, leaves focus where it was.
                return new RelayCommand(param =>
                {
                    // The parameter arrives as an object, so treat it as the
                    // container it is expected to be here
                    var container = param as Border;
                    if (container == null)
                    {
                        return;
                    }

                    var editBox = container.FindName("NoteBox") as TextBox;
                    if (editBox != null)
                    {
                        editBox.Focus();
                    }
                });
            }
        }

        /// <summary>
        /// Removes the annotation from the document's collection, which is resolved through the
        /// service locator at call time; this view model is taken out of the panel's list only by
        /// the panel's collection change handling.
        /// </summary>
        public void DeleteNote()
        {
            var documentSourceProvider = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
            documentSourceProvider.DocumentSource.DocumentSettings.Annotations.Remove(Note);
        }
        #endregion Commands
    }
}
