/*
 * Drives the change-password form. The update command checks that the new password is non-blank,
 * matches its confirmation and passes PasswordRule, then hands the change to the shared
 * AuthenticationModel. The outcome comes back through the ChangePasswordCompleted event, which the
 * constructor subscribes to and Release detaches from. A private flag spans the request, so
 * repeated presses are ignored until a validation failure or the completion handler clears it
 * along with the loading state.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.GetStarted;
using TORVALIX.Globalization;
using TORVALIX.Models;
using TORVALIX.Windows;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class ChangePasswordViewModel : ApplicationViewModel
    {
        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }

        public string NewConfirmedPassword { get; set; }

        public ICommand UpdateCommand
        {
            get
            {
                // A new command is returned on each read; it does nothing, with no message, when
                // the new password is blank or a change is still pending.
                return new RelayCommand(delegate
                {
                    // weed out the simplest case of blank
                    if (!(string.IsNullOrEmpty(NewPassword) || _isChangingPassword))
                    {
                        // A mismatch only alerts; the loading state and the in-progress flag are
                        // left untouched, so the user can correct the fields and press again.
                        if (NewPassword == NewConfirmedPassword)
                        {
                            NotifyStateChanged(LoadingStates.Loading, true);
                            // Set before validation and cleared again on a validation failure or
                            // on completion, so a second press while a request is pending is
                            // stopped by the guard above.
                            _isChangingPassword = true;
                            if (!_passwordValidationRule.Validate(NewPassword, CultureInfo.CurrentCulture).IsValid)
                            {
                                NotifyStateChanged(LoadingStates.Loaded, true);
                                MessageDialog.Alert("BTError315".Lookup());
                                _isChangingPassword = false;
                            }
                            else
                            {
                                // The result is not read here; it arrives in
                                // OnChangePasswordCompleted. CurrentPassword is passed as typed,
                                // with no blank check in this method.
                                AuthenticationModel.Current.ChangePassword(CurrentPassword, NewPassword);
                            }
                        }
                        else
                        {
                                MessageDialog.Alert("account_passwords_dont_match".Lookup());
                        }
                    }
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(delegate { DialogViewModel.Instance.NavigateBackOrClose(); });
            }
        }

        private PasswordRule _passwordValidationRule = new PasswordRule();
        private bool _isChangingPassword = false;

        /// <summary>
        /// The handler stays attached to the shared AuthenticationModel until Release runs.
        /// </summary>
        public ChangePasswordViewModel()
        {
            AuthenticationModel.Current.ChangePasswordCompleted += OnChangePasswordCompleted;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Release()
        {
            base.Release();
            AuthenticationModel.Current.ChangePasswordCompleted -= OnChangePasswordCompleted;
        }

        /// <summary>
        /// Runs the same way on success and failure: both end the loading state, clear the flag,
        /// show an alert and then leave the dialog.
        /// </summary>
        private void OnChangePasswordCompleted(object sender, Security.ChangePasswordEventArgs e)
        {
            NotifyStateChanged(LoadingStates.Loaded, true);
            _isChangingPassword = false;

            if (e.IsSuccessful)
            {
                MessageDialog.Alert("account_successfully_updated".Lookup());
            }
            else
            {
                MessageDialog.Alert("account_failed_updated".Lookup());
            }

            DialogViewModel.Instance.NavigateBackOrClose();
        }
    }
}
