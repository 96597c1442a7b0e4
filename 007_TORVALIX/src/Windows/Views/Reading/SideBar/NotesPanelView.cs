/*
 * Keeps the side bar's notes list in step with the open document's annotations and offers commands
 * to add, save and print notes. The constructor takes the event aggregator and document settings
 * from the service locator, subscribes to SideBarMessage, annotation collection changes and
 * reading position changes, and then wraps every annotation whose HasNote is true. Selecting a
 * note publishes a GoToPositionMessage and sets a one-shot flag so the position change it triggers
 * keeps that selection. Release detaches what the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Mirevex.Windows.Views.Reading.SideBar;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Globalization;
using TORVALIX.Messaging;
using TORVALIX.Windows.Views;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class NotesPanelViewModel : ApplicationViewModel, IEventSink<SideBarMessage>
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly DocumentSettings _documentSettings;
        private ICommand _addNoteCommand;
        /// <summary>
        /// Set by the SelectedNote setter just before it publishes a jump, and cleared by the next
        /// position change, which it stops from deselecting the note.
        /// </summary>
        private bool _ignoreNextPositionChange;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Holds only annotations that carry a note; highlights without one stay out. SortedNotes
        /// is the ordered view over this collection.
        /// </summary>
        public ObservableCollection<NoteViewModel> Notes { get; set; }

        #endregion Properties

        #region Constructors

        public NotesPanelViewModel()
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _eventAggregator.Subscribe<SideBarMessage>(this);

            var documentSourceProvider = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
            _documentSettings = documentSourceProvider.DocumentSource.DocumentSettings;
            _documentSettings.Annotations.CollectionChanged += OnAnnotationsChanged;
            _documentSettings.CurrentPositionChanged += OnCurrentPositionChanged;

            Notes = new ObservableCollection<NoteViewModel>();

            // Populate with all of the annotations that carry a note
            foreach (var annotation in _documentSettings.Annotations.Where(annotation => annotation.HasNote))
            {
                Notes.Add(new NoteViewModel(annotation));
            }
        }

        /// <summary>
        /// Only removals are applied to Notes: each item whose annotation is among the removed
        /// items is dropped, working on a ToList copy so Notes is not changed while it is being
        /// enumerated. Additions are wrapped by AddNewNote instead, and every change then re-raises
        /// the notices in Refresh.
        /// </summary>
        void OnAnnotationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var noteToRemove in Notes
                    .Where(x => e.OldItems.Contains(x.Note))
                    .ToList())
                {
                    Notes.Remove(noteToRemove);
                }
            }

            Refresh();
        }

        #endregion Constructors

        #region Commands

        public ICommand AddNoteCommand
        {
            get
            {
                if (_addNoteCommand != null)
                {
                    return _addNoteCommand;
                }


                // Built once and cached. It creates an annotation whose range starts and ends at
                // the current reading position, with placeholder text as its note. It adds that
                // annotation to the document's collection, which runs OnAnnotationsChanged first,
                // and then wraps it as a selected item in edit mode.
                _addNoteCommand = new RelayCommand(param =>
                {
                    var currentPosition = _documentSettings.CurrentPosition;

                    var newAnnotation = new AnnotationInfo
                    {
                        Note = "Enter your note here.",
                        TextRange = new TextRange(currentPosition, currentPosition)
                    };

                    _documentSettings.Annotations.Add(newAnnotation);
                    AddNewNote(newAnnotation);
                });

                return _addNoteCommand;
            }
        }

        private RelayCommand _saveNotesCommand;
        public ICommand SaveNotesCommand
        {
            get
            {
                if (_saveNotesCommand != null)
                {
                    return _saveNotesCommand;
                }

                _saveNotesCommand = new RelayCommand(o =>
                {
                    // Do not proceed if no notes are available (such as when
                    // there are only highlights).
                    if (Notes.Count == 0)
                    {
                        return;
                    }

                    // The dialog opens on the desktop, and ShowDialog returns a nullable bool, so
                    // only an explicit true writes the file; cancelling writes nothing.
                    var dialog = new SaveFileDialog
                    {
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                        FileName = LocalizedStrings.Lookup("sidebar_notes") + " - " + _documentSettings.Book.Title + @".rtf"
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        try
                        {
                            // The dialog suggests "<sidebar_notes> - <title>.rtf"; the name chosen in it is used.
                            var fileName = dialog.FileName;

                            // Take the current collection of notes (though not highlights)
                            var notesToSave = _documentSettings.Annotations.Where(note => note.HasNote);

                            // The notes are read again from the document's annotations rather than
                            // from Notes and written as RTF under the book title; any failure
                            // while writing is shown in a message box with the exception text.
                            var writer = new NotesWriter(notesToSave, DataFormats.Rtf, _documentSettings.Book.Title);
                            writer.Save(fileName);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                });
                return _saveNotesCommand;
            }
        }

        private RelayCommand _printNotesCommand;
        public ICommand PrintNotesCommand
        {
            // Built once on first read. Like saving, it passes the annotations that have a note,
            // straight from the document settings, to NotesWriter as RTF; an exception anywhere in
            // the body ends the command with no message.
            get { return _printNotesCommand ?? (_printNotesCommand = new RelayCommand(o =>
            {
                try
                {
                    // Do not proceed if no notes are available (such as when
                    // there are only highlights) or there is no defined book.
                    if (Notes.Count == 0 || _documentSettings == null)
                    {
                        return;
                    }

                    var notesToPrint = _documentSettings.Annotations.Where(note => note.HasNote);
                    var writer = new NotesWriter(notesToPrint, DataFormats.Rtf, _documentSettings.Book.Title);
                    writer.Print();
                }
                catch
                {
                }
            }));}
        }

        /// <summary>
        /// Returns unchanged when an item already wraps this annotation (compared with ==), so it
        /// never adds a duplicate. Otherwise it raises SortedNotes and NoteCount because those
        /// values are computed. It then selects the new item, which also moves the reader to the
        /// note's start, and opens the item for editing.
        /// </summary>
        public void AddNewNote(AnnotationInfo note)
        {
            // Do not add if note is already in the list.
            if (Notes.Any(x => x.Note == note))
            {
                return;
            }

            var newNote = new NoteViewModel(note);
            Notes.Add(newNote);

            NotifyPropertyChanged(() => SortedNotes);
            NotifyPropertyChanged(() => NoteCount);

            // Put into edit mode when added
            SelectedNote = newNote;
            newNote.IsEditing = true;
        }

        /// <summary>
        /// Note that is currently selected.
        /// </summary>
        private NoteViewModel selectedNote;
        /// <summary>
        /// For a note with an annotation, the flag is set before the jump to TextRange.Start is
        /// published; the order matters because OnCurrentPositionChanged clears the selection
        /// whenever the flag is false.
        /// </summary>
        public NoteViewModel SelectedNote
        {
            get
            {
                return selectedNote;
            }
            set
            {
                selectedNote = value;
                if (selectedNote != null && selectedNote.Note != null)
                {
                    _ignoreNextPositionChange = true;
                    _eventAggregator.Publish(new GoToPositionMessage(selectedNote.Note.TextRange.Start));
                }
                NotifyPropertyChanged(() => SelectedNote);
            }
        }

        /// <summary>
        /// Provide count of elements in our collection.
        /// </summary>
        public int NoteCount
        {
            get
            {
                return Notes.Count;
            }
        }

        /// <summary>
        /// What is the current sorting method?  Stored in user settings.
        /// </summary>
        public SortType SelectedSort
        {
            get
            {
                return UserSettings.Instance.NotesSortPreference;
            }
            set
            {
                // Raising SortedNotes as well makes the bound list reorder right away.
                UserSettings.Instance.NotesSortPreference = value;
                NotifyPropertyChanged("SelectedSort");
                NotifyPropertyChanged("SortedNotes");
            }
        }

        /// <summary>
        /// What are sorting methods available?
        /// </summary>
        public IEnumerable<SortType> SortTypes
        {
            get { return new[] { SortType.ByDate, SortType.ByPage }; }
        }

        /// <summary>
        /// Our list of notes sorted by the current sorting method.
        /// </summary>
        public IEnumerable<NoteViewModel> SortedNotes
        {
            get
            {
                // ByPage orders by start position, earliest first; ByDate orders by Created,
                // newest first; any other value keeps insertion order.
                switch (SelectedSort)
                {
                    case SortType.ByPage:
                        return Notes.OrderBy(n => n.Note.TextRange.Start);
                    case SortType.ByDate:
                        return Notes.OrderByDescending(n => n.Note.Created);
                    default:
                        return Notes;
                }
            }
        }

        /// <summary>
        /// Cause a particular note to be shown onscreen.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="isEditMode"></param>
        public void DisplayNote(AnnotationInfo note, bool isEditMode = false)
        {
            // Ensure we're showing the notes on screen
            Refresh();

            // Refresh does not rebuild Notes, so an annotation that was never wrapped here, such
            // as one without a note, reaches the throw.
            NoteViewModel noteViewModel = Notes.FirstOrDefault(x => x.Note == note);
            if (noteViewModel == null)
            {
                throw new Exception("Note not found in BookNotes collection");
            }

            // Force expansion
            SelectedNote = noteViewModel;
            // Edit mode is set after the item is selected, so with the default false, an item
            // already being edited leaves edit mode.
            noteViewModel.IsEditing = isEditMode;
        }

        #endregion Commands

        private void Refresh()
        {
            // Refresh the notes
            NotifyPropertyChanged(() => Notes);
            NotifyPropertyChanged(() => SortedNotes);
            NotifyPropertyChanged(() => NoteCount);
        }

        #region Cleanup

        /// <summary>
        /// Mirrors the constructor's subscriptions so that the settings and the aggregator stop
        /// calling this panel's handlers.
        /// </summary>
        public override void Release()
        {
            base.Release();
            _eventAggregator.Unsubscribe<SideBarMessage>(this);
            _documentSettings.Annotations.CollectionChanged -= OnAnnotationsChanged;
            _documentSettings.CurrentPositionChanged -= OnCurrentPositionChanged;
        }

        #endregion Cleanup

        #region Event handlers

        /// <summary>
        /// Any SideBarMessage, whatever it contains, only re-raises the list notices.
        /// </summary>
        public void HandleEvent(SideBarMessage publishedEvent)
        {
            Refresh();
        }

        /// <summary>
        /// The flag is reset on every position change, so it suppresses exactly one: the jump
        /// caused by selecting a note keeps the selection, and the next move by the reader clears
        /// it.
        /// </summary>
        private void OnCurrentPositionChanged(object sender, EventArgs e)
        {
            if (!_ignoreNextPositionChange)
            {
                SelectedNote = null;
            }
            _ignoreNextPositionChange = false;
        }

        #endregion Event handlers
    }

    /// <summary>
    /// Setting DefaultStyleKey to its own type makes the control use the template keyed by
    /// NoteView.
    /// </summary>
    public class NoteView : ApplicationView
    {
        #region Constructors

        public NoteView()
        {
            DefaultStyleKey = typeof(NoteView);
        }
        #endregion Constructors
    }
}
