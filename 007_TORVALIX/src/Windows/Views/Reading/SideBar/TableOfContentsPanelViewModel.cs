/*
 * Supplies the table of contents to the side-bar panel and navigates when the user picks an entry.
 * The structure is read from DocumentStructureProvider at construction; if it is not there yet,
 * the view model waits for DocumentStructureReadyMessage. Once a structure exists, it hooks the
 * document settings' CurrentPositionChanged event, so any navigation that was not started from the
 * panel clears the selected entry. Release unhooks both and drops the references.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Configuration;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Messaging;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class TableOfContentsPanelViewModel : ApplicationViewModel, IEventSink<DocumentStructureReadyMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private IDocumentStructure _documentStructure;
        private TableOfContentsEntry _currentEntry;
        /// <summary>
        /// Set when this view model starts a navigation, so the position change that follows does
        /// not clear the entry that was just chosen.
        /// </summary>
        private bool _ignoreNextPositionChange;

        public TableOfContentsPanelViewModel()
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _documentStructure = ServiceLocator.Current.GetInstance<DocumentStructureProvider>().DocumentStructure;

            // Listen for the structure in case it is not yet set
            if (_documentStructure == null)
            {
                // Return early: CurrentPositionChanged is hooked later in HandleEvent, once a
                // structure arrives.
                _eventAggregator.Subscribe<TORVALIX.Mirevex.Windows.Views.Messaging.DocumentStructureReadyMessage>(this);
                return;
            }

            // The structure is already available, so listen for the
            // currrent position changed event
            ListenForCurrentPositionChanged();
        }

        public override void Release()
        {
            base.Release();
            // Unsubscribing runs even when the constructor never subscribed.
            _eventAggregator.Unsubscribe<DocumentStructureReadyMessage>(this);

            var docSourceProvider = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
            if (docSourceProvider.DocumentSource != null &&
                docSourceProvider.DocumentSource.DocumentSettings != null)
            {
                docSourceProvider.DocumentSource.DocumentSettings.CurrentPositionChanged -=
                    OnCurrentPositionChanged;
            }

            _documentStructure = null;
            _currentEntry = null;
        }

        /// <summary>
        /// Returns null until a structure is known; Initialize and HandleEvent raise change
        /// notification so bindings re-read it.
        /// </summary>
        public IEnumerable<TableOfContentsEntry> TableOfContents
        {
            get
            {
                if (_documentStructure != null)
                {
                    return _documentStructure.TableOfContents;
                }
                return null;
            }
        }

        public TableOfContentsEntry CurrentEntry
        {
            get { return _currentEntry; }
            set
            {
                _currentEntry = value;
                NotifyPropertyChanged(() => CurrentEntry);

                // Setting null only clears the selection and does not navigate. That is how
                // OnCurrentPositionChanged resets the selection without a loop.
                if (value != null)
                {
                    // The flag is set before publishing, so a CurrentPositionChanged raised during
                    // the navigation is absorbed and the entry stays selected.
                    _ignoreNextPositionChange = true;
                    _eventAggregator.Publish(new GoToAnchorMessage(value.PartIndex, value.AnchorId));
                }
            }
        }

        public ICommand KeyboardEnterCommand
        {

            get
            {
                // Outside accessible mode, or with no entry selected, this command does nothing.
                // Ordinary selection already navigated through the CurrentEntry setter.
                return new RelayCommand(param =>
                {
                    //
                    // In accessible mode we need to do some extra stuff to make 
                    // sure we get spoken feedback
                    //
                    if (UserSettings.Instance.EnableAccessibleMode &&
                        CurrentEntry != null)
                    {
                        // Ensure that we set IsSearchNavigation so that Speech
                        // is reset before speaking. In accessible mode we always
                        // want to stop what is being spoken
                        _eventAggregator.Publish(new GoToPositionMessage(CurrentEntry.GetTextPosition(_documentStructure))
                                                 {
                                                     IsSearchNavigation = true
                                                 });
                    }
                });
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            NotifyPropertyChanged(() => TableOfContents);
        }

        public void HandleEvent(DocumentStructureReadyMessage documentStructureReadyMessage)
        {
            _documentStructure = documentStructureReadyMessage.DocumentStructure;
            if (_documentStructure != null)
            {
                ListenForCurrentPositionChanged();
            }
            NotifyPropertyChanged(() => TableOfContents);
        }

        private void ListenForCurrentPositionChanged()
        {
            var docSourceProvider = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
            if (docSourceProvider.DocumentSource != null &&
                docSourceProvider.DocumentSource.DocumentSettings != null)
            {
                docSourceProvider.DocumentSource.DocumentSettings.CurrentPositionChanged +=
                    OnCurrentPositionChanged;
            }
        }

        /// <summary>
        /// For example, picking an entry sets the flag, the navigation's position change clears the
        /// flag and keeps the entry, and a later scroll then sets CurrentEntry to null. The flag is
        /// reset after every event.
        /// </summary>
        private void OnCurrentPositionChanged(object sender, EventArgs e)
        {
            if (!_ignoreNextPositionChange)
            {
                CurrentEntry = null;
            }
            _ignoreNextPositionChange = false;
        }

    }
}
