/*
 * Shows whether parental control is on. The user can enable it through the PIN dialog, or turn it
 * off by entering the PIN or by answering the security question. A correct entry clears the
 * enabled flag, PIN, question and answer in UserSettings and re-announces IsEnabled.
 */
namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    using System.Windows.Input;

    using TORVALIX.Configuration;
    using TORVALIX.Globalization;
    using TORVALIX.Navigation;
    using TORVALIX.Windows.Controls;
    using TORVALIX.Windows.Views;
    using TORVALIX.Windows.Views.Shared;

    public class ParentalControlsViewModel : ApplicationViewModel
    {
        public bool IsEnabled
        {
            get
            {
                // Counts as enabled only when the flag is set and a non-empty PIN is stored.
                return UserSettings.Instance.EnableParentalControl && !string.IsNullOrEmpty(UserSettings.Instance.ParentalControlPin);
            }
        }

        public ICommand DisableCommand
        {
            get
            {
                return new RelayCommand(DisableCommandAction);
            }
        }

        private void DisableCommandAction(object param)
        {
            string Entry = MessageDialog.AlertForPin(LocalizedStrings.Lookup(@"advanced_settings_pin_enter_prompt"));
            // A wrong non-empty entry gets an alert; a null or empty entry that does not match
            // gets none.
            if (Entry == UserSettings.Instance.ParentalControlPin)
            {
                UserSettings.Instance.EnableParentalControl = false;
                UserSettings.Instance.ParentalControlPin = null;
                UserSettings.Instance.ParentalControlPinQuestion = null;
                UserSettings.Instance.ParentalControlPinAnswer = null;

                NotifyPropertyChanged(() => IsEnabled);
            }
            else if (!string.IsNullOrEmpty(Entry))
                MessageDialog.Alert(LocalizedStrings.Lookup(@"advanced_settings_pin_wrong"));
        }

        public ICommand EnableCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        // The PIN view stores the PIN and enables the setting itself; this class
                        // raises no IsEnabled notice afterwards.
                        DialogViewModel.Instance.Navigate(new NavigationItem<ParentalControlsPinView>());
                    }
                );
            }
        }

        public ICommand ForgotPinCommand
        {
            get
            {
                return new RelayCommand(ForgotPinAction);
            }
        }

        private void ForgotPinAction(object param)
        {
            // The stored question is appended to the localized prompt after a space.
            string Answer = MessageDialog.AlertForPin(LocalizedStrings.Lookup(@"advanced_settings_question_prompt") + " " + UserSettings.Instance.ParentalControlPinQuestion);
            // Both sides are lowercased before comparing, so "Blue" matches "blue"; a null entry
            // skips the comparison.
            if (Answer != null && Answer.ToLower() == UserSettings.Instance.ParentalControlPinAnswer.ToLower())
            {
                UserSettings.Instance.EnableParentalControl = false;
                UserSettings.Instance.ParentalControlPin = null;
                UserSettings.Instance.ParentalControlPinQuestion = null;
                UserSettings.Instance.ParentalControlPinAnswer = null;

                NotifyPropertyChanged(() => IsEnabled);
            }
            else if (!string.IsNullOrEmpty(Answer))
                MessageDialog.Alert(LocalizedStrings.Lookup(@"advanced_settings_answer_cannot_verify"));
        }
	
        public ParentalControlsViewModel()
        {
        }

        public override void OnObscure()
        {
            base.OnObscure();
        }
    }
}
