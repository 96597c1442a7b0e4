namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;

    using TORVALIX.Configuration;
    using TORVALIX.Models;
    using TORVALIX.Net;
    using TORVALIX.Security;
    using TORVALIX.Windows.Controls;
    using TORVALIX.Windows.Views;

    public class AboutSettingsViewModel : ApplicationViewModel
    {
        private FlowDocument _credits;

        private enum ActiveState
        {
            Unknown,
            OK,
            Offline,
        }

        private ActiveState _bookVaultActive = ActiveState.Unknown;
        private ActiveState _midezoActive = ActiveState.Unknown;

        public string Version
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        public FlowDocument Credits
        {
            get
            {
                return _credits;
            }
        }

        public string CreditsText
        {
            get
            {
                if (_credits == null)
                    return null;
                return new TextRange(Credits.ContentStart, Credits.ContentEnd).Text;
            }
        }

        #region StoreId

        public string StoreId
        {
            get
            {
                return Platform.Instance.StoreID.ToString() + (((IMirevexApplication)Application.Current).IsUsingProduction ? "P" : "T");
            }
        }
        #endregion StoreId

        #region MirevexServicesInformation

        public string MirevexServicesInformation
        {
            get
            {
                if (((IMirevexApplication)Application.Current).IsUsingProduction)
                {
                    return "Production";
                }
                else
                {
                    return "QA";
                }
            }
        }
        #endregion MirevexServicesInformation

        #region CopyrightCommand

        public ICommand CopyrightCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        Process.Start(Platform.LocalizeUrl(Platform.Instance.CopyrightUrl));
                    }
                );
            }
        }
        #endregion CopyrightCommand

        #region TermsCommand

        public ICommand TermsCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        Process.Start(Platform.LocalizeUrl(Platform.Instance.TermsUrl));
                    }
                );
            }
        }
        #endregion TermsCommand

        #region PrivacyCommand

        public ICommand PrivacyCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        Process.Start(Platform.LocalizeUrl(Platform.Instance.PrivacyUrl));
                    }
                );
            }
        }
        #endregion PrivacyCommand

        #region VisitDeveloperWebsite

        public ICommand VisitDeveloperWebsiteCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        Process.Start(@"http://www.book-distributor.example");
                    }
                );
            }
        }
        #endregion VisitDeveloperWebsite

        #region VisitDesignerWebsite

        public ICommand VisitDesignerWebsiteCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        Process.Start(@"http://www.design-studio.example");
                    }
                );
            }
        }
        #endregion VisitDesignerWebsite

        #region IsBookvaultActive

        public string IsBookVaultActive
        {
            get
            {
                return _bookVaultActive.ToString();
            }
        }
        #endregion IsBookvaultActive

        #region IsMidezoActive

        public string IsMidezoActive
        {
            get
            {
                return _midezoActive.ToString();
            }
        }
        #endregion IsMidezoActive

        #region IsUserLoggedIn

        public string IsUserLoggedIn
        {
            get
            {
                if (!AuthenticationModel.Current.IsAuthenticated)
                    return "Offline";
                else
                    return "YES";
            }
        }
        #endregion IsUserLoggedIn

        public AboutSettingsViewModel()
        {
            AuthenticationModel.Current.LoginCompleted += OnLoginCompleted;
            AuthenticationModel.Current.LogoutCompleted += OnLogoutCompleted;
        }

        public override void Initialize()
        {
            base.Initialize();

            Task.Factory.StartNew(() =>
            {
                if (ConnectionHelper.IsConnected)
                {
                    try
                    {
                        global::BookVault BookVault = new global::BookVault();
                        BookVault.Url = BookVaultSettings.Current.BookVaultUrl;
                        BookVault.ForgetPin("");

                        _bookVaultActive = ActiveState.OK;
                        NotifyPropertyChanged(() => IsBookVaultActive);
                    }
                    catch
                    {
                        _bookVaultActive = ActiveState.Offline;
                    }

                    try
                    {
                        MidezoVendorClient client = new MidezoVendorClient(BookVaultSettings.Current.MidezoVendorUrl);
                        client.GetLibraryCountries();
                        _midezoActive = ActiveState.OK;
                        NotifyPropertyChanged(() => IsMidezoActive);
                    }
                    catch
                    {
                        _midezoActive = ActiveState.Offline;
                    }
                }
            });

            try
            {
#if !NO_RTF
                using (Stream file = Assembly.GetEntryAssembly().GetManifestResourceStream("TORVALIX.EULA.AboutCredits.rtf"))
                {
                    if (file != null)
                    {
                        // Create the flow document and convert the rtf file
                        _credits = CreateAboutFlowDocument(file);
                        file.Close();

                        NotifyPropertyChanged(() => Credits);
                        NotifyPropertyChanged(() => CreditsText);
                    }
                }
#endif
            }
            catch (NotImplementedException)
            {
            }
            catch (Exception)
            {

            }
        }

        public override void Release()
        {
            base.Release();

            AuthenticationModel.Current.LoginCompleted -= OnLoginCompleted;
            AuthenticationModel.Current.LogoutCompleted -= OnLogoutCompleted;
        }

        private FlowDocument CreateAboutFlowDocument(Stream inputStream)
        {
            FlowDocument doc = new FlowDocument();

            TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
#if !NO_RTF
            range.Load(inputStream, System.Windows.DataFormats.Rtf);
#endif
            return doc;
        }

        private FlowDocument CreateAboutFlowDocument(string fileName)
        {
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return CreateAboutFlowDocument(fileStream);
            }
        }

        private void OnLoginCompleted(object sender, LoginEventArgs e)
        {
            NotifyPropertyChanged(() => IsUserLoggedIn);
        }

        private void OnLogoutCompleted(object sender, EventArgs e)
        {
            NotifyPropertyChanged(() => IsUserLoggedIn);
        }

        private void getBookVaultAndMidezoStatus()
        {
            if (ConnectionHelper.IsConnected)
            {
                try
                {
                    global::BookVault BookVault = new global::BookVault();
                    BookVault.Url = BookVaultSettings.Current.BookVaultUrl;
                    BookVault.ForgetPin("");

                    _bookVaultActive = ActiveState.OK;
                    NotifyPropertyChanged(() => IsBookVaultActive);
                }
                catch
                {
                    _bookVaultActive = ActiveState.Offline;
                }

                try
                {
                    MidezoVendorClient client = new MidezoVendorClient(BookVaultSettings.Current.MidezoVendorUrl);
                    client.GetLibraryCountries();
                    _midezoActive = ActiveState.OK;
                    NotifyPropertyChanged(() => IsMidezoActive);
                }
                catch
                {
                    _midezoActive = ActiveState.Offline;
                }
            }
        }
    }
}
