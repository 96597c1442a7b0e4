/*
 * Backs the advanced settings screen. Most toggles pass straight through to UserSettings.Instance,
 * and sorted language and currency lists are built once in the constructor. A language choice sets
 * UiState's culture and warns once per view model that a restart is needed. A currency choice is
 * stored as the currency to become current and always shows an alert. Turning parental control off
 * asks for the PIN; on a mismatch the setting is kept and the property is re-announced so the
 * binding reads the unchanged value.
 */
namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    using System.Collections.Generic;
    using System.Linq;

    using TORVALIX.Configuration;
    using TORVALIX.Globalization;
    using TORVALIX.Windows.Controls;
    using TORVALIX.Windows.Views;

    public class AdvancedSettingsViewModel : ApplicationViewModel
    {
        private List<CurrencyMap> _availableCurrencies;
        private List<LanguageMap> _availableLanguages;
        /// <summary>
        /// Starts true and is cleared after the first restart alert, so later language changes in
        /// this instance set the culture without a message.
        /// </summary>
        private bool bNotifyUserOfLanguageChangeOnce = true;

        public List<CurrencyMap> AvailableCurrencies
        {
            get
            {
                return _availableCurrencies;
            }
        }

        public List<LanguageMap> AvailableLanguages
        {
            get
            {
                return _availableLanguages;
            }
        }

        public bool IsCurrencyEnabled
        {
            get
            {
                // False when billing and store currency hold the same code.
                return UserSettings.Instance.BillingCurrency != UserSettings.Instance.StoreCurrency;
            }
        }

        public CurrencyMap ToBeCurrentCurrency
        {
            get
            {
                // Single throws unless exactly one list entry has the store currency code, so the
                // list must contain it once.
                return _availableCurrencies.Single(map => map.Code == UserSettings.Instance.StoreCurrency);
            }

            set
            {
                // Only the pending currency is stored; StoreCurrency, which the getter reads, is
                // unchanged here, so the getter keeps returning the old currency.
                UserSettings.Instance.ToBeCurrentCurrency = value.Code;
                string Message = LocalStringExtension.Lookup(@"change_to_currency");
                MessageDialog.Alert(Message);
            }
        }

        public LanguageMap CurrentLanguage
        {
            get
            {
                // Single again needs exactly one entry whose UICulture equals the current culture,
                // or it throws.
                return _availableLanguages.Single(map => map.UICulture == TORVALIX.Windows.UiState.Instance.Culture);
            }

            set
            {
                // The alert appears only for an actual culture change, and only the first time in
                // this instance.
                if (TORVALIX.Windows.UiState.Instance.Culture != value.UICulture && bNotifyUserOfLanguageChangeOnce)
                {
                    string Message = LocalStringExtension.Lookup(@"localization_restart_application");
                    MessageDialog.Alert(Message);
                    bNotifyUserOfLanguageChangeOnce = false;
                }

                // The culture is assigned in every case, including when it is unchanged.
                TORVALIX.Windows.UiState.Instance.Culture = value.UICulture;
            }
        }

        public bool IsAccessibilityEnabled
        {
            get
            {
                return UserSettings.Instance.EnableAccessibleMode;
            }

            set
            {
                UserSettings.Instance.EnableAccessibleMode = value;
            }
        }

        public bool IsAnimationEnabled
        {
            get
            {
                return UserSettings.Instance.EnableAnimation;
            }

            set
            {
                UserSettings.Instance.EnableAnimation = value;
            }
        }

        public bool IsHapticFeedbackEnabled
        {
            get
            {
                return UserSettings.Instance.UseHapticFeedback;
            }

            set
            {
                UserSettings.Instance.UseHapticFeedback = value;
            }
        }

        public bool IsPageFlipEnabled
        {
            get
            {
                return UserSettings.Instance.UsePageFlipping;
            }

            set
            {
                UserSettings.Instance.UsePageFlipping = value;
            }
        }

        public bool IsParentalControlEnabled
        {
            get
            {
                return UserSettings.Instance.EnableParentalControl;
            }

            set
            {
                // Turning parental control off asks for its PIN, as the parental controls page does.
                if (!value && UserSettings.Instance.EnableParentalControl
                    && MessageDialog.AlertForPin(LocalStringExtension.Lookup(@"advanced_settings_pin_enter_prompt")) != UserSettings.Instance.ParentalControlPin)
                {
                    // Raising the notice without storing makes the binding read back the setting,
                    // which is still true.
                    NotifyPropertyChanged(() => IsParentalControlEnabled);
                    return;
                }
                UserSettings.Instance.EnableParentalControl = value;
            }
        }

        public bool IsSoundEnabled
        {
            get
            {
                return UserSettings.Instance.EnableSounds;
            }

            set
            {
                UserSettings.Instance.EnableSounds = value;
            }
        }

        public bool IsStorePlatform
        {
            get
            {
                // False for the two platform names tested here, true for any other name.
                return Platform.Instance.Name != @"MBM" && Platform.Instance.Name != @"AXIS";
            }
        }

        public AdvancedSettingsViewModel()
        {
            // Both lists are built once, so this instance does not see languages or currencies
            // added later.
            _availableLanguages = LocalizationHelper.BuildSortedLanguageList();
            _availableCurrencies = CurrencyHelper.BuildSortedCurrencyList();
        }
    }
}
