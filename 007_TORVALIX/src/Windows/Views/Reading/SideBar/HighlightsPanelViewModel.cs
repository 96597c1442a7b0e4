/*
 * Backs a sidebar list of highlights in the open document. It filters the document's annotations
 * to valid ones without notes, and exposes them unsorted, by text position or newest first. It
 * re-raises its derived properties whenever the collection or an item changes. Selecting an entry
 * publishes a go-to-position message and sets a flag so the position change that follows does not
 * clear the selection. Sharing checks stored Facebook or Twitter credentials, opens a connect
 * dialog when they are missing and shares after it closes with credentials present. Release must
 * be called to undo the document subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Globalization;
using TORVALIX.Messaging;
using TORVALIX.Navigation;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views.Shared;
using Microsoft.Practices.ServiceLocation;
using TweetSharp;
using Facebook;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class HighlightsPanelViewModel : ApplicationViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly DocumentSettings _documentSettings;
        /// <summary>
        /// Set when this view model itself triggers navigation, so OnCurrentPositionChanged skips
        /// clearing CurrentEntry for the next position change only.
        /// </summary>
        private bool _ignoreNextPositionChange;
        /// <summary>
        /// The annotation being shared, set by the share commands and read later by dialog-closing
        /// handlers and completion callbacks, so a newer share request overwrites it.
        /// </summary>
        private AnnotationInfo _sharedAnnotation;

        /// <summary>
        /// Setting a non-null entry navigates the reader to the start of its text range; setting
        /// null only raises the change notification.
        /// </summary>
        public AnnotationInfo CurrentEntry
        {
            get
            {
                return _currentEntry;
            }
            set
            {
                _currentEntry = value;
                if (_currentEntry != null)
                {
                    // Set before publishing so that the position change caused by this navigation
                    // is not taken as the reader moving away from the entry.
                    _ignoreNextPositionChange = true;
                    _eventAggregator.Publish<Mirevex.Windows.Views.Messaging.GoToPositionMessage>(
                        new Mirevex.Windows.Views.Messaging.GoToPositionMessage(_currentEntry.TextRange.Start));
                }
                NotifyPropertyChanged(() => CurrentEntry);
            }
        }
        private AnnotationInfo _currentEntry;

        public int HighlightCount
        {
            // Enumerates the filtered query on every read; nothing is cached.
            get { return Highlights.Count();  }
        }

        public ICommand DeleteHighlightCommmand
        {
            get
            {
                // Each read creates a new command; the parameter is cast with as, so a value of
                // another type reaches DeleteHighlight as null.
                return new RelayCommand(param => DeleteHighlight(param as AnnotationInfo));
            }
        }

        public ICommand ShareOnFacebookCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Stored before the credential check because on the dialog path the share
                    // happens later, from OnFacebookDialogClosing.
                    _sharedAnnotation = param as AnnotationInfo;

                    // check for a facebook token, and prompt or share
                    if (String.IsNullOrEmpty(UserSettings.Instance.FacebookAccessToken) ||
                        String.IsNullOrEmpty(UserSettings.Instance.FacebookUsername))
                    {
                        // Subscribed only on this path; the handler unsubscribes itself on its
                        // first Closing event, so each prompt leads to at most one share.
                        DialogViewModel.Instance.Closing += OnFacebookDialogClosing;
                        DialogViewModel.Instance.Navigate(new NavigationItem<FacebookConnectView>());
                    }
                    else
                    {
                        ShareHighlightOnFacebook(_sharedAnnotation);
                    }
                });
            }
        }
        public ICommand ShareOnTwitterCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Stored first for the same reason as the Facebook command:
                    // OnTwitterDialogClosing shares it after the dialog closes.
                    _sharedAnnotation = param as AnnotationInfo;

                    // check for a twitter access token, and prompt or share
                    if (String.IsNullOrEmpty(UserSettings.Instance.TwitterAccessToken) ||
                        String.IsNullOrEmpty(UserSettings.Instance.TwitterTokenSecret))
                    {
                        DialogViewModel.Instance.Closing += OnTwitterDialogClosing;
                        DialogViewModel.Instance.Navigate(new NavigationItem<TwitterConnectView>());
                    }
                    else
                    {
                        ShareHighlightOnTwitter(_sharedAnnotation);
                    }
                });
            }
        }

        public SortType SelectedSort
        {
            get
            {
                // Kept in user settings rather than a field; SortedHighlights is notified as well
                // because its order depends on this value.
                return UserSettings.Instance.HighlightsSortPreference;
            }
            set
            {
                UserSettings.Instance.HighlightsSortPreference = value;
                NotifyPropertyChanged("SelectedSort");
                NotifyPropertyChanged("SortedHighlights");
            }
        }

        public IEnumerable<SortType> SortTypes
        {
            get
            {
                // Only these two values are offered, so the default branch in SortedHighlights is
                // reached only if the stored preference holds another value.
                return new[] { SortType.DateAdded, SortType.SortOrder };
            }
        }

        public IEnumerable<AnnotationInfo> SortedHighlights
        {
            get
            {
                // SortOrder sorts by text-range start ascending, giving reading order; DateAdded
                // sorts by Created descending so the newest highlight comes first.
                switch (SelectedSort)
                {
                    case (SortType.SortOrder):
                        return Highlights.OrderBy(h => h.TextRange.Start);
                    case (SortType.DateAdded):
                        return Highlights.OrderByDescending(h => h.Created);
                    default:
                        return Highlights;

                }
            }
        }


        public IEnumerable<AnnotationInfo> Highlights
        {
            get
            {
                // Annotations that have a note or an invalid text range are left out; the query is
                // lazy, so each read reflects the collection as it is then.
                return _documentSettings.Annotations.Where(h => h.TextRange.IsValid && !h.HasNote);
            }
        }


        public HighlightsPanelViewModel()
            : base()
        {
            // Takes the document settings of the source current at construction; the handlers
            // attached here stay attached until Release.
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            var documentSourceProvider = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();

            _documentSettings = documentSourceProvider.DocumentSource.DocumentSettings;
            _documentSettings.Annotations.CollectionChanged += RefreshHighlights;
            _documentSettings.Annotations.ItemPropertyChanged += RefreshHighlights;

            _documentSettings.CurrentPositionChanged += OnCurrentPositionChanged;
        }


        public override void Release()
        {
            // Detaches exactly the handlers the constructor attached, so the document settings
            // stop calling into this view model.
            _documentSettings.Annotations.CollectionChanged -= RefreshHighlights;
            _documentSettings.Annotations.ItemPropertyChanged -= RefreshHighlights;

            _documentSettings.CurrentPositionChanged -= OnCurrentPositionChanged;

            base.Release();
        }

        private void RefreshHighlights(object sender, EventArgs e)
        {
            // One handler serves both collection and item changes and re-notifies every derived
            // property, since none of them is cached.
            NotifyPropertyChanged(() => Highlights);
            NotifyPropertyChanged(() => SortedHighlights);
            NotifyPropertyChanged(() => HighlightCount);
        }
        private void DeleteHighlight(AnnotationInfo highlight)
        {
            // Removes only a highlight that is present, so a repeated delete changes nothing.
            if (_documentSettings.Annotations.Contains(highlight))
            {
                _documentSettings.Annotations.Remove(highlight);
            }
        }

        private void OnCurrentPositionChanged(object sender, EventArgs e)
        {
            //clear current entry autoscroll preventing message
            if (!_ignoreNextPositionChange)
                CurrentEntry = null;
            // Reset after every change, so the suppression set by CurrentEntry covers exactly one
            // position change.
            _ignoreNextPositionChange = false;
        }

        private void OnFacebookDialogClosing(object sender, EventArgs e)
        {
            // wait for the dialog to close, or we get a web view displayed while navigating because 
            // we request an access token
            DialogViewModel.Instance.Closing -= OnFacebookDialogClosing;
            // Shares only if the dialog left both token and username set; closing without
            // connecting drops the pending share.
            if (!String.IsNullOrEmpty(UserSettings.Instance.FacebookAccessToken) && !String.IsNullOrEmpty(UserSettings.Instance.FacebookUsername))
                ShareHighlightOnFacebook(_sharedAnnotation);
        }

        private void OnTwitterDialogClosing(object sender, EventArgs e)
        {
            // wait for the dialog to close, or we get a web view displayed while navigating
            DialogViewModel.Instance.Closing -= OnTwitterDialogClosing;
            // Shares only if both token and secret are now set; otherwise the pending share is
            // dropped.
            if (!String.IsNullOrEmpty(UserSettings.Instance.TwitterAccessToken) && !String.IsNullOrEmpty(UserSettings.Instance.TwitterTokenSecret))
                ShareHighlightOnTwitter(_sharedAnnotation);
        }

        private void ShareHighlightOnFacebook(AnnotationInfo highlight)
        {
            // Nothing is posted unless the user confirms.
            if (MessageDialog.AlertYesNoCloseFast(LocalizedStrings.Lookup("sharing_confirm_facebook")))
            {
                var facebookClient = new FacebookClient(UserSettings.Instance.FacebookAccessToken);
                dynamic postParameters = new System.Dynamic.ExpandoObject();
                // Title, author and book are looked up again through the service locator, so they
                // come from the document source current at share time.
                postParameters.message = LocalizedStrings.Lookup("sharing_shared_from") + " '" + ServiceLocator.Current.GetInstance<DocumentSourceProvider>().DocumentSource.DocumentSettings.Book.Title + "'";
                postParameters.link = TORVALIX.Configuration.Platform.Instance.StoreUrl;
                postParameters.picture = GetCoverImage(ServiceLocator.Current.GetInstance<DocumentSourceProvider>().DocumentSource.DocumentSettings.Book);
                postParameters.name = String.Format("{0} by {1}"
                    , ServiceLocator.Current.GetInstance<DocumentSourceProvider>().DocumentSource.DocumentSettings.Book.Title
                    , ServiceLocator.Current.GetInstance<DocumentSourceProvider>().DocumentSource.DocumentSettings.Book.Author);
                // Shows a one-based page: PageIndex 4 is captioned as page 5.
                postParameters.caption = LocalizedStrings.Lookup("acc_reading_view_page_slider") + " " + (_sharedAnnotation.PageIndex.Value + 1).ToString();
                postParameters.description = "\"" + highlight.Text + "\"";
                postParameters.privacy = new { value = "ALL_FRIENDS" };

                // post it and have a look at the response on PostCompleted
                facebookClient.PostCompleted += OnPostCompleted;
                facebookClient.PostAsync("me/feed", postParameters);

                // Marked as shared as soon as the post starts; OnPostCompleted sets it back to
                // false on error.
                _sharedAnnotation.IsSharedOnFacebook = true;
            }
        }

        /// <summary>
        /// Unsubscribes itself from the client so it runs once per post; it updates
        /// _sharedAnnotation, which holds the latest share request.
        /// </summary>
        void OnPostCompleted(object sender, FacebookApiEventArgs e)
        {
            // remove the event handler
            var client = sender as FacebookClient;
            client.PostCompleted -= OnPostCompleted;

            // check for an error
            if (e.Error != null)
            {
                _sharedAnnotation.IsSharedOnFacebook = false;

                // An OAuth error is treated as a credential failure: the stored credentials are
                // cleared and the connect dialog reopens, which shares the same annotation again
                // if it closes with new credentials.
                if (e.Error is FacebookOAuthException)
                {
                    Execute.OnUIThread(() =>
                    {
                        // clear the settings and ask for them again
                        UserSettings.Instance.FacebookAccessToken = null;
                        UserSettings.Instance.FacebookUsername = null;
                        DialogViewModel.Instance.Closing += OnFacebookDialogClosing;
                        DialogViewModel.Instance.Navigate(new NavigationItem<FacebookConnectView>());
                    });
                }
                else
                {
                    // Any other error is only shown to the user; the credentials are kept.
                    MessageDialog.Alert(e.Error.Message);
                }
            }
        }

        private void ShareHighlightOnTwitter(AnnotationInfo highlight)
        {
            if (MessageDialog.AlertYesNoCloseFast(LocalizedStrings.Lookup("sharing_confirm_twitter")))
            {
                // connect to twitter
                var service = new TwitterService(TORVALIX.Configuration.Platform.Instance.TwitterAppId, TORVALIX.Configuration.Platform.Instance.TwitterAppSecret);
                service.AuthenticateWith(UserSettings.Instance.TwitterAccessToken, UserSettings.Instance.TwitterTokenSecret);

                // prepare the tweet - subtract 20 chars for the title and 3 chars for " ..."
                var documentSourceProvider = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
                var documentSource = documentSourceProvider.DocumentSource;

                string bookTitle = documentSource.DocumentSettings.Book.Title;
                // Titles over 20 characters keep their first 20 plus "...", so a 25-character
                // title becomes 23 characters.
                if (bookTitle.Length > 20)
                {
                    bookTitle = bookTitle.Substring(0, 20) + "...";
                }

                var tweet = LocalizedStrings.Lookup("sharing_shared_from") + " " + bookTitle + ": ";
                // Leaves 2 characters for the quotation marks so the tweet stays within 140. For
                // example, a 30-character prefix gives a limit of 108, and a 200-character
                // highlight is cut to 105 characters plus "...", 108 in all.
                var limit = 140 - tweet.Length - 2;
                var highlightText = highlight.Text;
                if (highlightText.Length > limit)
                {
                    highlightText = highlightText.Substring(0, limit - 3) + "...";
                }
                tweet += "\"" + highlightText + "\"";

                // Set before sending; the completion step on the UI thread clears it if no status
                // came back.
                _sharedAnnotation.IsSharedOnTwitter = true;
                // send it in the background and handle error in the completion
                var backgroundWorker = new System.ComponentModel.BackgroundWorker();
                // Runs on a worker thread; settings, dialog and annotation changes are marshalled
                // back with Execute.OnUIThread.
                backgroundWorker.DoWork += (s, e) =>
                {
                    TwitterStatus status = null;
                    try
                    {
                        status = service.SendTweet(tweet);
                    }
                    catch
                    {
                        // Any exception from sending is treated as a credential failure: the
                        // tokens are cleared and the connect dialog reopens, which retries the
                        // share once it closes with credentials.
                        Execute.OnUIThread(() =>
                        {
                            // clear the settings and ask for them again
                            UserSettings.Instance.TwitterAccessToken = null;
                            UserSettings.Instance.TwitterTokenSecret = null;
                            DialogViewModel.Instance.Closing += OnTwitterDialogClosing;
                            DialogViewModel.Instance.Navigate(new NavigationItem<TwitterConnectView>());
                        });
                    }

                    // Runs whether or not sending threw; a null status, including the one left
                    // after an exception, resets the shared flag.
                    Execute.OnUIThread(() =>
                    {
                        if (status == null)
                        {
                            _sharedAnnotation.IsSharedOnTwitter = false;
                        }
                    });
                };

                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Builds a cover image URL from the book's ISBN, with the same value filling both the
        /// NotFound and Size parameters.
        /// </summary>
        private static string GetCoverImage(Book book)
        {
            return string.Format("http://images.coverservice.example/CC2Images/Image.aspx?SystemID=TORVALIX&Source=BT&Category=FC&Sequence=1&NotFound={0}&Size={0}&IdentifierID=I&IdentifierValue={1}",
                "L",
                book.Isbn);
        }
    }
}
