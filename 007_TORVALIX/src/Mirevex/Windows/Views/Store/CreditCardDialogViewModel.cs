/*
 * Backs a credit card billing dialog by wrapping one CreditCard and exposing its billing fields as
 * properties that write straight into the card. Each field setter raises a change notification for
 * itself and for CanSave, so the save button's enabled state follows Card.IsValid. Load reads an
 * object array: the first item may supply the card, and a true second item switches to update
 * mode. Load also picks a default country when the card has none and asks StoreModel for that
 * country's states. The save and clear commands run the StoreModel call on a BackgroundWorker and
 * navigate the dialog on the UI thread only when that call returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Regions;
using TORVALIX;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;
using TORVALIX.Models;
using TORVALIX.Data;
using TORVALIX.Navigation;
using System.Globalization;
using System.Linq.Expressions;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class CreditCardDialogViewModel : ApplicationViewModel, System.ComponentModel.IDataErrorInfo
    {
        private CreditCard _card;
        /// <summary>
        /// Set only by Load, when the second parameter equals true; it chooses the button caption
        /// and whether saving goes back or on to ShippingView.
        /// </summary>
        public bool UpdateContent {get; private set;}

        /// <summary>
        /// Every field setter raises a notification for this, so controls bound to it re-check
        /// Card.IsValid after each edit.
        /// </summary>
        public bool CanSave
        {
            get
            {
                return (Card != null && Card.IsValid);
            }
        }

        public bool NoCardFromProvider { get; set; }
        /// <summary>
        /// NoCardFromProvider starts true and Load clears it only for an incoming card with a
        /// non-empty account number, so deleting is offered only for such a card.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return (Card != null && !NoCardFromProvider);
            }
        }

        public IList<int> MonthRange
        {
            get
            {
                return new List<int>(Enumerable.Range(1,12));
            }
        }

        /// <summary>
        /// A new list on each read: a current year of N yields N through N+24, for 25 entries.
        /// </summary>
        public IList<int> YearRange
        {
            get
            {
                return new List<int>(Enumerable.Range(DateTime.Now.Year, 25));
            }
        }

        public IList<Country> Countries
        {
            get
            {
                return StoreModel.Instance.Countries;
            }
        }

        /// <summary>
        /// Read live from StoreModel, so the list is whatever GetStates last loaded; this is why
        /// the Country setter raises a change for States.
        /// </summary>
        public IList<CountryState> States
        {
            get
            {
                return StoreModel.Instance.States;
            }
        }

        public IList<CreditCardAccountType.CardCompany> SupportedCardCompanies
        {
            get
            {
                List<CreditCardAccountType.CardCompany> suppportedCards = new List<CreditCardAccountType.CardCompany>();
                suppportedCards.Add(CreditCardAccountType.CardCompany.Amex);
                suppportedCards.Add(CreditCardAccountType.CardCompany.Discover);
                suppportedCards.Add(CreditCardAccountType.CardCompany.MasterCard);
                suppportedCards.Add(CreditCardAccountType.CardCompany.Visa);

                return suppportedCards; 
            }
        }

        /// <summary>
        /// Raises Card and CanSave only; bindings to the per-field properties below are not
        /// refreshed when the whole card is swapped.
        /// </summary>
        public CreditCard Card 
        {
            get
            {
                return _card;
            }

            set
            {
                
                _card = value;
                NotifyPropertyChanged(() => Card);
                NotifyPropertyChanged(() => CanSave);
            }
        }
        public string ButtonText
        {
            get
            {
                if (UpdateContent)
                    return LocalStringExtension.Lookup("credit_card_update");
                else
                    return LocalStringExtension.Lookup("shopping_cart_next_button");
            }
        }
        /// <summary>
        /// Like the other field properties, this dereferences Card, which the constructor and Load
        /// keep non-null.
        /// </summary>
        public string Name
        {
            get
            {
                return Card.BillName;
            }

            set
            {
                
                Card.BillName = value;
                NotifyPropertyChanged(() => Name);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        /// <summary>
        /// The address properties also dereference Card.BillToAddress, so the card must carry a
        /// billing address object.
        /// </summary>
        public string Address1 
        {
            get
            {
                return Card.BillToAddress.BillAddress1;
            }

            set
            {
                
                Card.BillToAddress.BillAddress1 = value;
                NotifyPropertyChanged(() => Address1);
                NotifyPropertyChanged(() => CanSave);
            }
        }
        public string Address2
        {
            get
            {
                return Card.BillToAddress.BillAddress2;
            }

            set
            {
                
                Card.BillToAddress.BillAddress2 = value;
                NotifyPropertyChanged(() => Address2);
                NotifyPropertyChanged(() => CanSave);
            }
        }
        public string City
        {
            get
            {
                return Card.BillToAddress.BillCity;
            }

            set
            {
                
                Card.BillToAddress.BillCity = value;
                NotifyPropertyChanged(() => City);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        /// <summary>
        /// Matches on the stored country code and returns null when nothing matches;
        /// SingleOrDefault throws if two countries share that code.
        /// </summary>
        public Country Country
        {
            get
            {
                if(Countries != null)
                    return Countries.SingleOrDefault(item => item.CountryCode == Card.BillToAddress.BillCountryCode);
                return null;
            }

            set
            {
                
                // Storing null clears the stored code, and the state is cleared with it, because a
                // state code is meaningless without its country.
                Card.BillToAddress.BillCountryCode = value == null ? null : value.CountryCode;

                if (value == null)
                {
                    State = null;
                }
                else
                {
                    // A non-null country asks StoreModel for that country's states; States is then
                    // re-announced so the state list rebinds.
                    StoreModel.Instance.GetStates(value.CountryCode);
                }

                NotifyPropertyChanged(() => Country);
                NotifyPropertyChanged(() => States);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public CountryState State
        {
            get
            {
                if (Card.BillToAddress.BillState != null)
                {
                    // A stored state code that is not in the current list means States was loaded
                    // for another country. Re-assigning Country from the stored country code asks
                    // StoreModel for the right list before the lookup below.
                    if (States.SingleOrDefault(state => state.StateCode == Card.BillToAddress.BillState) == null)
                    {
                        Country = Countries.SingleOrDefault(item => item.CountryCode == Card.BillToAddress.BillCountryCode);
                    }

                    // Re-checked because the Country assignment above can clear it: when no
                    // country matches the stored code, Country is set to null, which sets State to
                    // null and empties BillState, and the getter then returns null.
                    if (Card.BillToAddress.BillState == null)
                    {
                        return null;
                    }
                    else
                    {
                        return States.SingleOrDefault(state => state.StateCode == Card.BillToAddress.BillState);
                    }
                }

                return null;
            }

            set
            {
                

                Card.BillToAddress.BillState = value == null ? null : value.StateCode;
                NotifyPropertyChanged(() => State);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public string Zip
        {
            get
            {
                return Card.BillToAddress.BillZip;
            }

            set
            {
                
                Card.BillToAddress.BillZip = value;
                NotifyPropertyChanged(() => Zip);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public string Phone
        {
            get
            {
                return Card.BillTelephone;
            }

            set
            {
                
                Card.BillTelephone = value;
                NotifyPropertyChanged(() => Phone);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public CreditCardAccountType.CardCompany CardCompany 
        {
            get
            {
                // The company is kept on the card's inner Card object, not on CreditCard itself.
                return Card.Card.Company;
            }

            set
            {
                Card.Card.Company = value;
                NotifyPropertyChanged(() => CardCompany);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public string CardNumber
        {
            get
            {
                return Card.AccountNumber;
            }

            set
            {
                
                Card.AccountNumber = value;
                NotifyPropertyChanged(() => CardNumber);
                NotifyPropertyChanged(() => CanSave);
            }
        }
        public int ExpirationMonth 
        {
            get
            {
                return Card.ExpirationMonth;
            }
            
            set
            {
                
                Card.ExpirationMonth = value;
                NotifyPropertyChanged(() => ExpirationMonth);
                NotifyPropertyChanged(() => CanSave);
            }
        }
        public int ExpirationYear 
        {
            get
            {
                return Card.ExpirationYear;
            }
            
            set
            {
                
                Card.ExpirationYear = value;
                NotifyPropertyChanged(() => ExpirationYear);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public string SecurityCode
        {
            get
            {
                return Card.SecurityCode;
            }

            set
            {
                
                Card.SecurityCode = value;
                NotifyPropertyChanged(() => SecurityCode);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                // A new command is built on each read. The card is handed to StoreModel first
                // because UpdateStoredCreditCardInfo takes no arguments.
                return new RelayCommand(param=>
                    {
                        StoreModel.Instance.CreditCard = Card;
                        
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler((p, ev) =>
                        {
                            // When the update returns false nothing else happens, and the dialog
                            // stays open with the entered data.
                            if (StoreModel.Instance.UpdateStoredCreditCardInfo())
                            {
                                // DoWork runs off the UI thread, so navigation is marshalled back
                                // to it.
                                Execute.OnUIThread(() =>
                                {
                                    // In update mode the dialog returns to where it came from;
                                    // otherwise checkout goes on to the shipping step.
                                    if (UpdateContent)
                                    {
                                        DialogViewModel.Instance.NavigateBackOrClose();
                                    }
                                    else
                                        DialogViewModel.Instance.Navigate(new NavigationItem<ShippingView>());
                                });
                            }
                        });

                        bw.RunWorkerAsync();
                    });
            }
        }

        public System.Windows.Input.ICommand ClearCommand
        {
            get
            {
                return new RelayCommand(param =>
                    {
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler((p, ev) =>
                        {
                            // As with saving, the dialog goes back or closes only when the store
                            // call returns true.
                            if (StoreModel.Instance.ClearCreditCard())
                            {
                                Execute.OnUIThread(() =>
                                {
                                    DialogViewModel.Instance.NavigateBackOrClose();
                                });
                            }
                        });

                        bw.RunWorkerAsync();
                    });
            }
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                // The store is not called. Edits were already written into Card as they were made,
                // so they stay on that object, which may be the card Load received.
                return new RelayCommand(param =>
                    {
                        DialogViewModel.Instance.NavigateBackOrClose();
                    });
            }
        }

        /// <summary>
        /// Starting with an empty card lets the field properties be read before Load supplies one.
        /// </summary>
        public CreditCardDialogViewModel()
        {
            Card = new CreditCard();
            NoCardFromProvider = true;
        }

        public override void Load(object parameters)
        {
            base.Load(parameters);

            // Load expects an object array; the first item is read as the card and an optional
            // second item as the update flag.
            object[] incomeParameters = parameters as object[];

            if (incomeParameters.Length > 0)
            {
                if (incomeParameters[0] is CreditCard)
                {
                    Card = incomeParameters[0] as CreditCard;

                    if (Card == null)
                    {
                        Card = new CreditCard();
                    }

                    // Only a card that arrives with a non-empty account number counts as one
                    // already held, which enables deleting.
                    if (Card.AccountNumber != null && Card.AccountNumber.Length > 0)
                    {
                        NoCardFromProvider = false;
                    }
                }

                // Only a boxed true counts; any other value leaves UpdateContent as it was.
                if (incomeParameters.Length > 1 && incomeParameters[1].Equals(true))
                {
                    UpdateContent = true;
                }
            }
            // With no country code stored, the third country in the list becomes the default, and
            // only when the list has more than two entries; with two or fewer the country stays
            // unset.
            if ((Card == null || Card.BillToAddress == null || string.IsNullOrEmpty(Card.BillToAddress.BillCountryCode)))
            {
                if (Countries != null && Countries.Count > 2)
                {
                    Country = Countries.ElementAt(2);
                }
            }

            NotifyPropertyChanged<IList<Country>>(() => Countries);
            NotifyPropertyChanged<Country>(() => Country);
            // Asked again here because the card passed in may already hold a country that the
            // Country setter never ran for.
            if (Country != null)
            {
                StoreModel.Instance.GetStates(Country.CountryCode);
            }
            NotifyPropertyChanged<IList<CountryState>>(() => States);
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// No object-level error is ever reported; validation is per property through the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                string errorMessage = ""; 
                // The column name is lowercased, so "CardNumber" and "cardnumber" both match. Any
                // property other than the card number and security code reports no error.
                switch (columnName.ToLower())
                {
                    case "cardnumber":
                        AccountNumberRule accountNumRule = new AccountNumberRule();
                        // The account number rule receives the whole card, while the security code
                        // rule receives just the code string.
                        var results = accountNumRule.Validate(Card, System.Globalization.CultureInfo.CurrentCulture);
                        if (!results.IsValid)
                        {
                            errorMessage = results.ErrorContent.ToString();
                        }
                        break;
                    case "securitycode":
                        SecurityCodeRule securityCodeRule = new SecurityCodeRule();
                        results = securityCodeRule.Validate(SecurityCode,System.Globalization.CultureInfo.CurrentCulture);
                        if (!results.IsValid)
                        {
                            errorMessage = results.ErrorContent.ToString();
                        }
                        break;
                    default:
                        errorMessage = "";
                        break;
                }

                // An empty string tells the binding the value is valid.
                return errorMessage;
            }
        }

        #endregion
    }
}
