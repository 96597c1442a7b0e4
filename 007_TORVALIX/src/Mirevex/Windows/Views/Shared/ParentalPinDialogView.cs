/*
 * A dialog view and its view model for checking a parental PIN. The view creates its own view
 * model as DataContext. The verify command compares the bound Pin with the PIN stored in
 * UserSettings. A match marks the PIN verified in UserSettings. A mismatch clears Pin, sets a
 * localized error message and raises the change notification for IsErrorMessageVisible.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using TORVALIX.Configuration;
using TORVALIX.Windows.Views;
using System.Windows.Input;

namespace TORVALIX.Mirevex.Windows.Views.Shared
{
    /// <summary>
    /// Used to verify the parental pin.
    /// </summary>
    public class ParentalPinDialogView : ApplicationView
    {
        public ParentalPinDialogView()
        {
            DefaultStyleKey = typeof(ParentalPinDialogView);
            DataContext = new ParentalPinDialogViewModel();
        }
    }

    public class ParentalPinDialogViewModel : ApplicationViewModel
    {
        public event EventHandler DialogClosed;

        public ParentalPinDialogViewModel()
        {
        }

        #region Properties
        /// <summary>
        /// Error message to display at the bottom of the dialog.
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// ErrorMessage raises no change notification of its own, so ValidatePinNumber raises this
        /// derived property after setting the message.
        /// </summary>
        public bool IsErrorMessageVisible
        {
            get { return !String.IsNullOrEmpty(ErrorMessage); }
        }
        private string _pin;
        public string Pin
        {
            get { return _pin; }
            set
            {
                _pin = value;
                // Raises the change notification so bound inputs update, including when validation
                // clears the value.
                NotifyPropertyChanged(() => Pin);
            }
        }
        public ICommand CancelCommand
        {
            get { return new RelayCommand(delegate (object param) { }); }
        }
        /// <summary>
        /// Each read builds a new RelayCommand, and the command parameter is ignored by
        /// ValidatePinNumber.
        /// </summary>
        public ICommand VerifyCommand
        {
            get { return new RelayCommand(ValidatePinNumber); }
        }
        #endregion

        private void ValidatePinNumber(object param)
        {
            // Needs exactly four characters and an exact, case-sensitive match. For example,
            // "0123" passes against a stored "0123", while "123" fails on length even if "123" is
            // stored.
            if (Pin != null && Pin.Length == 4 &&
                Pin == UserSettings.Instance.ParentalControlPin)
            {
                UserSettings.Instance.ParentalPinVerified = true;
            }
            else
            {
                Pin = string.Empty;
                this.ErrorMessage = LocalStringExtension.Lookup("advanced_settings_pin_cannot_verify");
                NotifyPropertyChanged(() => IsErrorMessageVisible);
            }
        }
    }
}
