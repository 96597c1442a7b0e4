/*
 * Per-book settings stored as XML in the assembly's isolated storage for the user: reading
 * position, colour scheme, font size, view type, layout, annotations and favourites. Load turns
 * the book file name into a settings name and deserializes the file if it exists, or starts fresh.
 * It then wires collection changes and annotation edits to Save, so each change rewrites the whole
 * file. A published SaveDocumentSettingsMessage also triggers Save, and a lock keeps concurrent
 * saves apart. Objects built directly, not through Load, get no file name and no change-driven
 * saving.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Xml.Serialization;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Messaging;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Data.Documents.Settings
{
    /// <summary>
    /// Contains values that are restored to the book when it is opened.
    /// </summary>
    public class DocumentSettings : IEventSink<SaveDocumentSettingsMessage>
    {
        /// <summary>
        /// This is resolved at field initialization. A service locator must therefore exist before
        /// any instance is built, including the one the XmlSerializer creates inside Load.
        /// </summary>
        private readonly IEventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        private readonly object _syncLock = new object();

        public DocumentSettings()
        {
            // The instance the serializer creates during Load subscribes here too.
            _eventAggregator.Subscribe(this);
            // Non-null defaults let Load attach its handlers even when no settings file exists.
            Annotations = new AnnotationCollection();
            Favorites = new FavoriteCollection();
        }

        private void SaveWhenCollectionChanges(object o, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// The empty delegate lets the setter raise the event without a null check.
        /// </summary>
        public event EventHandler CurrentPositionChanged = delegate { };

        private TextPosition _currentPosition;
        public TextPosition CurrentPosition
        {
            get { return _currentPosition; }
            set
            {
                // The event fires only when the position actually changes.
                if (_currentPosition != value)
                {
                    _currentPosition = value;
                    CurrentPositionChanged(this, EventArgs.Empty);
                }
            }
        }

        public string ColorSchemeName { get; set; }
        public double? SelectedFontSize { get; set; }
        public PageViewType CurrentPageViewType { get; set; }
        public PageLayout? PageLayout { get; set; }

        public AnnotationCollection Annotations { get; set; }
        public FavoriteCollection Favorites { get; set; }
        
        /// <summary>
        /// Load sets this to the book's file name plus .settings, and Save writes to it.
        /// </summary>
        public string SettingsFilename { get; set; }

        /// <summary>
        /// The book object is left out of the saved XML.
        /// </summary>
        [XmlIgnore]
        public LibraryBook Book { get; set; }

        public IFavorites FavoritesManager()
        {
            // If the property was set to null, this makes a new collection. That new collection
            // has none of Load's save-on-change handlers.
            return Favorites ?? (Favorites = new FavoriteCollection());
        }
        /// <summary>
        /// Save the settings to a file called "&lt;name_of_book&gt;.settings"
        /// </summary>
        public void Save()
        {
            // Lock so manual saves and automatic saves on page changes can't conflict
            lock (_syncLock)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
                {
                    // FileMode.Create replaces any existing file, so every save writes all
                    // settings from scratch.
                    using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(SettingsFilename, FileMode.Create, FileAccess.Write, storage))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DocumentSettings));
                        serializer.Serialize(fileStream, this);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the document settings for the specified filename; or creates new ones if the settings
        /// don't already exist.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static DocumentSettings Load(string filename)
        {
            // Only the file name part is kept. For example, a path ending in book.epub maps to
            // book.epub.settings at the store root.
            filename = Path.GetFileName(filename) + ".settings";
            DocumentSettings settings = null;
            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
                {
                    // Checking first lets a missing file lead to fresh settings without an
                    // exception.
                    string[] files = storage.GetFileNames(filename);
                    if(files.Length > 0)
                    {
                        using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(filename, FileMode.Open, FileAccess.Read, storage))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(DocumentSettings));
                            settings = serializer.Deserialize(fileStream) as DocumentSettings;
                        }
                    }
                }
            }
            catch (Exception )
            {
                // Keep a copy of the unreadable file, because the next save replaces it.
                try
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
                    using (IsolatedStorageFileStream source = new IsolatedStorageFileStream(filename, FileMode.Open, FileAccess.Read, storage))
                    using (IsolatedStorageFileStream backup = new IsolatedStorageFileStream(filename + ".bak", FileMode.Create, FileAccess.Write, storage))
                    {
                        // Any failure while copying is ignored, and loading continues with fresh
                        // settings.
                        source.CopyTo(backup);
                    }
                }
                catch (Exception ) { }
            }

            // Settings is null here both when no file exists and after a failed read.
            if (settings == null)
                settings = new DocumentSettings();

            // This is assigned after deserialization, so the name built from the current book
            // always wins over any stored value.
            settings.SettingsFilename = filename;

            // Guided zoom (ReadLogic) is never restored. The book reopens in Original.
            if (settings.CurrentPageViewType == PageViewType.ReadLogic)
                settings.CurrentPageViewType = PageViewType.Original;

            // Handlers are attached only here. ItemPropertyChanged also saves on edits inside an
            // annotation, such as a colour or note change.
            settings.Favorites.CollectionChanged += settings.SaveWhenCollectionChanges;
            settings.Annotations.CollectionChanged += settings.SaveWhenCollectionChanges;
            settings.Annotations.ItemPropertyChanged += settings.SaveWhenCollectionChanges;
            return settings;
        }

        /// <summary>
        /// Imports old notes only when the book has no annotations yet. It asks the source for
        /// index 0, 1, 2 and so on until the source returns null. Under Load's wiring each addition
        /// triggers a save.
        /// </summary>
        public void MergeOldNotes(IConvertedOldNoteProvider documentSource)
        {
            if (Annotations.Count != 0) return;

            int index = 0;
            AnnotationInfo oldNote;
            while((oldNote = documentSource.GetConvertedOldNote(index)) != null)
            {
                Annotations.Add(oldNote);
                index++;
            }
        }

        /// <summary>
        /// Any published save message writes this book's settings to its file.
        /// </summary>
        public void HandleEvent(SaveDocumentSettingsMessage publishedEvent)
        {
            Save();
        }
    }
}
