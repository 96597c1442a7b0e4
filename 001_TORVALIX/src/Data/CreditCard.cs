using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace TORVALIX.Data
{
    /// <summary>
    /// Contains all the information for an ecommerce credit card transaction
    /// </summary>
    [Serializable]
    public class CreditCard : ICreditCard
    {

        #region variables

        [NonSerializedAttribute]
        private AccountNumberRule _cardNumberRule = new AccountNumberRule();
        [NonSerializedAttribute]
        private BillAddressRule _addressRule = new BillAddressRule();
        [NonSerializedAttribute]
        private BillCityRule _cityRule = new BillCityRule();
        [NonSerializedAttribute]
        private BillNameRule _nameRule = new BillNameRule();
        [NonSerializedAttribute]
        private BillTelephoneRule _phoneRule = new BillTelephoneRule();
        [NonSerializedAttribute]
        private BillZipRule _zipRule = new BillZipRule();
        [NonSerializedAttribute]
        private SecurityCodeRule _securityCodeRule = new SecurityCodeRule();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CreditCard"/> class.
        /// </summary>
        public CreditCard()
        {
            BillToAddress = new Address();
            Card = new CreditCardAccountType();

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreditCard"/> class.
        /// </summary>
        /// <param name="xDoc">The xDocument.</param>
        public CreditCard(XDocument xDoc)
        {
            FromXElements(xDoc);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="CreditCard"/> class.
        /// </summary>
        /// <param name="cc">The cc.</param>
        public CreditCard(CreditCard cc)
            : this()
        {
            // A null source leaves the blank card made by this(). A non-null source must have
            // non-null BillToAddress and Card.
            if (cc != null)
            {
                BillName = cc.BillName;
                BillToAddress.BillAddress1 = cc.BillToAddress.BillAddress1;
                BillToAddress.BillAddress2 = cc.BillToAddress.BillAddress2;
                BillToAddress.BillCity = cc.BillToAddress.BillCity;
                BillToAddress.BillState = cc.BillToAddress.BillState;
                BillToAddress.BillZip = cc.BillToAddress.BillZip;
                BillToAddress.BillCountryCode = cc.BillToAddress.BillCountryCode;
                BillTelephone = cc.BillTelephone;
                Card.Company = cc.Card.Company;
                AccountNumber = cc.AccountNumber;
                ExpirationMonth = cc.ExpirationMonth;
                ExpirationYear = cc.ExpirationYear;
                SecurityCode = cc.SecurityCode;
            }
        }

        #endregion
       

        #region Methods

        /// <summary>
        /// Clears out everything in the CreditCard
        /// </summary>
        public void Clear()
        {
            UserId = "";
            BillName = "";
            BillToAddress.BillAddress1 = "";
            BillToAddress.BillAddress2 = "";
            BillToAddress.BillAddress3 = "";
            BillToAddress.BillCity = "";
            BillToAddress.BillState = "";
            BillToAddress.BillZip = "";
            BillTelephone = "";
            Card.Company = CreditCardAccountType.CardCompany.None;
            AccountNumber = "";
            ExpirationMonth = 0;
            ExpirationYear = 0;
            SecurityCode = "";
            
            
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// This is basic validation. Does not call web services for validation.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get
            {
                // All rules validate against the current culture.
                var c = CultureInfo.CurrentCulture;

                // Checks run in order and stop at the first failure. State and country only need
                // to be non-empty, and month and year only non-zero; no range or date check
                // happens here. The account number rule receives the whole card, not just the
                // number.
                return ((_nameRule.Validate(BillName, c).IsValid) &&
                    (_addressRule.Validate(BillToAddress.BillAddress1, c).IsValid) &&
                    (_cityRule.Validate(BillToAddress.BillCity, c).IsValid) &&
                    (_zipRule.Validate(BillToAddress.BillZip, c).IsValid) &&
                    (!(string.IsNullOrEmpty(BillToAddress.BillState))) &&
                    (!(string.IsNullOrEmpty(BillToAddress.BillCountryCode))) &&
                    (_phoneRule.Validate(BillTelephone, c).IsValid) &&
                    (_cardNumberRule.Validate(this, c).IsValid) &&
                    (Card.Company != CreditCardAccountType.CardCompany.None) &&
                    (ExpirationMonth != 0) &&
                    (ExpirationYear != 0));
            }
        }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        /// <value>The user id.</value>
        public string UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the credit card holder.
        /// </summary>
        /// <value>The name on the card</value>
        public string BillName 
        { 
            get; 
            set;
        }

        /// <summary>
        /// Gets or sets the billing address.
        /// </summary>
        /// <value>The billing address.</value>
        public Address BillToAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the phone number listed for this card.
        /// </summary>
        /// <value>the phone number listed for this card.</value>
        public string BillTelephone
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the credit card.
        /// </summary>
        /// <value>The credit card.</value>
        public CreditCardAccountType Card
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the account number of the credit card.
        /// </summary>
        /// <value>The account number.</value>
        public string AccountNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the expiration month.
        /// </summary>
        /// <value>The expiration month.</value>
        public int ExpirationMonth
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the expiration year.
        /// </summary>
        /// <value>The expiration year.</value>
        public int ExpirationYear
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the security code.
        /// </summary>
        /// <value>The security code.</value>
        public string SecurityCode
        {
            get;
            set;
        }

        #region Private Methods

        /// <summary>
        /// Reads the fields from the X elements.
        /// </summary>
        /// <param name="xDoc">The xDoc.</param>
        private void FromXElements(XDocument xDoc)
        {
            // Created here because the XDocument constructor does not call this().
            BillToAddress = new Address();
            Card = new CreditCardAccountType();

            if (xDoc != null)
            {
                try
                {
                    // Casting a missing element to string gives null, so an absent field becomes
                    // an empty string.
                    BillName = (string)xDoc.Descendants("BillName").FirstOrDefault() ?? "";
                    BillToAddress.BillAddress1 = (string)xDoc.Descendants("BillAddress1").FirstOrDefault() ?? "";
                    BillToAddress.BillAddress2 = (string)xDoc.Descendants("BillAddress2").FirstOrDefault() ?? "";
                    BillToAddress.BillCity = (string)xDoc.Descendants("BillCity").FirstOrDefault() ?? "";
                    BillToAddress.BillState = (string)xDoc.Descendants("BillState").FirstOrDefault() ?? "";
                    BillToAddress.BillZip = (string)xDoc.Descendants("BillZip").FirstOrDefault() ?? "";
                    BillToAddress.BillCountryCode = (string)xDoc.Descendants("BillCountryCode").FirstOrDefault() ?? "";

                    BillTelephone = (string)xDoc.Descendants("BillTelephone").FirstOrDefault() ?? "";
                    // CodeToAccountType has to accept the text that Card.ToString() writes in
                    // ToXElements.
                    Card.Company = CreditCardAccountType.CodeToAccountType((string)xDoc.Descendants("AccountType").FirstOrDefault() ?? "");
                    AccountNumber = (string)xDoc.Descendants("AccountNumber").FirstOrDefault() ?? "";
                    // A missing month defaults to 1 and a missing year to the current year.
                    // Non-numeric text throws, and the catch leaves every later field unset.
                    // Example: a bad month leaves ExpirationMonth and ExpirationYear at 0 and
                    // SecurityCode null.
                    ExpirationMonth = int.Parse((string)xDoc.Descendants("ExpirationMonth").FirstOrDefault() ?? "1");
                    ExpirationYear = int.Parse((string)xDoc.Descendants("ExpirationYear").FirstOrDefault() ?? DateTime.Now.Year.ToString());
                    SecurityCode = (string)xDoc.Descendants("SecurityCode").FirstOrDefault() ?? "";
                }
                catch { }
            }
        }

        /// <summary>
        /// Emits the billing and card fields under the names FromXElements reads. SecurityCode is
        /// not among them, so reading this output back leaves it empty.
        /// </summary>
        public List<XElement> ToXElements()
        {
            List<XElement> elements = new List<XElement>(16)
            {
                new XElement("BillName", BillName),
                new XElement("BillAddress1", BillToAddress.BillAddress1),
                new XElement("BillAddress2", BillToAddress.BillAddress2),
                new XElement("BillAddress3", BillToAddress.BillAddress3),
                new XElement("BillCity", BillToAddress.BillCity),
                new XElement("BillState", BillToAddress.BillState),
                new XElement("BillZip",BillToAddress.BillZip),
                new XElement("BillCountryCode", BillToAddress.BillCountryCode),
                new XElement("BillTelephone", BillTelephone),
                new XElement("AccountType", Card.ToString()),
                new XElement("AccountNumber", AccountNumber),
                new XElement("ExpirationMonth", ExpirationMonth),
                new XElement("ExpirationYear", ExpirationYear),
            };

            return elements;
        }

        #endregion

        #endregion
    }
}
