/*
 * Holds a card company in Company and maps it to and from text codes, while the nested
 * CardValidator checks an account number against a chosen company. Validate keeps only the digits
 * of the input, rejects more than 16, applies the company's length and leading-digit rules, then
 * runs the Mod10 (Luhn) checksum. ToString and CodeToAccountType are inverse single-letter
 * mappings for Amex, Discover, MasterCard and Visa, and StringToAccountType maps display names by
 * prefix.
 */
namespace TORVALIX.Data
{
    #region Using Directives

    using System;
    using System.Linq;
    using System.Text;

    #endregion

    /// <summary>
    /// This class represetns credit card account type (company)
    /// </summary>
    [Serializable]
    public class CreditCardAccountType
    {
        /// <summary>
        /// Represents credit card account type (company)
        /// </summary>
        public enum CardCompany
        {
            /// <summary>
            /// Unknown, empty, null
            /// </summary>
            None,
            
            /// <summary>
            /// American Express card, watermark Amex
            /// </summary>
            Amex,

            /// <summary>
            /// Dsicover card, watermark Discover
            /// </summary>
            Discover,

            /// <summary>
            /// MasterCard card, watermark MasterCard
            /// </summary>
            MasterCard,

            /// <summary>
            /// Visa card, watermark Visa
            /// </summary>
            Visa,

            /// <summary>
            /// Each card numbers beginning with 561 or 560, bankcard
            /// </summary>
            BankCard,

            /// <summary>
            /// Each card numbers beginning with 30, 36, 38, diners club
            /// </summary>
            DinersClub,

            /// <summary>
            /// Each card numbers beginning with 35, jcb
            /// </summary>
            JCB
        }

        /// <summary>
        /// This class represents credit card validator
        /// </summary>
        public class CardValidator
        {
            /// <summary>
            /// Forbid instantiating
            /// </summary>
            private CardValidator()
            {
            }

            /// <summary>
            /// This method validates the account number 
            /// based on its company and according to the Mod10 standard
            /// </summary>
            /// <param name="cardType">company</param>
            /// <param name="cardNumber">account number</param>
            /// <returns>true: valid, false: invalid</returns>
            public static bool Validate(CardCompany cardType, string cardNumber)
            {
                // Non-digit characters such as spaces or dashes are skipped, so "4111 1111 1111
                // 1111" yields 16 digits; a null cardNumber throws on the Length access.
                StringBuilder digitsBuilder = new StringBuilder();
                int numDigits = 0;

                int i;
                for (i = 0; i < cardNumber.Length; i++)
                {
                    if(Char.IsDigit(cardNumber, i))
                    {
                        // Checked before appending, so the 17th digit returns false at once.
                        if(digitsBuilder.Length >= 16)
                        {
                            return false;
                        }

                        digitsBuilder.Append(cardNumber[i]);
                        numDigits++;
                    }
                }

                string digits = digitsBuilder.ToString();

                // Each case checks the digit count before indexing into digits, so the index reads
                // stay in range; None has no case and goes straight to the checksum, where zero
                // digits give a sum of 0 and a true result.
                switch (cardType)
                {
                    case CardCompany.MasterCard:
                        if(numDigits != 16)
                        {
                            return false;
                        }

                        // Accepts 51 to 55 as the first two digits.
                        if (digits[0] != '5' || digits[1] == '0' || digits[1] > '5')
                        {
                            return false;
                        }
                        break;
                    case CardCompany.BankCard:
                        if (numDigits != 16)
                        {
                            return false;
                        }

                        // Accepts 560 and 561 as the first three digits.
                        if (digits[0] != '5' || digits[1] != '6' || digits[2] > '1')
                        {
                            return false;
                        }
                        break;
                    case CardCompany.Visa:
                        if (numDigits != 16 && numDigits != 13)
                        {
                            return false;
                        }

                        if(digits[0] != '4')
                        {
                            return false;
                        }
                        break;
                    case CardCompany.Amex:
                        if (numDigits != 15)
                        {
                            return false;
                        }

                        // Accepts only 34 or 37.
                        if(digits[0] != '3' || (digits[1] != '4' && digits[1] != '7'))
                        {
                            return false;
                        }
                        break;
                    case CardCompany.Discover:
                        if (numDigits != 16)
                        {
                            return false;
                        }

                        // Only the 6011 prefix passes here.
                        if(digits[0] != '6' || digits[1] != '0' || digits[2] != '1' || digits[3] != '1')
                        {
                            return false;
                        }
                        break;
                    case CardCompany.DinersClub:
                        if (numDigits != 14)
                        {
                            return false;
                        }

                        // Accepts 300 to 305, 36 and 38; for example 306 fails because the second
                        // digit is 0 and the third is above 5.
                        if(digits[0] != '3' || ((digits[1] != '0' && digits[1] != '6' && digits[1] != '8') || (digits[1] == '0' && digits[2] > '5')))
                        {
                            return false;
                        }
                        break;
                    case CardCompany.JCB:
                        if (numDigits != 16 && numDigits != 15)
                        {
                            return false;
                        }

                        // Accepts 35 for both 15- and 16-digit numbers.
                        if(digits[0] != '3' || digits[1] != '5')
                        {
                            return false;
                        }
                        break;
                }

                int sum = 0;

                // Walks from the rightmost digit and doubles every second one: the rightmost index
                // numDigits - 1 never matches numDigits % 2, so doubling starts one position to
                // its left. A doubled 7 gives 14, which adds 1 + 4 = 5.
                for(i = numDigits - 1; i >= 0; i--)
                {
                    if (i % 2 == numDigits % 2)
                    {
                        int doubled = (digits[i] - '0') * 2;
                        sum += doubled / 10 + doubled % 10;
                    }
                    else
                    {
                        sum += digits[i] - '0';
                    }
                }

                // Example with None and "18": i = 1 adds 8, i = 0 doubles 1 to 2, sum 10, so the
                // result is true.
                return sum%10 == 0;
            }
        }

