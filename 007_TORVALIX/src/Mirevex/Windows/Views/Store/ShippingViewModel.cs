/*
 * Backs a billing and shipping form for the store's saved credit card, and sends the edited
 * details to the store. The constructor takes the store's card, or a new empty card if there is
 * none, and edits a copy made by binary serialization, so the store's own card object is not
 * changed while the user types. Each field property reads and writes the card's bill-to fields and
 * raises a change for itself and for CanSave, which requires a card and a set of fields that pass
 * validation. The first read of CanFillForm fills the form from a fresh copy. NextCommand
 * subscribes to the store's completion event and sends the details; the handler unsubscribes, then
 * shows an alert or navigates to checkout with the card.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TORVALIX.Data;
using TORVALIX.Models;
using TORVALIX.Navigation;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;
using Microsoft.Practices.ServiceLocation;
using System.Runtime.Serialization.Formatters.Binary;
using TORVALIX.Windows.Views.Shared;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class ShippingViewModel : ApplicationViewModel
    {
        #region Properties

        /// <summary>
        /// These five rule objects are only used by IsShippingInfoValid, where the IsValid flag of
        /// each Validate result is checked.
        /// </summary>
        private BillAddressRule _addressRule = new BillAddressRule();
        private BillCityRule _cityRule = new BillCityRule();
        private BillNameRule _nameRule = new BillNameRule();
        private BillTelephoneRule _phoneRule = new BillTelephoneRule();
        private BillZipRule _zipRule = new BillZipRule();

        private ICreditCard _card;
        /// <summary>
        /// Read-only; Load sets the backing field when its first parameter is true, and nothing
        /// else in this class reads it.
        /// </summary>
        public bool UpdateContent
        {
            get { return _updateContent; }
        }
        public bool CanSave
        {
            // Card is tested first, and the && stops there when it is null, because
            // IsShippingInfoValid reads Card's fields with no null check.
            get { return Card!=null && IsShippingInfoValid; }
        }
        public IList<int> MonthRange
        {
            // Gives the months 1 through 12 as a new list on each read.
            get { return new List<int>(Enumerable.Range(1, 12)); }
        }

        public IList<int> YearRange
        {
            // Enumerable.Range(start, count) gives 25 years: with a current year of Y, the list
            // runs from Y to Y + 24.
            get { return new List<int>(Enumerable.Range(DateTime.Now.Year, 25)); }
        }

        public IList<Country> Countries
        {
            get { return StoreModel.Instance.Countries; }
        }

        public IList<CountryState> States
        {
            get { return StoreModel.Instance.States; }
        }

        /// <summary>
        /// Name, first address line, city, zip and phone must each pass their rule, while state and
        /// country only have to be non-empty; Address2 is not checked at all.
        /// </summary>
        public Boolean IsShippingInfoValid
        {
            get
            {
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                return (_nameRule.Validate(Card.BillName, culture).IsValid &&
                        _addressRule.Validate(Card.BillToAddress.BillAddress1, culture).IsValid &&
                        _cityRule.Validate(Card.BillToAddress.BillCity, culture).IsValid &&
                        _zipRule.Validate(Card.BillToAddress.BillZip, culture).IsValid &&
                        !String.IsNullOrEmpty(Card.BillToAddress.BillState) &&
                        !String.IsNullOrEmpty(Card.BillToAddress.BillCountryCode) &&
                        _phoneRule.Validate(Card.BillTelephone, culture).IsValid);
            }
        }
        private bool _canFillForm;

        /// <summary>
        /// The first read runs FillForm: with the flag true it fills the form from a clone of the
        /// saved card; with it false it only raises LoadingComplete.
        /// </summary>
        public bool CanFillForm
        {
            get
            {
                // The form is filled on the first read only, so later reads keep the user's edits.
                if (!_formFilled)
                {
                    _formFilled = true;
                    FillForm(_canFillForm);
                }
                return _canFillForm;
            }
            set
            {
                _canFillForm = value;
                NotifyPropertyChanged(() => CanFillForm);
            }
        }
        /// <summary>
        /// Replacing the card changes every field CanSave depends on, so CanSave is raised along
        /// with Card.
        /// </summary>
        public ICreditCard Card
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

        public string Name
        {
            // Each field property below writes straight through to the card and raises CanSave,
            // because any edit can change the validation result.
            get { return Card.BillName; }
            set
            {
                Card.BillName = value;
                NotifyPropertyChanged(() => Name);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public string Address1
        {
            get { return Card.BillToAddress.BillAddress1; }
            set
            {
                Card.BillToAddress.BillAddress1 = value;
                NotifyPropertyChanged(() => Address1);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public string Address2
        {
            get { return Card.BillToAddress.BillAddress2; }
            set
            {
                Card.BillToAddress.BillAddress2 = value;
                NotifyPropertyChanged(() => Address2);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public string City
        {
            get { return Card.BillToAddress.BillCity; }
            set
            {
                Card.BillToAddress.BillCity = value;
                NotifyPropertyChanged(() => City);
                NotifyPropertyChanged(() => CanSave);
            }
        }

        public Country Country
        {
            get
            {
                // Looks up the country by the card's code; SingleOrDefault returns null when no
                // country matches, and throws if more than one does.
                return Countries.SingleOrDefault(item => item.CountryCode == Card.BillToAddress.BillCountryCode);
            }

            set
            {
                // A null selection is ignored, so clearing the box keeps the previous country code
                // on the card.
                if (value != null)
                {
                    Card.BillToAddress.BillCountryCode = value.CountryCode;

                    // GetStates is called with the new code before States is raised, so that
                    // readers of States see the chosen country's list.
                    StoreModel.Instance.GetStates(value.CountryCode);

                    NotifyPropertyChanged(() => Country);
                    NotifyPropertyChanged(() => States);
                    NotifyPropertyChanged(() => CanSave);
                }
            }
        }

        public CountryState State
        {
            get
            {
                // With no state code there is nothing to match, so the search is skipped.
                if (Card.BillToAddress.BillState == null)
                {
                    return null;
                }
                else
                {
                    return States.SingleOrDefault(state => state.StateCode == Card.BillToAddress.BillState);
                }
            }

            set
            {
                if (value != null)
                {
                    // Only the state's code is stored on the card; the getter finds the object
                    // again from States.
                    Card.BillToAddress.BillState = value.StateCode;
                    NotifyPropertyChanged(() => State);
                    NotifyPropertyChanged(() => CanSave);
                }
            }
        }

        public string Zip
        {
            get { return Card.BillToAddress.BillZip; }
            set
            {
                Card.BillToAddress.BillZip = value;
                NotifyPropertyChanged(() => Zip);
                NotifyPropertyChanged(() => CanSave);
            }
        }
        public string Phone
        {
            get { return Card.BillTelephone; }
            set
            {
                Card.BillTelephone = value;
                NotifyPropertyChanged(() => Phone);
                NotifyPropertyChanged(() => CanSave);
            }
        }
        /// <summary>
        /// A plain auto-property with no change notification; it is passed as it stands to
        /// UpdateShippingInfo.
        /// </summary>
        public string ShipMethod { get; set; }
        private bool _updateContent;
        private bool _formFilled;

        #endregion

        #region Commands

        public System.Windows.Input.ICommand NextCommand
        {
            get
            {
                // A new command is built on each read of the property.
                return new RelayCommand(param =>
                {
                    // The details (edited or not) are sent first and navigation waits for
                    // completion; the store keeps the state's code.
                    NotifyStateChanged(LoadingStates.OperationCompletedSuccessfully, true);
                    // The handler is attached before the call so that the completion event is not
                    // missed; the handler detaches itself, so each send adds exactly one
                    // subscription.
                    StoreModel.Instance.UpdateShippingInfoCompleted +=
                        Instance_UpdateShippingInfoCompleted;
                    StoreModel.Instance.UpdateShippingInfo(Name, Address1, Address2,
                        City,
                        Card.BillToAddress.BillState, Zip, Phone,
                        ShipMethod, Card.BillToAddress.BillCountryCode);
                });
            }
        }

        void Instance_UpdateShippingInfoCompleted(object sender,
            System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // The loading state ends before either outcome is handled.
            NotifyStateChanged(LoadingStates.LoadingComplete, true);
            StoreModel.Instance.UpdateShippingInfoCompleted -=
                Instance_UpdateShippingInfoCompleted;

            // A refused update keeps the form open and shows the store's message.
            if (e.Error != null)
            {
                Dispatcher.Invoke(new Action(() => MessageDialog.Alert(e.Error.Message)));
                return;
            }

            // Navigation is run through the dispatcher on the UI thread and passes the edited copy
            // of the card to the checkout view.
            Dispatcher.Invoke(
                new Action(() =>
                    DialogViewModel.Instance.Navigate(
                        new NavigationItem<CheckOutView>(Card))));
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(param => DialogViewModel.Instance.NavigateBackOrClose());
            }
        }

        /// <summary>
        /// Runs once, from the first read of CanFillForm; with the flag false, the only effect is
        /// the LoadingComplete state at the end.
        /// </summary>
        private void FillForm(bool _canFill)
        {
            Execute.OnUIThread(() =>
            {
                if (_canFill)
                {
                    // This second copy replaces the one made in the constructor. Each field is
                    // then assigned through its setter so that bindings get change events; for
                    // example, Name = Card.BillName writes the same value back and raises Name and
                    // CanSave.
                    Card = DeepClone<ICreditCard>(StoreModel.Instance.CreditCard);
                    Name = Card.BillName;
                    Address1 = Card.BillToAddress.BillAddress1;
                    Address2 = Card.BillToAddress.BillAddress2;
                    City = Card.BillToAddress.BillCity;
                    // Country is set before State because the Country setter loads that country's
                    // states, which the State lookup below searches.
                    if (Countries != null)
                    {
                        Country = Countries.SingleOrDefault(
                                item => item.CountryCode == Card.BillToAddress.BillCountryCode);
                    }

                    if (States != null)
                    {
                        State = States.SingleOrDefault(
                                state => state.StateCode == Card.BillToAddress.BillState);
                    }
                    Zip = Card.BillToAddress.BillZip;
                    Phone = Card.BillTelephone;
                    NotifyPropertyChanged(() => CanSave);
                }
            });
            // Raised whether or not the form was filled.
            NotifyStateChanged(LoadingStates.LoadingComplete, true);
        } 

        #endregion

        public ShippingViewModel()
        {
            // With no saved card the form starts empty and CanFillForm stays false. Otherwise it
            // is set to true, which only records the flag; the fill happens on the first read.
            Card = StoreModel.Instance.CreditCard;
            if (Card == null)
            {
                Card = new CreditCard();
            }
            else
            {
                Card = DeepClone<ICreditCard>(StoreModel.Instance.CreditCard);
                CanFillForm = true;
               
            }
            // Both lists come from the store, so they are raised once the card is in place.
            NotifyPropertyChanged(() => Countries);
            NotifyPropertyChanged(() => States);
        }

        public override void Load(object parameters)
        {
            base.Load(parameters);
            var paramList = parameters as object[];
            // Parameters are null or an object array. A first element equal to true sets
            // UpdateContent.
            if (paramList != null && paramList.Length > 0)
            {
                // Equals(true) matches only a boxed true value, so any other first element leaves
                // UpdateContent false.
                if (paramList[0].Equals(true))
                {
                    _updateContent = true;
                }
            }

        }

        public override void Initialize()
        {
            base.Initialize();
            NotifyStateChanged(LoadingStates.LoadingComplete, true);
        }

        /// <summary>
        /// Copies an object graph by serializing it into memory and reading it back. Position is
        /// reset to 0 so Deserialize reads from the start of the stream, and the result is cast
        /// back to T. BinaryFormatter needs every object in the graph to be serializable.
        /// </summary>
        private static T DeepClone<T>(T from)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, from);
                stream.Position = 0;

                var to = formatter.Deserialize(stream);
                return (T)to;
            }
        }
    }
}
