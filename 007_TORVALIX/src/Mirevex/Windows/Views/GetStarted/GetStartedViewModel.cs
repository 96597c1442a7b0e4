/*
 * Runs the get-started screen. The user picks a library by country, by state or by keyword search,
 * and each list is fetched from a vendor client on a background worker. Once a library is chosen,
 * the screen learns which credential fields it needs, then creates an account or signs in before
 * navigating to the library view. Bound credential properties write straight through to the
 * current user's settings, while loading, orientation, connectivity, user type and panel
 * visibility are reported through NotifyStateChanged. Initialize and the constructor attach
 * handlers to shared models, and Release detaches all of them, so the two ends must be paired. A
 * panel of up to three free local sample books follows the library's book collection, and tour
 * messages can open a sample or focus a sign-up button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Diagnostics;
using TORVALIX.Globalization;
using TORVALIX.Messaging;
using TORVALIX.Models;
using TORVALIX.Navigation;
using TORVALIX.Net;
using TORVALIX.Security;
using TORVALIX.Windows;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Controls;
using Microsoft.Practices.Prism.Regions;

namespace TORVALIX.Mirevex.Windows.Views.GetStarted
{
    /// <summary>
    /// Implementing IEventSink for TourMessage lets the constructor subscribe this instance to the
    /// event aggregator, and HandleEvent receives each message.
    /// </summary>
    public class GetStartedViewModel : ApplicationViewModel, TORVALIX.Messaging.IEventSink<TORVALIX.Mirevex.Windows.Views.Messaging.TourMessage>
    {
        #region Properties

        /// <summary>
        /// Resolved from the service locator in the constructor and kept so that Release
        /// unsubscribes from the same aggregator instance.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Filled by the landscape and portrait Loaded commands the first time each button reports
        /// in. HandleEvent focuses one of these buttons when the tour asks for account creation.
        /// </summary>
        private System.Windows.Controls.Button _landscapeSignUpButton;
        private System.Windows.Controls.Button _portraitSignUpButton;
        /// <summary>
        /// Built once per view model from the configured vendor URL and shared by the country,
        /// state, library and authentication lookups.
        /// </summary>
        private readonly TORVALIX.Security.MidezoVendorClient _midezoVendorClient;
        /// <summary>
        /// Decides inside Login whether CreateAccount (New) or Login (Returning) is called. It
        /// starts as Returning and is changed by the show sign-in, show sign-up and user-type
        /// commands, and by Initialize's automatic sign-in.
        /// </summary>
        private UserStates _userState = UserStates.Returning;

        /// <summary>
        /// ValidatePasswordCommand passes one of these values to NotifyStateChanged after each
        /// check of the password box.
        /// </summary>
        private enum PasswordValidationStates
        {
            Valid,
            Invalid,
        }

        /// <summary>
        /// A single rule instance is reused for every password validation.
        /// </summary>
        private readonly PasswordRule _passwordValidationRule = new PasswordRule();

        private enum UserStates
        {
            New,
            Returning,
        }

        /// <summary>
        /// Passed to NotifyStateChanged to show or hide the sign-in panel.
        /// </summary>
        private enum SignInPanelStates
        {
            Hidden,
            Visible,
        }

        private bool _usernameRequired;
        /// <summary>
        /// Becomes true only after a library has been chosen and its info fetched. Choosing a new
        /// country or state sets it back to false.
        /// </summary>
        public bool UserNameRequired
        {
            get
            {
                return _usernameRequired;
            }
            set
            {
                _usernameRequired = value;
                NotifyPropertyChanged(() => UserNameRequired);
            }
        }

        // bound with username in panel
        public string UserName
        {
            // Reads through to the current user instead of a field, so it yields null whenever
            // CurrentUser is not a UserSettings.
            get
            {
                var userSettings = AuthenticationModel.Current.CurrentUser as UserSettings;
                if (userSettings != null)
                    return userSettings.Username;
                return null;
            }
            // When there is no UserSettings user, the value is dropped but the change is still
            // announced.
            set
            {
                var userSettings = AuthenticationModel.Current.CurrentUser as UserSettings;
                if (userSettings != null)
                    userSettings.Username = value;
                NotifyPropertyChanged(() => UserName);
            }
        }

        private bool _passwordRequired;
        /// <summary>
        /// Receives the same value as UserSettings.Instance.LibraryPinRequired when a library's
        /// info is fetched, because both are set by one chained assignment.
        /// </summary>
        public bool PasswordRequired
        {
            get
            {
                return _passwordRequired;
            }
            set
            {
                _passwordRequired = value;
                NotifyPropertyChanged(() => PasswordRequired);
            }
        }

        // bound with password in panel
        public string Password
        {
            // Like UserName, this reads the current user's settings and yields null when there is
            // no UserSettings user.
            get
            {
                var userSettings = AuthenticationModel.Current.CurrentUser as UserSettings;
                if (userSettings != null)
                    return userSettings.Password;
                return null;
            }
            set
            {
                // A value set while no UserSettings user exists is not stored anywhere.
                var userSettings = AuthenticationModel.Current.CurrentUser as UserSettings;
                if (userSettings != null)
                    userSettings.Password = value;
                NotifyPropertyChanged(() => Password);
            }
        }

        private string _librarySearchKeyword;
        public string LibrarySearchKeyword
        {
            get { return _librarySearchKeyword; }
            set
            {
                _librarySearchKeyword = value;
                NotifyPropertyChanged(() => LibrarySearchKeyword);
            }
        }

         /// <summary>
         /// Choosing a country hides the credential fields, clears the search flag and starts the
         /// state lookup for that country. A null or empty value is ignored, so it neither stores
         /// nor searches.
         /// </summary>
         private string _selectedLibraryCountry;
        public string SelectedLibraryCountry
        {
            get { return _selectedLibraryCountry; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _selectedLibraryCountry = value; 
                    UserNameRequired = false;
                    PasswordRequired = false;
                    LibraryCountryIsSelected = true;
                    SearchCriteriaIsSelected = false;
                    SearchAndLoadStates(_selectedLibraryCountry);
                    NotifyPropertyChanged(() => SelectedLibraryCountry);
                }
            }
        }
        
        private bool _libraryCountryIsSelected;
        public bool LibraryCountryIsSelected
        {
            get { return _libraryCountryIsSelected; }
            set
            {
                _libraryCountryIsSelected = value;
                NotifyPropertyChanged(() => LibraryCountryIsSelected);
            }
        }

        /// <summary>
        /// A null assignment is ignored, so once a list is loaded it can be replaced but never
        /// cleared.
        /// </summary>
        private ObservableCollection<ComboBoxItemString> _libraryCountryComboBoxItems;
        public ObservableCollection<ComboBoxItemString> LibraryCountries
        {
            get { return _libraryCountryComboBoxItems; }
            set { if (value != null)
            {
                _libraryCountryComboBoxItems = value;
                NotifyPropertyChanged(() => LibraryCountries);
            }
            }
        }

        /// <summary>
        /// Like LibraryCountries, this drops null assignments, so an earlier state list stays until
        /// a new one arrives.
        /// </summary>
        private ObservableCollection<ComboBoxItemString> _libraryStateComboBoxItems;
        public ObservableCollection<ComboBoxItemString> LibraryStates
        {
            get { return _libraryStateComboBoxItems; }
            set { if (value != null)
            {
                _libraryStateComboBoxItems = value;
                NotifyPropertyChanged(() => LibraryStates);
            }
            }
        }

        /// <summary>
        /// Choosing a state hides the credential fields and immediately runs a library search by
        /// state only, with no keyword. Empty or null values are ignored.
        /// </summary>
        private string _selectedLibraryState;
        public string SelectedLibraryState
        {
            get { return _selectedLibraryState; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _selectedLibraryState = value;
                    UserNameRequired = false;
                    PasswordRequired = false;
                    SearchCriteriaIsSelected = true;
                    SearchAndLoadLibraries(_selectedLibraryState, null);
                    NotifyPropertyChanged(() => SelectedLibraryState);
                }
            }
        }

        private bool _searchCriteriaIsSelected;
        public bool SearchCriteriaIsSelected
        {
            get { return _searchCriteriaIsSelected; }
            set
            {
                _searchCriteriaIsSelected = value;
                NotifyPropertyChanged(() => SearchCriteriaIsSelected);
            }
        }

        /// <summary>
        /// Unlike the country and state lists, this accepts null.
        /// </summary>
        private ObservableCollection<ComboBoxItemString> _librariesByState;
        public ObservableCollection<ComboBoxItemString> LibrariesByState
        {
            get { return _librariesByState; }
            set
            {
                _librariesByState = value;
                NotifyPropertyChanged(() => LibrariesByState);
            }
        }

        /// <summary>
        /// A non-empty id is written to the current user's LibraryId, and then the library's
        /// required sign-in fields are looked up.
        /// </summary>
        private string _selectedLibraryId;
        public string SelectedLibraryId
        {
            get { return _selectedLibraryId; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _selectedLibraryId = value;
                    ((UserSettings)AuthenticationModel.Current.CurrentUser).LibraryId = _selectedLibraryId;
                    ShowRequiredLibraryAuthenticationFields(_selectedLibraryId);
                    NotifyPropertyChanged(() => SelectedLibraryId);
                }
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand. The parameter is taken to be the
        /// TouchEnabledPasswordBox; its text is checked against the shared rule with the current
        /// culture, and the outcome is reported as Valid or Invalid.
        /// </summary>
        public ICommand ValidatePasswordCommand
        {
            get
            {
                return new RelayCommand(param =>
                            {
                                TORVALIX.Windows.Controls.TouchEnabledPasswordBox password = param as TORVALIX.Windows.Controls.TouchEnabledPasswordBox;
                                var state = _passwordValidationRule.Validate(password.Password, System.Globalization.CultureInfo.CurrentCulture).IsValid ? PasswordValidationStates.Valid : PasswordValidationStates.Invalid;
                                NotifyStateChanged(state, true);
                            });
            }
        }

        public string ConfirmationPassword { get; set; } // bound with confirmation password in panel

        public bool RememberPassword // bound with remember password checkbox in panel
        {
            get
            {
                // Backed by the UserSettings singleton, not by CurrentUser like UserName and
                // Password.
                return UserSettings.Instance.RememberPassword;
            }
            set
            {
                UserSettings.Instance.RememberPassword = value;
                NotifyPropertyChanged(() => RememberPassword);
            }
        }

        /// <summary>
        /// Filled by Initialize and kept in step with the library by OnBooksCollectionChanged,
        /// capped at three entries.
        /// </summary>
        public ObservableCollection<LibraryBookViewModel> SampleBookViewModels { get; set; }

        /// <summary>
        /// Clears every field of the panel and hides it. The three selection fields are written
        /// directly because their setters ignore empty strings and would start lookups, so each
        /// change is announced by hand. UserName and Password go through their setters and so also
        /// blank the current user's values.
        /// </summary>
        public ICommand CancelSignInCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    UserName = "";
                    UserNameRequired = false;
                    Password = "";
                    PasswordRequired = false;
                    LibraryCountryIsSelected = false;
                    SearchCriteriaIsSelected = false;
                    LibrarySearchKeyword = "";
                    _selectedLibraryCountry = "";
                    NotifyPropertyChanged(() => SelectedLibraryCountry);
                    _selectedLibraryState = "";
                    NotifyPropertyChanged(() => SelectedLibraryState);
                    _selectedLibraryId = "";
                    NotifyPropertyChanged(() => SelectedLibraryId);

                    NotifyStateChanged(SignInPanelStates.Hidden);
                });
            }
        }

        /// <summary>
        /// The user name doubles as the e-mail address. Only a name that passes UserEmailRule is
        /// sent to EmailPassword; any other name shows a localized error instead.
        /// </summary>
        public ICommand ForgotPasswordCommand
        {
            get
            {
                return new RelayCommand(o =>
                                        {
                                            var validation = new UserEmailRule();
                                            if(validation.Validate(UserName, System.Globalization.CultureInfo.CurrentCulture).IsValid )
                                            {
                                                EmailPassword(UserName);
                                            }
                                            else
                                            {
                                                MessageDialog.Alert(LocalizedStrings.Lookup("BTError313"));
                                            }
                                        });
            }
        }

        /// <summary>
        /// Switches to returning-user mode, so Login calls Login rather than CreateAccount, then
        /// shows the panel. The user state is reported before the panel state.
        /// </summary>
        public ICommand ShowSignInCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    _userState = UserStates.Returning;
                    NotifyStateChanged(_userState);
                    NotifyStateChanged(SignInPanelStates.Visible);
                });
            }
        }

        public ICommand ShowTourCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // A fresh TourView is handed to ToggleView on each run. HandleEvent later
                    // closes the same TourRegion with forceClose.
                    IRegion region = RegionView.GetRegion(this, "TourRegion");
                    RegionView.ToggleView(this, new TourView(), region);
                });
            }
        }
        /// <summary>
        /// Same as ShowSignInCommand, except that Login will create an account.
        /// </summary>
        public ICommand ShowSignUpCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    _userState = UserStates.New;
                    NotifyStateChanged(_userState);
                    NotifyStateChanged(SignInPanelStates.Visible);
                });
            }
        }

        /// <summary>
        /// CanExecute always returns true, so connectivity and session checks all happen inside
        /// Login.
        /// </summary>
        public ICommand LogInCommand
        {
            get
            {
                return new RelayCommand(o => Login(),
                                                 o => true);
            }
        }

        /// <summary>
        /// Clears the country flag and runs a keyword-only search; the state argument is null, so
        /// the vendor client receives just the keyword.
        /// </summary>
        public ICommand LibraryKeywordSearchCommand
        {
            get
            {
                return new RelayCommand(o => 
                            { 
                                LibraryCountryIsSelected = false;
                                SearchAndLoadLibraries(null, LibrarySearchKeyword);
                            },
                                                 o => true);
            }
        }

        public ICommand OpenLibraryCommand
        {
            get
            {
                return new RelayCommand(x =>
                                        ApplicationModel.Current.Navigation.Navigate(new NavigationItem<Library.LibraryView>()));
            }
        }

        public ICommand OpenStoreCommand
        {
            get
            {
                return new RelayCommand(x =>
                                        ApplicationModel.Current.Navigation.Navigate(new NavigationItem<Store.StoreView>()));
            }
        }

        /// <summary>
        /// The parameter's text must match a UserStates member name exactly, for example "New" or
        /// "Returning". Enum.Parse is case-sensitive and throws for any other text.
        /// </summary>
        public ICommand UserTypeChangedCommand
        {
            get
            {
                return new RelayCommand(userType =>
                {
                    _userState = (UserStates)Enum.Parse(typeof(UserStates), userType.ToString());
                    NotifyStateChanged(_userState);
                    
                });
            }
        }

        public ICommand WhyCreateAccountCommand
        {
            get
            {
                return new RelayCommand(param =>
                                        {
                                            MessageDialog.Alert(LocalizedStrings.Lookup("get_started_why_create_account"),
                                                                LocalizedStrings.Lookup("get_started_why_create_account_message"));
                                        });
            }
        }

        /// <summary>
        /// Reports the same Internet state that InvalidateIsConnected uses when online, without
        /// checking the connection itself.
        /// </summary>
        public ICommand NoInternetContinue
        {
            get
            {
                return new RelayCommand(x => NotifyStateChanged("Internet"));
            }
        }

        /// <summary>
        /// Only the first Button passed in is kept and later calls are ignored. A parameter that is
        /// not a Button leaves the field null, so a later call can still fill it.
        /// </summary>
        public ICommand PortraitSignUpLoadedCommand
        {
            get
            {
                return new RelayCommand(param =>
                                        {
                                            if (_portraitSignUpButton == null)
                                            {
                                                _portraitSignUpButton =
                                                    param as System.Windows.Controls.Button;
                                            }

                                        });
            }
        }

        /// <summary>
        /// Mirrors PortraitSignUpLoadedCommand for the landscape button.
        /// </summary>
        public ICommand LandscapeSignUpLoadedCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (_landscapeSignUpButton == null)
                    {
                        _landscapeSignUpButton =
                            param as System.Windows.Controls.Button;
                    }

                });
            }
        }

        #endregion

        /// <summary>
        /// Subscribes to connectivity changes and tour messages before Initialize runs; Release
        /// removes both.
        /// </summary>
        public GetStartedViewModel()
        {
            SampleBookViewModels =
                new ObservableCollection<LibraryBookViewModel>();
            ConnectionHelper.IsConnectedChanged += OnIsConnectedChanged;
            _eventAggregator =
                Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IEventAggregator>();
            _eventAggregator.Subscribe<TORVALIX.Mirevex.Windows.Views.Messaging.TourMessage>(this);
            _midezoVendorClient = new TORVALIX.Security.MidezoVendorClient(BookVaultSettings.Current.MidezoVendorUrl);
        }

        #region ApplicationViewModel Implementation

        /// <summary>
        /// Seeds the sample panel and attaches handlers. If credentials are stored and
        /// remember-password is on, it restores them from UiState and signs in straight away. It
        /// then reports the current orientation, login and connection states, sets the title and
        /// fetches the country list.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Walks the books in collection order and stops at the third free sample. For example,
            // with samples at positions 2, 5, 7 and 9, only the first three are added.
            foreach (LibraryBook book in LibraryModel.Instance.Books)
            {
                // create view models to display in sample book panel
                if (IsFreeSample(book))
                {
                    if (SampleBookViewModels.Count >= 3) // only show 3 sample books in the panel
                        break;
                    SampleBookViewModels.Add(new LibraryBookViewModel(book));
                }
            }

            LibraryModel.Instance.Books.CollectionChanged += OnBooksCollectionChanged;

            if ((AuthenticationModel.Current.HasCredentials)
                && UserSettings.Instance.RememberPassword)
            {
                // Forced to Returning so the automatic sign-in calls Login and not CreateAccount.
                _userState = UserStates.Returning;
                NotifyStateChanged(_userState);
                UserName = UiState.Instance.Username;
                Password = UiState.Instance.Password;
                // Login starts before OnAuthenticationChanged is attached, so InvalidateLoginState
                // is called below to report whether a sign-in is already in progress.
                Login();
            }

            ApplicationModel.Current.OrientationChanged += OnOrientationChanged;
            NotifyStateChanged(ApplicationModel.Current.Orientation);
            AuthenticationModel.Current.PropertyChanged += OnAuthenticationChanged;
            AuthenticationModel.Current.EmailPasswordCompleted += OnEmailPasswordCompleted;
            InvalidateLoginState();
            InvalidateIsConnected();
            // Subtitle is cleared so no text left by another screen stays beside the welcome
            // title.
            ApplicationModel.Current.Title = LocalStringExtension.Lookup("welcome_screen_welcome");
            ApplicationModel.Current.Subtitle = null;
            LoadCountries();
        }

        /// <summary>
        /// Detaches every handler attached by the constructor and Initialize, so the shared models
        /// and static connection events no longer reference this view model.
        /// </summary>
        public override void Release()
        {
            base.Release();
            _eventAggregator.Unsubscribe<TORVALIX.Mirevex.Windows.Views.Messaging.TourMessage>(this);
            LibraryModel.Instance.Books.CollectionChanged -= OnBooksCollectionChanged;
            ApplicationModel.Current.OrientationChanged -= OnOrientationChanged;
            AuthenticationModel.Current.PropertyChanged -= OnAuthenticationChanged;
            AuthenticationModel.Current.EmailPasswordCompleted -= OnEmailPasswordCompleted;
            ConnectionHelper.IsConnectedChanged -= OnIsConnectedChanged;
        }

        #endregion

        // hide the "Free Sample Books" panel if there aren't any free samples left
        private void OnBooksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset change the panel. Other actions, such as Move or Replace,
            // leave it as it is.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // An Add may deliver a batch as a single IList in the first new item. That
                    // inner list is unwrapped; otherwise NewItems is walked directly.
                    var newItems = (e.NewItems.Count > 0 && e.NewItems[0] is IList) ? e.NewItems[0] as IList : e.NewItems;
                    foreach (LibraryBook book in newItems)
                    {
                        // create view models to display in sample book panel
                        if (IsFreeSample(book))
                        {
                            // The cap is checked only when a free sample is found, so the loop
                            // stops as soon as a fourth one would be added.
                            if (SampleBookViewModels.Count >= 3) // only show 3 sample books in the panel
                                break;
                            SampleBookViewModels.Add(new LibraryBookViewModel(book));
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (LibraryBook removedItem in e.OldItems)
                    {
                        // Books are matched to their view models by reference. Removed books that
                        // were never shown have no match and are skipped.
                        LibraryBookViewModel existingBook =
                            SampleBookViewModels.Where(x => x.Book == removedItem).FirstOrDefault();
                        if (existingBook != null)
                            SampleBookViewModels.Remove(existingBook);
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // After a reset the panel stays empty; the remaining books are not scanned
                    // again for samples.
                    SampleBookViewModels.Clear();
                    break;
            }
        }

        // determine if this book is a free, local sample
        private bool IsFreeSample(LibraryBook book)
        {
            // A book counts only when it is stored locally and its file path begins with the
            // public library directory's full path. StartsWith with one string argument compares
            // using the current culture.
            return (book.IsLocal && book.FilePath.StartsWith(LibraryHelper.PublicLibraryDirectory.FullName));
        }

        /// <summary>
        /// An empty address only raises an alert. Otherwise the loading state is shown and the
        /// request is started; OnEmailPasswordCompleted reports its outcome and ends the loading
        /// state.
        /// </summary>
        public void EmailPassword(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                MessageDialog.Alert(LocalStringExtension.Lookup("account_needs_email"));
                return;
            }

            NotifyStateChanged(LoadingStates.Loading);
            AuthenticationModel.Current.EmailPassword(email);
        }

         /// <summary>
         /// Called only from Initialize. When offline it shows an alert and nothing more, so the
         /// country list stays empty until the view is initialized again.
         /// </summary>
         private void LoadCountries()
        {
            if (!ConnectionHelper.IsConnected)
            {
                var message = LocalizationHelper.GetLocalizedStringResource("main_header_tt_internet");
                MessageDialog.Alert(message);
            }
            else
            {
                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        var countries = _midezoVendorClient.GetLibraryCountries();
                        // Each country's Display becomes the shown text and its Code the value
                        // passed to SelectedLibraryCountry.
                        LibraryCountries = new ObservableCollection<ComboBoxItemString>(countries.Select(country => new ComboBoxItemString{ DisplayString = country.Display, ValueString = country.Code}));
                    }
                    catch (Exception ex)
                    {
                        // The alert is posted to the UI thread because DoWork runs on a worker
                        // thread.
                        Execute.OnUIThread(() => MessageDialog.Alert(ex.Message));
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Follows LoadCountries but also shows the loading state and a wait cursor.
        /// RunWorkerCompleted resets both, and since exceptions are caught inside DoWork it runs
        /// whether or not the lookup threw.
        /// </summary>
        private void SearchAndLoadStates(string country)
        {
            if (!ConnectionHelper.IsConnected)
            {
                var message = LocalizationHelper.GetLocalizedStringResource("main_header_tt_internet");
                MessageDialog.Alert(message);
            }
            else
            {
                NotifyStateChanged(LoadingStates.Loading);
                Mouse.OverrideCursor = Cursors.Wait;
                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        var states = _midezoVendorClient.GetLibraryStates(country);
                        // State Codes become the values handed back to SelectedLibraryState and
                        // then to SearchAndLoadLibraries.
                        LibraryStates = new ObservableCollection<ComboBoxItemString>(states.Select(state => new ComboBoxItemString { DisplayString = state.Display, ValueString = state.Code }));
                    }
                    catch (Exception ex)
                    {
                        Execute.OnUIThread(() =>
                        {
                            NotifyStateChanged(LoadingStates.Loaded);
                            Mouse.OverrideCursor = null;
                            MessageDialog.Alert(ex.Message);
                        });
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    NotifyStateChanged(LoadingStates.Loaded);
                    Mouse.OverrideCursor = null;
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Either argument may be null. A state selection passes only the state, and the keyword
        /// command passes only the keyword.
        /// </summary>
        private void SearchAndLoadLibraries(string state = null, string keyword = null)
        {
            if (!ConnectionHelper.IsConnected)
            {
                var message = LocalizationHelper.GetLocalizedStringResource("main_header_tt_internet");
                MessageDialog.Alert(message);
            }
            else
            {
                NotifyStateChanged(LoadingStates.Loading);
                Mouse.OverrideCursor = Cursors.Wait;
                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        var libraries = _midezoVendorClient.GetLibraryList( state: state, keyword: keyword);
                        // Library names become the display text and ids the values, sorted by
                        // name. For example, libraries named "North", "East" and "West" are listed
                        // as East, North, West.
                        LibrariesByState = new ObservableCollection<ComboBoxItemString>(libraries.Select(l => new ComboBoxItemString { DisplayString = l.Name, ValueString = l.Id }).OrderBy( l => l.DisplayString));
                        // Set only when the lookup succeeds; a thrown exception skips this line.
                        SearchCriteriaIsSelected = true;
                    }
                    catch (Exception ex)
                    {
                        Execute.OnUIThread(() =>
                        {
                            NotifyStateChanged(LoadingStates.Loaded);
                            Mouse.OverrideCursor = null;
                            MessageDialog.Alert(ex.Message);
                        });
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    NotifyStateChanged(LoadingStates.Loaded);
                    Mouse.OverrideCursor = null;
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Needs two vendor calls in order: first a vendor token for the library, then the library
        /// info fetched with that token.
        /// </summary>
        private void ShowRequiredLibraryAuthenticationFields(string libraryId)
        {
            if (!ConnectionHelper.IsConnected)
            {
                var message = LocalizationHelper.GetLocalizedStringResource("main_header_tt_internet");
                MessageDialog.Alert(message);
            }
            else
            {
                NotifyStateChanged(LoadingStates.Loading);
                Mouse.OverrideCursor = Cursors.Wait;
                var worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        var vendorToken = _midezoVendorClient.AuthenticateVendor(libraryId);
                        var libraryInfo = _midezoVendorClient.GetLibraryInfo(libraryId, vendorToken);

                        // A password is needed when the library flags a PIN or its Authentication
                        // value is "Password" in any letter case. For example, PinRequired false
                        // with Authentication "password" still gives true.
                        var pinRequired = libraryInfo.PinRequired || libraryInfo.Authentication.Equals("Password", StringComparison.OrdinalIgnoreCase);
                        // The username field is shown for every library, whatever its info says.
                        UserNameRequired = true;// all libraries need a username
                        // The chained assignment stores the same result in the shared settings and
                        // in the bound property.
                        PasswordRequired =  UserSettings.Instance.LibraryPinRequired = pinRequired; 
                    }
                    catch (Exception ex)
                    {
                        Execute.OnUIThread(() =>
                        {
                            NotifyStateChanged(LoadingStates.Loaded);
                            Mouse.OverrideCursor = null;
                            MessageDialog.Alert(ex.Message);
                        });
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    NotifyStateChanged(LoadingStates.Loaded);
                    Mouse.OverrideCursor = null;
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Offline, the user gets a yes/no prompt. Yes saves the current user's name, password and
        /// library id to UiState after a 0.6 second delay and opens the library view without
        /// authenticating. Online, an existing session is logged out instead. Otherwise the license
        /// store is cleared and a background worker creates an account or signs in, then navigates
        /// to the library once authenticated.
        /// </summary>
        public void Login()
        {
            if (!ConnectionHelper.IsConnected)
            {
                var message = LocalizationHelper.GetLocalizedStringResource("main_header_tt_internet");
                var result = MessageDialog.AlertYesNo(message);
                if (result)
                {
                    AnimationHelper.Delay(TimeSpan.FromSeconds(.6), () =>
                    {
                        if (AuthenticationModel.Current.CurrentUser != null)
                        {
                            // Saved to UiState, which Initialize reads back when credentials are
                            // stored and remember-password is on.
                            UiState.Instance.Username = ((UserSettings)AuthenticationModel.Current.CurrentUser).Username;
                            UiState.Instance.Password = ((UserSettings)AuthenticationModel.Current.CurrentUser).Password;
                            UiState.Instance.LibraryId = ((UserSettings)AuthenticationModel.Current.CurrentUser).LibraryId;
                        }

                        ApplicationModel.Current.Navigation.Navigate(new NavigationItem<TORVALIX.Mirevex.Windows.Views.Library.LibraryView>());
                    });
                }
            }
            else
            {
                // When a session is already active, this same call signs out rather than in.
                if (AuthenticationModel.Current.IsAuthenticated)
                {
                    AuthenticationModel.Current.Logout();
                }
                else
                {
                    ObvoRa.LicenseStore.Instance.ClearStore();
                    var loginWorker = new BackgroundWorker();
                    loginWorker.WorkerSupportsCancellation = true;
                    UserSettings.Instance.RememberPassword = RememberPassword;
                    // IsBusy is cleared in RunWorkerCompleted, which still runs when a caught
                    // login error returns early from DoWork.
                    ApplicationModel.Current.IsBusy = true;
                    loginWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // A new user (the sign-up panel) gets a store account first, which
                            // then signs in.
                            if (_userState == UserStates.New)
                            {
                                AuthenticationModel.Current.CreateAccount(AuthenticationModel.Current.CurrentUser);
                            }
                            else
                            {
                                AuthenticationModel.Current.Login(AuthenticationModel.Current.CurrentUser);
                            }
                        }
                        catch (AccountExistsException accountex)
                        {
                            // Logged and shown through the dispatcher, since this runs on the
                            // worker thread. Returning here skips the cancellation check below.
                            LogHelper.WriteToLog(accountex);
                            Dispatcher.BeginInvoke(new Action(() => MessageDialog.Alert(accountex.Message)));
                            return;
                        }
                        catch (LoginException loginex)
                        {
                            LogHelper.WriteToLog(loginex);

                            // Invalid credentials get a fixed localized message with a short
                            // prefix. Other errors show the exception's own message, or a generic
                            // localized one when that message is null.
                            if (loginex.ErrorType == LoginErrorType.BV_InvalidCredentials)
                            {
                                Dispatcher.BeginInvoke(new Action(
                                  () =>
                                  {
                                      MessageDialog.Alert("BookVault: " +
                                          LocalizationHelper.GetLocalizedStringResource("error_invalid_credentials"));
                                  }));
                            }
                            else
                            {
                                Dispatcher.BeginInvoke(new Action(
                                  () =>
                                  {
                                      MessageDialog.Alert(loginex.Message != null ?
                                          loginex.Message :
                                          "BookVault: " +
                                          LocalizationHelper.GetLocalizedStringResource(
                                                "error_authentication"));
                                  }));
                            }
                            return;
                        }

                        // If cancellation was requested while the call ran, the session that was
                        // just opened is logged out on the UI thread.
                        if (loginWorker.CancellationPending)
                        {
                            Execute.OnUIThread(() => LoginHelper.Instance.LogoutBV());
                        }
                    };

                    // Busy and loading are cleared first. Navigation to the library happens on the
                    // UI thread only if authentication succeeded, so a failed attempt leaves the
                    // user on this screen.
                    loginWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        ApplicationModel.Current.IsBusy = false;
                        NotifyStateChanged(LoadingStates.Loaded);
                        Execute.OnUIThread(() =>
                        {
                            if (AuthenticationModel.Current.IsAuthenticated)
                            {
                                ApplicationModel.Current.Navigation.Navigate(
                                        new NavigationItem<TORVALIX.Mirevex.Windows.Views.Library.LibraryView>());
                            }
                        });
                    };

                    loginWorker.RunWorkerAsync();
                }
            }
        }

        private void OnOrientationChanged(object sender, EventArgs e)
        {
            // Reports the current orientation on each change, as Initialize does once at start.
            NotifyStateChanged(ApplicationModel.Current.Orientation);
        }

        private void OnAuthenticationChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any authentication property change, whatever its name, re-evaluates the loading
            // state.
            InvalidateLoginState();
        }

        private void InvalidateLoginState()
        {
            // IsLogginIn maps straight to Loading when true and Loaded when false.
            if (AuthenticationModel.Current.IsLogginIn)
            {
                NotifyStateChanged(LoadingStates.Loading);
            }
            else
            {
                NotifyStateChanged(LoadingStates.Loaded);
            }
        }

        private void OnIsConnectedChanged(object sender, EventArgs e)
        {
            InvalidateIsConnected();
        }

        /// <summary>
        /// Online always reports Internet. Offline reports NoInternet only when the proxy setting
        /// is off; with it on, no state is reported and the previous one stays.
        /// </summary>
        private void InvalidateIsConnected()
        {
            if (ConnectionHelper.IsConnected)
            {
                NotifyStateChanged("Internet");
            }
            else
            {
                if (!Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy)
                    NotifyStateChanged("NoInternet");
            }
        }

        private void OnEmailPasswordCompleted(object sender, EmailPasswordEventArgs e)
        {
            // Ends the loading state started by EmailPassword. Success shows the localized text
            // followed by the address from the event.
            NotifyStateChanged(LoadingStates.Loaded);
            if (e.IsSuccessful)
            {
                MessageDialog.Alert("account_email_sent_to".Lookup() + e.Email);
            }
            else
            {
                MessageDialog.Alert("account_email_requirements".Lookup());
            }
        }

        // received messages from the tour
        // go through each step of the tour if needed here (sample books, create account)
        public void HandleEvent(TORVALIX.Mirevex.Windows.Views.Messaging.TourMessage publishedEvent)
        {
            // The tour region is force-closed first, whichever action the message carries.
            IRegion region = RegionView.GetRegion(this, "TourRegion");
            RegionView.ToggleView(this, null, region, forceClose: true); // make sure the tour is closed before we continue with the rest of the steps
          
            // OpenSampleBook is checked before CreateAccount. The first free sample in collection
            // order is opened in the reading view, and nothing happens if there is none.
            if (publishedEvent.OpenSampleBook)
            {
                foreach (LibraryBook book in LibraryModel.Instance.Books)
                {
                    if (IsFreeSample(book))
                    {
                        ApplicationModel.Current.Navigation.Navigate(new NavigationItem<TORVALIX.Mirevex.Windows.Views.Reading.ReadingView>(book));
                        break;
                    }
                }
            }
            else if (publishedEvent.CreateAccount)
            {
                // Focusing waits until the end of the message loop. The landscape button is
                // preferred while it is visible; otherwise the portrait button is focused if it
                // was captured.
                Execute.EndOfMessageLoop(() =>
                {
                    if (_landscapeSignUpButton != null && _landscapeSignUpButton.IsVisible)
                    {
                        _landscapeSignUpButton.Focus();
                    }
                    else if (_portraitSignUpButton != null)
                    {
                        _portraitSignUpButton.Focus();
                    }
                });
            }
        }
    }
}
