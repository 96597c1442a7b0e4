/*
 * A modal dialog that obtains the content license for one book and walks the user through any
 * prompts the acquirer needs. Construction connects a LicenseAcquirer's progress events to the
 * status text. Once loaded, the dialog starts acquisition unless the user has no login token or a
 * license is already stored. At each prompt the Yes button is rewired by adding and removing Click
 * handlers, while _currentAcquisitionState lets OkCommand call the same handler the button would.
 * A successful acquisition sets DialogResult to true and closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ObvoRa;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Globalization;
using TORVALIX.Models;
using TORVALIX.Security;
using System.ComponentModel;
using System.Collections.Generic;



namespace TORVALIX.Windows.Controls
{
    public partial class LicenseAcquisitionDialog : DialogBase, INotifyPropertyChanged
    {
        #region private members
        LicenseAcquirer licenseAcquirer;
        string isbn13;
        System.Windows.Controls.Border border;
        string categoryType;
        private string BookTitle;
        /// <summary>
        /// Starts at Individualizing, so OkCommand used before any prompt calls
        /// IndivYesButton_Click.
        /// </summary>
        private AcquisitionStates _currentAcquisitionState = AcquisitionStates.Individualizing;
        private enum AcquisitionStates
        {
            Individualizing,
            CheckingForPlayReadyUpdate,
            DownloadingPlayReadyUpdate,
            DownloadInProgress
        };
        #endregion
        #region public members

        public ICommand CancelCommand
        {
            // Each read builds a new RelayCommand. The command only forwards to the click handler
            // and holds no state.
            get { return new RelayCommand(param => { this.CancelButton_Click(this, null); }); }
        }

        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand(param =>
                    {
                        // Follows the handler the prompt methods attach to YesButton, so a bound
                        // OK action does what clicking Yes would at that step.
                        switch (this._currentAcquisitionState)
                        {
                            case AcquisitionStates.Individualizing:
                                this.IndivYesButton_Click(this, new RoutedEventArgs());
                                break;
                            case AcquisitionStates.CheckingForPlayReadyUpdate:
                                this.UpdateYesButton_Click(this, new RoutedEventArgs());
                                break;
                            case AcquisitionStates.DownloadingPlayReadyUpdate:
                                this.DownloadPRYesButton_Click(this, new RoutedEventArgs());
                                break;
                            case AcquisitionStates.DownloadInProgress:
                                this.RetryYesButton_Click(this, new RoutedEventArgs());
                                break;
                        }
                    });
            }
        }

        public ICommand NoCommand
        {
            get { return new RelayCommand(param => { this.NoButton_Click(this, new RoutedEventArgs()); }); }
        }

        public bool IsCancelButtonVisible
        {
            get { return CancelButton.Visibility == Visibility.Visible; }
            set
            {
                // Hidden rather than Collapsed keeps the element's space in the layout, so the
                // dialog does not resize when prompts appear.
                CancelButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                this.NotifyPropertyChanged(() => this.IsCancelButtonVisible);
            }
        }

        public bool IsIndivPanelVisible
        {
            get { return IndivPanel.Visibility == Visibility.Visible; }
            set
            {
                IndivPanel.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                this.NotifyPropertyChanged(() => this.IsIndivPanelVisible);
            }
        }

        public string StatusText
        {
            get { return StatusTextBlock.Text; }
            set
            {
                StatusTextBlock.Text = value;
                this.NotifyPropertyChanged(() => this.StatusText);
            }
        }
        /// <summary>
        /// Starts with an empty handler, so the event always has a subscriber and raising it needs
        /// no null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Reads the property name from a lambda, so () =&gt; this.StatusText raises a change for
        /// "StatusText". A conversion wrapped around the member access is unwrapped first. Any
        /// other body shape makes a cast throw.
        /// </summary>
        protected void NotifyPropertyChanged<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            var lambda = (System.Linq.Expressions.LambdaExpression)property;

            System.Linq.Expressions.MemberExpression memberExpression;
            if (lambda.Body is System.Linq.Expressions.UnaryExpression)
            {
                var unaryExpression = (System.Linq.Expressions.UnaryExpression)(lambda.Body);
                memberExpression = (System.Linq.Expressions.MemberExpression)(unaryExpression.Operand);
            }
            else memberExpression = (System.Linq.Expressions.MemberExpression)(lambda.Body);

            NotifyPropertyChanged(memberExpression.Member.Name);
        }

        #endregion

        public LicenseAcquisitionDialog(string isbn13, string bookTitle)
        {
            setup(isbn13, bookTitle);
        }

        public LicenseAcquisitionDialog(string fileName, string isbn13, string bookTitle)
        {
            // The file is opened only to test for encryption and is disposed straight after. For
            // an unencrypted file, setup never runs, so InitializeComponent and all event wiring
            // are skipped.
            using (XpsDocumentAccess access = new XpsDocumentAccess(fileName, isbn13, null))
            {
                if (access.IsEncrypted)
                {
                    setup(isbn13, bookTitle);
                }
            }
        }

        private void setup(string isbn13, string bookTitle)
        {
            // The dialog is its own DataContext, so the XAML binds to its commands and properties.
            DataContext = this;

            // The named controls exist only after InitializeComponent, so the setters below, such
            // as IsIndivPanelVisible, must come after it.
            InitializeComponent();
            licenseAcquirer = new LicenseAcquirer(BookVaultSettings.Current.SolmeliaAuthority);
            this.isbn13 = isbn13;

            // Progress events drive all status messages and the successful close. The handler
            // detaches itself on success or failure.
            licenseAcquirer.ProgressChanged +=
                new EventHandler<LicenseAcquirerProgressEventArgs>(licenseAcquirer_ProgressChanged);

            Loaded += new RoutedEventHandler(LicenseAcquisitionDialog_Loaded);
            Closing += new System.ComponentModel.CancelEventHandler(LicenseAcquisitionDialog_Closing);

            IsIndivPanelVisible = false;

            CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
            NoButton.Click += new RoutedEventHandler(NoButton_Click);

            BookTitle = bookTitle;
        }

        public override bool SetInitialFocus()
        {
            return CancelButton.Focus();
        }

        void LicenseAcquisitionDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removes the border that Loaded added to the main window's grid, when one is set.
            if (border != null)
            {
                (Application.Current.MainWindow.Content as System.Windows.Controls.Grid).Children.Remove(border);
            }
        }

        #region event handlers
        public void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close(false);
        }

        void LicenseAcquisitionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (border != null)
            {
                (Application.Current.MainWindow.Content as System.Windows.Controls.Grid).Children.Add(border);
            }
            
            TryAcquireLicenseAsync();
        }
        #endregion
        #region Acquisition Methods
        private void TryAcquireLicenseAsync()
        {
            // Without a login token, only the sign-in message is shown and no request is made. The
            // Closed handler attached here has an empty body.
            if (LoginHelper.Instance.Token == null)
            {
                StatusText = "license_acquisition_needs_loggedin".GetLocalizedStringResource();
                this.Closed += (s, e) => { };
            }
            else
            {
                ObvoRa.License l = LicenseStore.Instance.GetStoredLicense(isbn13);
                // When a stored license for this ISBN exists, no request is sent and the dialog
                // stays open with its current status.
                if (l == null)
                {
                    licenseAcquirer.AcquireLicense(isbn13, LoginHelper.Instance.Token);
                }
            }
        }

        #endregion
        #region IndividualizationMethods

        private void IndivYesButton_Click(object sender, RoutedEventArgs e)
        {
            // Detaching first means a later click on Yes, after the button is rewired for another
            // prompt, does not rerun this handler.
            YesButton.Click -= IndivYesButton_Click;
            IsCancelButtonVisible = true;
            IsIndivPanelVisible = false;
            licenseAcquirer.AcquireLicense(isbn13, LoginHelper.Instance.Token);

        }
        #endregion
        #region UpdatingMethods

        private void CheckForUpdates()
        {
            // CheckForUpdates and DownloadPlayReadyClient each open a prompt. Each one sets the
            // state for OkCommand, attaches its Yes handler, hides Cancel and shows the Yes/No
            // panel.
            _currentAcquisitionState = AcquisitionStates.CheckingForPlayReadyUpdate;
            YesButton.Click += UpdateYesButton_Click;
            IsCancelButtonVisible = false;
            IsIndivPanelVisible = true;
            StatusText = "license_acquisition_needs_update".GetLocalizedStringResource();
        }

        private void UpdateYesButton_Click(object sender, RoutedEventArgs e)
        {
            YesButton.Click -= UpdateYesButton_Click;
            // The update check is queued on the dispatcher, so it runs only after this handler,
            // and the Close call below, have returned.
            this.Dispatcher.BeginInvoke((Action)delegate
                {
                    (Application.Current.MainWindow as IMirevexMainWindow).CheckForUpdates(true);
                });
            this.Close(false);
        }
        #endregion
        #region DownloadPRMethods
        private void DownloadPlayReadyClient()
        {
            _currentAcquisitionState = AcquisitionStates.DownloadingPlayReadyUpdate;
            YesButton.Click += DownloadPRYesButton_Click;
            StatusText = "license_acquisition_download_PR".GetLocalizedStringResource();
            IsCancelButtonVisible = false;
            IsIndivPanelVisible = true;
        }

        private void DownloadPRYesButton_Click(object sender, RoutedEventArgs e)
        {
            // After the download page opens, the same Yes button becomes Retry. The state moves to
            // DownloadInProgress so that OkCommand follows the change.
            _currentAcquisitionState = AcquisitionStates.DownloadInProgress;
            YesButton.Click -= DownloadPRYesButton_Click;
            // Process.Start with a web address opens it in the system's default handler for links.
            System.Diagnostics.Process.Start("http://go.microsoft.com/fwlink/?LinkId=129431&clcid=0x409");
            YesButton.Click += RetryYesButton_Click;
            StatusText = "license_acquisition_continue".GetLocalizedStringResource();
        }
        #endregion

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close(false);
        }
        private void RetryYesButton_Click(object sender, RoutedEventArgs e)
        {
            YesButton.Click -= RetryYesButton_Click;
            IsCancelButtonVisible = true;
            IsIndivPanelVisible = false;
            // Retry hides the prompt, shows Cancel again, and reruns the same login and
            // stored-license checks as the first attempt.
            this.TryAcquireLicenseAsync();
        }
        #region StateMachineMethods

        void licenseAcquirer_ProgressChanged(object sender, LicenseAcquirerProgressEventArgs e)
        {
            switch (e.State)
            {
                case LicenseAcquirerState.AcquiringLicense:
                    StatusText = string.Format("license_acquisition_acquiring_license_for_book".GetLocalizedStringResource(), BookTitle);
                    break;
                case LicenseAcquirerState.AcquiredLicense:
                    // Removing a newly created delegate works because delegates with the same
                    // target and method compare equal.
                    licenseAcquirer.ProgressChanged -= new EventHandler<LicenseAcquirerProgressEventArgs>(licenseAcquirer_ProgressChanged);
                    // Setting DialogResult to true is what the ShowDialog caller reads as success.
                    DialogResult = true;
                    this.Close();
                    break;
                case LicenseAcquirerState.AcquisitionFailed:
                    licenseAcquirer.ProgressChanged -= new EventHandler<LicenseAcquirerProgressEventArgs>(licenseAcquirer_ProgressChanged);
                    // After a failure the dialog stays open, showing the acquirer's own message or
                    // a localized fallback when none is given.
                    if (e.Msg != null)
                    {
                        StatusText = e.Msg;
                    }
                    else
                    {
                        StatusText = "license_acquisition_not_aquired".GetLocalizedStringResource();
                    }
                    break;

                case LicenseAcquirerState.CheckingLicense:
                    StatusText = "license_acquisition_checking_license".GetLocalizedStringResource();
                    break;

                default:
                    break;
            }
        }

        #endregion

        private void JoinDomainNoButton_Click(object sender, RoutedEventArgs e)
        {
            // Detaches the update prompt's Yes handler so it cannot fire while the dialog closes.
            YesButton.Click -= UpdateYesButton_Click;
            this.Close(false);
        }
    }
}
