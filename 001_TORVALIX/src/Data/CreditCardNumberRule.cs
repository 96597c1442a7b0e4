namespace TORVALIX.Data
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Globalization;

    /// <summary>
    /// Credit Card Account Number Validation Rule
    /// </summary>
    public class AccountNumberRule : ValidationRule
    {
        #region AmericanExpress, Discover, MasterCard, Visa Card Number Prefix

        /// <summary>
        /// AmericanExpress prefix digits
        /// </summary>
        private readonly string[] AMEX = new string[] { "34", "37" };

        /// <summary>
        /// Discover prefix digits
        /// </summary>
        private readonly string[] DISCOVER = new string[] { "65", "6011", "62", "64" };

        /// <summary>
        /// MasterCard prefix digits
        /// </summary>
        private readonly string[] MASTERCARD = new string[] { "51", "52", "53", "54", "55" };

        /// <summary>
        /// Visa prefix digits
        /// </summary>
        private readonly string[] VISA = new string[] { "4" };

        #endregion 

        /// <summary>
        /// Watermark as the prompt text
        /// </summary>
        public string Watermark
        {
            get;
            set;
        }

        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string cardNumber;
            bool checkCardType = false;
            // A CreditCard value is checked against its own company. A plain string has its
            // company guessed from the prefix. Any other type leaves cardNumber null, which the
            // digit check rejects.
            var card = value as CreditCard;
            if (card == null)
            {
                cardNumber = value as string;
            }
            else
            {
                cardNumber = card.AccountNumber;
                checkCardType = true;
            }

            // All characters of card number must be digital
            if (!IsAllDigits(cardNumber))
            {
                // The number is not trimmed, so spaces or dashes make it fail here.
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_card_number_validation"));
            }

            CreditCardAccountType.CardCompany accountType;

            // Check if the card type matches with card number matches
            if (checkCardType)
            {
                accountType = card.Card.Company;
            }
            else
            {
                accountType = GuessCardCompany(cardNumber);
            }

            int cardLength;
            string[] cardPrefices;
            
            switch(accountType)
            {
                case CreditCardAccountType.CardCompany.Amex:
                    // This rule requires exactly 16 digits for every company except Amex.
                    // CardValidator.Validate also allows 13 digits for Visa.
                    cardLength = 15;
                    cardPrefices = AMEX;
                    break;
                case CreditCardAccountType.CardCompany.Discover:
                    cardLength = 16;
                    cardPrefices = DISCOVER;
                    break;
                case CreditCardAccountType.CardCompany.MasterCard:
                    cardLength = 16;
                    cardPrefices = MASTERCARD;
                    break;
                case CreditCardAccountType.CardCompany.Visa:
                    cardLength = 16;
                    cardPrefices = VISA;
                    break;
                // An unknown company gets an empty prefix list, so its number can never pass the
                // prefix check below.
                default:
                    cardLength = 16;
                    cardPrefices = new string[]{};
                    break;
            }

            // The card number must have the length of its card type
            if (cardNumber.Length != cardLength)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_card_number_validation"));
            }

            // Check if the card numbers has valid prefix digits of selected card type
            bool prefixValid = cardPrefices.Aggregate(false, (current, s) => current | cardNumber.StartsWith(s));

            // prefixValid is true when any prefix matches. An empty list gives false.
            if (!prefixValid)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_card_number_validation"));
            }

            // Check with Luhn algorithm
            if (!IsCheckDigitValid(cardNumber))
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_card_number_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }

        /// <summary>
        /// Guess the card company from the card number
        /// </summary>
        /// <param name="cardNumber">credit card account number</param>
        /// <returns>card company</returns>
        private CreditCardAccountType.CardCompany GuessCardCompany(string cardNumber)
        {
            // The prefix sets do not overlap, so the order of these tests does not change the
            // result.
            CreditCardAccountType.CardCompany accountType;
            if (IsCardType(AMEX, cardNumber))
                accountType = CreditCardAccountType.CardCompany.Amex;
            else if (IsCardType(DISCOVER, cardNumber))
                accountType = CreditCardAccountType.CardCompany.Discover;
            else if (IsCardType(MASTERCARD, cardNumber))
                accountType = CreditCardAccountType.CardCompany.MasterCard;
            else if (IsCardType(VISA, cardNumber))
                accountType = CreditCardAccountType.CardCompany.Visa;
            else
                accountType = CreditCardAccountType.CardCompany.None;
            return accountType;
        }

        /// <summary>
        /// Check if the prefix digits of the card number belong to selected card company
        /// </summary>
        /// <param name="cardPrefices">prefix digits</param>
        /// <param name="cardNumber">credit card account number</param>
        /// <returns>true: prefix valid, false: prefix invalid</returns>
        internal static bool IsCardType(string[] cardPrefices, string cardNumber)
        {
            return cardPrefices.Aggregate(false, (current, s) => current | cardNumber.StartsWith(s));
        }

        /// <summary>
        /// Check if the card number contains only digits
        /// </summary>
        /// <param name="cardNumber">credit card account number</param>
        /// <returns>true: digital, false: has others</returns>
        internal static bool IsAllDigits(string cardNumber)
        {
            // Null or empty input counts as not all digits, so callers need no separate empty
            // check.
            if (string.IsNullOrEmpty(cardNumber))
                return false;

            var others = from c in cardNumber.ToCharArray()
                         where c < '0' || c > '9'
                         select c;
            return !others.Any();
        }

        /// <summary>
        /// Check with Luhn algorithm
        /// </summary>
        /// <param name="cardNumber">credit card account number</param>
        /// <returns>true: check digit valid, false: invalid</returns>
        private bool IsCheckDigitValid(string cardNumber)
        {
            // doubles[d] is the digit sum of 2·d minus d. Adding d and then doubles[d] therefore
            // gives the digit sum of 2·d. For example, 7 + (-2) = 5 = 1 + 4.
            sbyte[] doubles = new sbyte[] { 0, 1, 2, 3, 4, -4, -3, -2, -1, 0 };
            int sum = 0;
            char[] chars = cardNumber.ToCharArray();
            for (int i = chars.Length - 1; i > -1; i--)
            {
                // number must be 0 to 9 to index doubles, which relies on the digit check the
                // caller made.
                int number = chars[i] - '0';
                sum += number;
                // The C# remainder keeps the sign of the dividend. The rightmost digit gives -1 %
                // 2 == -1, so it is not doubled, and the next digit gives 0, so it is.
                if ((i - chars.Length) % 2 == 0)
                {
                    sum += doubles[number];
                }
            }

            return sum % 10 == 0;
        }
    }

    /// <summary>
    /// Credit Card Security Number Validation Rule
    /// </summary>
    public class SecurityCodeRule : ValidationRule
    {
        /// <summary>
        /// Watermark as the prompt text
        /// </summary>
        public string Watermark
        {
            get;
            set;
        }

        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // IsAllDigits rejects the empty string, so a blank code fails here.
            string securityCode = value == null ? string.Empty : ((string)value).Trim();
            if (!AccountNumberRule.IsAllDigits(securityCode))
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_security_code_validation"));
            }

            // Only 3 or 4 digits pass. The watermark only matters if it is itself 3 or 4 digits.
            if (securityCode.Length < 3 || securityCode.Length > 4 || securityCode == Watermark)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_security_code_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
