/*
 * Drives the reading side bar: which tab is selected, whether the bar is expanded, and which panel
 * view is shown inside it. A panel is named by a type-name string (_currentViewType), taken from a
 * tab's Tag or from GetViewTypeFromIndex, and is created by reflection in LoadView only while the
 * bar is expanded. Expanding and collapsing publish SideBarChangedMessage so other views can
 * react. Annotation and side-bar messages open the Notes or Highlights panel. Document-structure
 * and pagination messages store the structure for the search panel and enable search once
 * pagination is complete.
 */
using System;
using System.Linq.Expressions;
using System.Printing;
using System.Windows.Controls;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Configuration;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Messaging;
using TORVALIX.Windows;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class SideBarViewModel : ApplicationViewModel,
        IEventSink<SideBarMessage>,
        IEventSink<AnnotationInfo>,
        IEventSink<DocumentStructureReadyMessage>,
        IEventSink<PartPaginatedMessage>
    {
        #region Fields
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// -1 means no tab is selected until a command, message or binding picks one.
        /// </summary>
        private int _selectedTabIndex = -1;
        private TabItem _selectedTabItem;
        private string _currentSearchQuery;
        /// <summary>
        /// Type name of the panel to show. It is kept even while the bar is collapsed, so a later
        /// Expand can load it.
        /// </summary>
        private string _currentViewType;
        private ExpandedStates _expandedState = ExpandedStates.Collapsed;
        private bool _isSearchEnabled;
        /// <summary>
        /// TextBox passed in by FocusSearchTab. FocusSearchBox uses it, so that command relies on
        /// FocusSearchTab having run first.
        /// </summary>
        private TextBox _searchBox;
        private ApplicationView _currentView;
        private IDocumentStructure _structure;
        #endregion
        #region Constructors
        public SideBarViewModel()
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _eventAggregator.Subscribe<SideBarMessage>(this);
            _eventAggregator.Subscribe<AnnotationInfo>(this);
            _eventAggregator.Subscribe<DocumentStructureReadyMessage>(this);
            _eventAggregator.Subscribe<PartPaginatedMessage>(this);

            // _structure is still null at this point, so this always sets IsSearchEnabled to
            // false. Search turns on only when a structure or pagination message reports that
            // pagination is complete.
            IsSearchEnabled = (_structure != null && DocumentStructureHelper.GetIsPaginationCompleted(_structure));
        }
        #endregion

        #region Overrides
        public override void Release()
        {
            base.Release();
            _eventAggregator.Unsubscribe<SideBarMessage>(this);
            _eventAggregator.Unsubscribe<AnnotationInfo>(this);
            _eventAggregator.Unsubscribe<DocumentStructureReadyMessage>(this);
            _eventAggregator.Unsubscribe<PartPaginatedMessage>(this);
        }
        #endregion

        #region Properties
        public IDocumentSource DocumentSource { get; set; }

        /// <summary>
        /// Each read of these command properties returns a new RelayCommand instance.
        /// </summary>
        public ICommand ExpandCommand
        {
            get { return new RelayCommand(param => Expand()); }
        }

        public ICommand CollapseCommand
        {
            get { return new RelayCommand(param => Collapse()); }
        }

        public ICommand FocusSearchTab
        {
            get
            {
                return new RelayCommand(param =>
                                            {
                                                _searchBox = param as TextBox;
                                                SelectedTabIndex = (int)SideBarTabs.Search;
                                            });
            }
        }

        public ICommand FocusSearchBox
        {
            get { return new RelayCommand(param => _searchBox.Focus()); }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                _selectedTabIndex = value;
                NotifyPropertyChanged(() => SelectedTabIndex);
            }
        }

        public TabItem SelectedTabItem
        {
            get { return _selectedTabItem; }
            set
            {
                _selectedTabItem = value;
                if (value != null)
                {
                    // The tab's Tag must hold the panel's type name as a string; any other Tag
                    // type makes this cast throw.
                    var viewType = (string)value.Tag;

                    // The panel loads at once only when the bar is expanded and the tab changed.
                    // Otherwise the type is just remembered for the next Expand.
                    if (!string.IsNullOrEmpty(viewType) &&
                        viewType != _currentViewType &&
                        ExpandedState == ExpandedStates.Expanded)
                    {
                        LoadView(viewType);
                    }

                    _currentViewType = viewType;
                }
            }
        }

        public ApplicationView CurrentView
        {
            get { return _currentView; }
            private set
            {
                _currentView = value;
                NotifyPropertyChanged("CurrentView");
            }
        }

        public string CurrentSearchQuery
        {
            get { return _currentSearchQuery; }
            set
            {
                // The literal "Search book" is never stored as a query, and an unchanged query
                // does not re-run the update. A real new query switches to the Search tab and
                // pushes the query into an open search panel.
                if (_currentSearchQuery != value && value != "Search book")
                {
                    _currentSearchQuery = value;
                    SelectedTabIndex = (int)SideBarTabs.Search;
                    UpdateCurrentViewForSearch();
                }
            }
        }

        public ExpandedStates ExpandedState
        {
            get { return _expandedState; }
            set
            {
                _expandedState = value;
                NotifyStateChanged(ExpandedState, true);
            }
        }

        public bool IsSearchEnabled
        {
            get { return _isSearchEnabled; }
            set
            {
                _isSearchEnabled = value;
                NotifyPropertyChanged(() => IsSearchEnabled);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// ExpandedState is set before LoadView so the state notification goes out first. LoadView
        /// returns early if _currentViewType is empty or that panel type is already shown.
        /// </summary>
        public void Expand()
        {
            ExpandedState = ExpandedStates.Expanded;
            LoadView(_currentViewType);
            _eventAggregator.Publish(new SideBarChangedMessage(true));
        }
        
        /// <summary>
        /// When the bar is collapsed, Expand does the loading itself. Calling LoadView as well
        /// would be redundant, because the same-type check would skip it.
        /// </summary>
        public void GoToViewType(string viewType, int selectedIndex)
        {
            SelectedTabIndex = selectedIndex;
            _currentViewType = viewType;

            if (ExpandedState == ExpandedStates.Expanded)
            {
                LoadView(_currentViewType);
            }
            else
            {
                Expand();
            }
        }

        /// <summary>
        /// After collapsing, a FocusMessage asks for keyboard focus to go back to the element named
        /// "PageViewer".
        /// </summary>
        public void Collapse()
        {
            ExpandedState = ExpandedStates.Collapsed;
            _eventAggregator.Publish(new SideBarChangedMessage(false));
            _eventAggregator.Publish(new FocusMessage { ElementName = "PageViewer" });
        }

        public void DisplayNote(AnnotationInfo note)
        {
            SelectedTabIndex = (int)SideBarTabs.Notes;
            _currentViewType = GetViewTypeFromIndex(SideBarTabs.Notes);
            Expand();

            // Timer delay so that the nested view has a chance to be created
            AnimationHelper.Delay(TimeSpan.FromMilliseconds(200), () =>
                {
                    var viewModel = CurrentView.DataContext as NotesPanelViewModel;
                    if (viewModel != null)
                    {
                        viewModel.DisplayNote(note, true);
                    }
                });
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Hands the current structure and query to an open search panel's view model. If no search
        /// panel is shown, nothing happens; the query is applied later when LoadView creates one.
        /// </summary>
        private void UpdateCurrentViewForSearch()
        {
            if (CurrentView is SearchPanelView)
            {
                var currentView = CurrentView as SearchPanelView;
                if (currentView != null && (currentView.DataContext != null &&
                    currentView.DataContext is SearchPanelViewModel))
                {
                    (currentView.DataContext as SearchPanelViewModel).DocumentStructure = _structure;
                    (currentView.DataContext as SearchPanelViewModel).CurrentQuery = _currentSearchQuery;
                }
            }
        }

        private void LoadView(string type)
        {
            LoadView(type, false);
        }

        /// <summary>
        /// force recreates the panel even when the same type is already displayed; RefreshView uses
        /// this.
        /// </summary>
        private void LoadView(string type, bool force)
        {
            if (string.IsNullOrEmpty(type))
            {
                return;
            }

            // Type.GetType without throwing returns null for an unknown name, which never equals a
            // real view's type, so the code goes on to the throwing lookup below.
            if (!force && CurrentView != null &&  Type.GetType(type) == CurrentView.GetType())
            {
                return;
            }

            try
            {
                // Type.GetType(type, true) throws when the name cannot be resolved. That
                // exception, or any thrown by the constructor, ends up in the catch below.
                CurrentView = Activator.CreateInstance(Type.GetType(type, true)) as ApplicationView;

                if (CurrentView is SearchPanelView)
                {
                    UpdateCurrentViewForSearch();
                }
            }
            catch
            {
                Console.WriteLine("Could not create instance of type " + type);
                // On failure the panel is cleared and the type is reset to empty. Expand then
                // loads nothing until a tab with a valid type is selected.
                CurrentView = null;
                _currentViewType = string.Empty;
            }
        }

        private void RefreshView()
        {
            LoadView(_currentViewType, true);
        }
        #endregion
        #region Event handling
        /// <summary>
        /// Only an expand request for the Notes tab that carries an annotation does anything on
        /// expand. A collapse request also clears the remembered type, so the next Expand shows no
        /// new panel.
        /// </summary>
        public void HandleEvent(SideBarMessage publishedEvent)
        {
            if (publishedEvent.Expand)
            {
                if (publishedEvent.Annotation != null &&
                    publishedEvent.ActivateTab == SideBarTabs.Notes)
                {
                    DisplayNote(publishedEvent.Annotation);
                }
            }
            else
            {
                _currentViewType = string.Empty;
                Collapse();
            }
        }

        /// <summary>
        /// A note switches to the Notes tab and a plain highlight to the Highlights tab. Expand
        /// loads the matching panel synchronously, and a new note is then added to the notes view
        /// model if that panel was created.
        /// </summary>
        public void HandleEvent(AnnotationInfo note)
        {
            //
            // An annotation has been created or edited. Show the notes panel
            // or highlights panel
            //
            if (note.HasNote)
            {
                SelectedTabIndex = (int)SideBarTabs.Notes;
            }
            else
            {
                SelectedTabIndex = (int)SideBarTabs.Highlights;
            }
            _currentViewType = GetViewTypeFromIndex((SideBarTabs)SelectedTabIndex);
            Expand();

            if (note.HasNote)
            {
                // If we opened the notes panel we need to add the new note to it
                var viewModel = CurrentView.DataContext as NotesPanelViewModel;
                if (viewModel != null) viewModel.AddNewNote(note);
            }
        }

        /// <summary>
        /// Returns Type.ToString(), the namespace-qualified name that LoadView resolves with
        /// Type.GetType. The Bookmarks tab maps to FavoritesPanelView, and an unknown tab gives an
        /// empty string, which LoadView ignores.
        /// </summary>
        private string GetViewTypeFromIndex(SideBarTabs tab)
        {
            switch (tab)
            {
                case SideBarTabs.TableOfContents:
                    return typeof(TableOfContentsPanelView).ToString();

                case SideBarTabs.Notes:
                    return typeof(NotesPanelView).ToString();

                case SideBarTabs.Highlights:
                    return typeof(HighlightsPanelView).ToString();

                case SideBarTabs.Bookmarks:
                    return typeof(FavoritesPanelView).ToString();

                case SideBarTabs.Search:
                    return typeof(SearchPanelView).ToString();

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only this message stores the structure. PartPaginatedMessage below just refreshes the
        /// search flag, because pagination proceeds part by part.
        /// </summary>
        public void HandleEvent(DocumentStructureReadyMessage publishedEvent)
        {
            _structure = publishedEvent.DocumentStructure;
            IsSearchEnabled = DocumentStructureHelper.GetIsPaginationCompleted(publishedEvent.DocumentStructure);
        }

        public void HandleEvent(PartPaginatedMessage publishedEvent)
        {
            IsSearchEnabled = DocumentStructureHelper.GetIsPaginationCompleted(publishedEvent.DocumentStructure);
        }
        #endregion
    }
}
