/*
 * Backs the context menu shown for a selected text range. The constructor resolves the current
 * document source and the event aggregator through the service locator and keeps the range and
 * text unchanged from then on. Highlights and notes both go through CreateAnnotation, which adds
 * the annotation to the document settings and publishes it. A highlight is then also merged into
 * the annotations. The add-note command raises NoteSelected so the owning view can close the menu.
 * Other commands copy the text, search an online resource, or switch the extras panel state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using TORVALIX.Messaging;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using Microsoft.Practices.ServiceLocation;

using TORVALIX.Data.Documents.Structure;
using System.Windows;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Reading;
using TORVALIX.Windows.Views.Reading.SideBar;

namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    using TORVALIX.Configuration;
    using System.Diagnostics;
    using System.Windows.Media;

    public class ContextMenuViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Raised only by AddNoteCommand, after the side bar message has been published.
        /// </summary>
        public event EventHandler NoteSelected;
        private void OnNoteSelected()
        {
            if (this.NoteSelected != null)
            {
                this.NoteSelected(this, EventArgs.Empty);
            }
        }

        private readonly IEventAggregator _eventAggregator;

        private readonly IDocumentSource _documentSource;
        private readonly TextRange _textRange;
        private readonly string _text;

        public ContextMenuViewModel(TextRange textRange, string text)
        {
            // A DocumentSourceProvider and an IEventAggregator must be registered before
            // construction. The document source is read once here and reused by every command.
            var provider = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
            _documentSource = provider.DocumentSource;
            _textRange = textRange;
            _text = text;
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        }

        ICommand _addHighlightCommand;
        object _selectedHighlightColor;

        public object SelectedHighlightColor
        {
            get
            {
                return _selectedHighlightColor;
            }
            set
            {
                _selectedHighlightColor = value;
                NotifyPropertyChanged(() => SelectedHighlightColor);
            }
        }

        public ICommand AddHighlightCommand
        {
            get
            {
                if (_addHighlightCommand != null)
                    return _addHighlightCommand;

                // Created on first access and cached. Invalid or degenerate ranges do nothing, and
                // any parameter that is not a Color, including null, is ignored.
                _addHighlightCommand = new RelayCommand((param) =>
                {
                    if (_textRange.IsInvalid || _textRange.IsDegenerate)
                        return;

                    if (param is Color)
                        SetHighlightColor((System.Windows.Media.Color)param);
                });

                return _addHighlightCommand;
            }
        }

        private void SetHighlightColor(Color highlight)
        {
            // Non-transparent colors keep their RGB but get alpha 64 so the text stays visible,
            // e.g. opaque (255,255,255,0) becomes (64,255,255,0). Transparent is passed through
            // unchanged.
            highlight = highlight.Equals(Colors.Transparent) ? highlight : Color.FromArgb(64, highlight.R, highlight.G, highlight.B);
            var annotation = CreateAnnotation(highlight, null);
            // The annotation has already been added and published by CreateAnnotation before
            // MergeHighlight receives it.
            _documentSource.DocumentSettings.Annotations.MergeHighlight(annotation);
        }

        public ICommand AddNoteCommand
        {
            get
            {
                // Unlike AddHighlightCommand, a new command is built on every get.
                return new RelayCommand((param) =>
                {
                    // The note starts with a transparent color and placeholder text and is handed
                    // to the Notes tab of the side bar.
                    const string defaultNote = "Enter your note here.";
                    var annotation = CreateAnnotation(Colors.Transparent, defaultNote);
                    _eventAggregator.Publish(new SideBarMessage(SideBarTabs.Notes, true, annotation));

                    OnNoteSelected();
                });
            }
        }

        public ICommand CopyCommand
        {
            get
            {
                return new CopyCommand(_documentSource, _text);
            }
        }

        public List<string> OnlineResources
        {
            get
            {
                // Names are listed in the same order as UserSettings.Instance.OnlineResources, so
                // SelectedOnlineResourceIndex indexes both lists.
                var resources = new List<string>();
                foreach (var resource in UserSettings.Instance.OnlineResources)
                {
                    resources.Add(resource.FriendlyName);
                }

                return resources;
            }
        }

        public int SelectedOnlineResourceIndex
        {
            get; set;
        }

        public ICommand SearchCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    try
                    {
                        // The text is appended URL-escaped to the resource's search URL, with null
                        // treated as empty, e.g. "a b" becomes "a%20b". Any failure, such as an
                        // out-of-range index, is swallowed silently.
                        string searchURL = UserSettings.Instance.OnlineResources[this.SelectedOnlineResourceIndex].SearchUrl;
                        Process.Start(searchURL + Uri.EscapeDataString(_text ?? string.Empty));
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        public ICommand ToggleHighlightOptionsCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // The parameter must be a bool, or the cast throws.
                    var open = (bool)param;
                    if (open)
                    {
                        this.NotifyStateChanged(ExtrasPanelStates.HighlightOpen, true);
                    }
                    else
                    {
                        this.NotifyStateChanged(ExtrasPanelStates.Closed, true);
                    }
                });
            }
        }

        public ICommand ToggleReferenceOptionsCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    var open = (bool)param;
                    this.NotifyStateChanged(open ? ExtrasPanelStates.ReferenceOpen : ExtrasPanelStates.Closed, true);
                });
            }
        }

        private enum ExtrasPanelStates
        {
            Closed,
            HighlightOpen,
            ReferenceOpen
        }

        /// <summary>
        /// Every annotation, whether a highlight or a note, is stored in the document settings and
        /// published as soon as it is created.
        /// </summary>
        private AnnotationInfo CreateAnnotation(Color color, String note)
        {
            var annotation = new AnnotationInfo
            {
                TextRange = _textRange,
                Text = _text,
                Color = color,
                Note = note
            };

            _documentSource.DocumentSettings.Annotations.Add(annotation);
            _eventAggregator.Publish(annotation);

            return annotation;
        }
    }
}
