/*
 * Lets the user set a parental control PIN together with a security question and answer. PinRule
 * accepts only strings of exactly four digits after trimming. The view model checks both PIN
 * fields with PinRule and both question fields with a BillNameRule, and CanSave reports the
 * combined result. Each field setter re-announces CanSave. UpdateCommand saves only when CanSave
 * is true and the two PINs match exactly; it then enables parental control, stores the PIN,
 * question and answer in UserSettings, and closes or steps back the dialog.
 */
namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;

    using TORVALIX.Configuration;
    using TORVALIX.Data;
    using TORVALIX.Globalization;
    using TORVALIX.Windows.Controls;
    using TORVALIX.Windows.Views;
    using TORVALIX.Windows.Views.Shared;

    /// <summary>
    /// A ValidationRule for validating a PIN. It only passes PINs that are composed of exactly four digit characters.
    /// </summary>
    public class PinRule : ValidationRule
    {
        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>A ValidationResult object.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null becomes empty; any other value is cast to string, so a non-string value throws.
            // Surrounding spaces are trimmed, so " 1234 " passes.
            string pin = value == null ? string.Empty : ((string)value).Trim();

            // On failure the result carries the localized PIN validation message.
            return IsPinValid(pin) ? new ValidationResult(true, null) : new ValidationResult(false, LocalStringExtension.Lookup("advanced_settings_pin_validation"));
        }

        /// <summary>
        /// Determines whether the PIN is valid.
        /// </summary>
        /// <param name="pin">The PIN.</param>
        /// <returns>
        /// True if the PIN is valid, false otherwise.
        /// </returns>
        private bool IsPinValid(string pin)
        {
            // An empty PIN fails this rule, as does non-empty input that is not four digits.
            if (string.IsNullOrEmpty(pin))
                return false;

            // Anchored to four digits only: "1234" passes, while "123", "12345" and "12a4" fail.
            // Without the ECMAScript option, \d also matches other Unicode decimal digits.
            var regEx = @"^\d\d\d\d$";
            var regex = new System.Text.RegularExpressions.Regex(regEx);

            return regex.IsMatch(pin);
        }
    }

    public class ParentalControlsPinViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Both rule instances are reused by every IsInfoValid check.
        /// </summary>
        PinRule _pinValidationRule = new PinRule();
        BillNameRule _nameRule = new BillNameRule();
         
        private bool _isEnabling = false;

        private string _newPin;
        public string NewPin 
        {
            get { return _newPin; }
            set 
            { 
                _newPin = value;
                // Each setter announces CanSave rather than its own property, because CanSave
                // derives from all four fields.
                NotifyPropertyChanged(() => CanSave);
            }
        }

        private string _newConfirmedPin;
        public string NewConfirmedPin
        {
            get { return _newConfirmedPin; }
            set 
            { 
                _newConfirmedPin = value;
                NotifyPropertyChanged(() => CanSave);
            }
        }

        private string _securityQuestion;
        public string SecurityQuestion
        {
            get { return _securityQuestion; }
            set
            {
                _securityQuestion = value;
                NotifyPropertyChanged(() => CanSave);
            }
        }

        private string _securityQuestionAnswer;
        public string SecurityQuestionAnswer
        {
            get { return _securityQuestionAnswer; }
            set
            {
                _securityQuestionAnswer = value;
                NotifyPropertyChanged(() => CanSave);
            }
        }

        /// <summary>
        /// Same value as IsInfoValid; only CanSave is re-announced by the setters.
        /// </summary>
        public bool CanSave
        {
            get
            {
                return IsInfoValid;
            }
        }

        public bool IsInfoValid
        {
            get
            {
                var cultureInfo = CultureInfo.CurrentCulture;

                // The && chain stops at the first failing rule, so an empty question makes the
                // result false before the PINs are checked.
                return _nameRule.Validate(SecurityQuestion, cultureInfo).IsValid
                    && _nameRule.Validate(SecurityQuestionAnswer, cultureInfo).IsValid
                    && _pinValidationRule.Validate(NewPin, cultureInfo).IsValid
                    && _pinValidationRule.Validate(NewConfirmedPin, cultureInfo).IsValid;
            }
        }

        public ICommand UpdateCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        if (CanSave)
                        {
                            // Compared as typed, without PinRule's trim, so "1234 " and "1234"
                            // count as different, and the untrimmed NewPin is what gets stored.
                            if (NewPin == NewConfirmedPin)
                            {
                                // Parental control is switched on in the same step that stores the
                                // PIN, question and answer.
                                UserSettings.Instance.EnableParentalControl = true;
                                UserSettings.Instance.ParentalControlPin = NewPin;
                                UserSettings.Instance.ParentalControlPinQuestion = SecurityQuestion;
                                UserSettings.Instance.ParentalControlPinAnswer = SecurityQuestionAnswer;

                                DialogViewModel.Instance.NavigateBackOrClose();
                            }
                            else
                            {
                                // On a mismatch nothing is saved and the dialog stays open.
                                string ErrorMessage = LocalStringExtension.Lookup(@"advanced_settings_pin_no_match");
                                MessageDialog.Alert(ErrorMessage);
                            }
                        }
                    }
                );
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        DialogViewModel.Instance.NavigateBackOrClose();
                    }
                );
            }
        }

    }
}