        /// <summary>
        /// Convert company to string
        /// </summary>
        /// <returns>company</returns>
        public override string ToString()
        {
            // BankCard, DinersClub, JCB and None have no letter code and give an empty string.
            switch(Company)
            {
                case CardCompany.Amex:
                    return "A";
                case CardCompany.Discover:
                    return "D";
                case CardCompany.MasterCard:
                    return "M";
                case CardCompany.Visa:
                    return "V";
                default:
                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Convert string to company
        /// </summary>
        /// <param name="code">string</param>
        /// <returns>CardCompany</returns>
        public static CardCompany CodeToAccountType(string code)
        {
            // Matching is exact and case-sensitive; any other text, including null or lowercase
            // letters, gives None.
            switch (code)
            {
                case "A":
                    return CardCompany.Amex;
                case "D":
                    return CardCompany.Discover;
                case "M":
                    return CardCompany.MasterCard;
                case "V":
                    return CardCompany.Visa;
                default:
                    break;
            }

            return CardCompany.None;
        }

        /// <summary>
        /// Convert string to company
        /// </summary>
        /// <param name="company">string</param>
        /// <returns>CardCompany</returns>
        public static CardCompany StringToAccountType(string company)
        {
            // Prefixes are tried in this order and are case-sensitive, so "MasterCard" and "Master
            // Card" both match "Master", while "visa" gives None; a null argument throws.
            if (company.StartsWith("Amex"))
                return CardCompany.Amex;
            if (company.StartsWith("Discover"))
                return CardCompany.Discover;
            if (company.StartsWith("Master"))
                return CardCompany.MasterCard;
            if (company.StartsWith("Visa"))
                return CardCompany.Visa;
            return CardCompany.None;
        }

        /// <summary>
        /// Card company
        /// </summary>
        public CardCompany Company
        {
            // Defaults to None, the first enum member, until it is set.
            set;
            get;
        }
    }
}
