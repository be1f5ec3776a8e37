using System;
using System.Text;
using System.Text.RegularExpressions;
using Prism.Utilities;

namespace Prism.Models
{
    /// <summary>
    /// Represents a type card number.
    /// </summary>
    public sealed class CardNumber
    {
        /// <summary>
        /// Patterns are built once and shared; each anchors the full digit string, so the input
        /// must already be stripped of separators.
        /// </summary>
        private static readonly Regex AmericanExpressRegex;
        private static readonly Regex DiscoverRegex;
        private static readonly Regex MasterCardRegex;
        private static readonly Regex VisaRegex;

        private readonly string value;
        private readonly CardType type;

        static CardNumber()
        {
            AmericanExpressRegex = RegexUtility.Create(@"^3[47][\d]{13}$");
            DiscoverRegex = RegexUtility.Create(@"^6011[\d]{12}$");
            // MasterCard accepts 51–55 prefixes or the 2221–2720 range, always 16 digits.
            MasterCardRegex = RegexUtility.Create(@"^(?:5[1-5][\d]{14}|2(?:22[1-9]|2[3-9][0-9]|[3-6][0-9]{2}|7[01][0-9]|720)[\d]{12})$");
            VisaRegex = RegexUtility.Create(@"^4[\d]{15}$");
        }

        /// <summary>
        /// Represents a type of card number.
        /// </summary>
        /// <paramref name="value">The card number.</paramref>
        /// <paramref name="type">The type of card number.</paramref>
        private CardNumber(string value, CardType type)
        {
            this.value = value;
            this.type = type;
        }

        public CardType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Gets a string representation of the card number with all but the last four digits
        /// substituted by X's.  For example, '4111-1111-1111-1111' would return 'XXXX XXXX XXXX 1111'.
        /// </summary>
        /// <param name="value">The card number.</param>
        public static string ToRestrictedDisplay(string value)
        {
            // Throws ArgumentOutOfRangeException for invalid input. Every valid number has at
            // least 15 digits, so there are always four digits to keep.
            var number = Parse(value).ToString();
            // For example, 4111111111111111 becomes XXXXXXXXXXXX1111, which Format groups as XXXX
            // XXXX XXXX 1111.
            number = new string('X', number.Length - 4) + number.Substring(number.Length - 4, 4);
            return Format(number);
        }

        /// <summary>
        /// Gets the canonical form of the card number.  For example, '4111-1111-1111-1111' would return '4111111111111111'.
        /// </summary>
        /// <param name="value">The card number.</param>
        public static string ToCanonical(string value)
        {
            return Parse(value).value;
        }

        /// <summary>
        /// Gets a display string.
        /// </summary>
        /// <param name="value">The card number.</param>
        public static string ToDisplay(string value)
        {
            return Parse(value).ToDisplay();
        }

        /// <summary>
        /// Keeps the first eight digits, zero-fills to the original length, and then replaces the
        /// last digit with a Luhn check digit. The input must be at least eight characters and all
        /// digits.
        /// </summary>
        public static string ToFirstBinRangeNumber(string value)
        {
            string binRangeNumber = value.Substring(0, 8);
            int zeroCount = value.Length - binRangeNumber.Length;

            var number = new StringBuilder(binRangeNumber);
            number.Append('0', zeroCount);

            // The check digit is computed over the whole string with its trailing placeholder zero
            // still present, and that zero is then replaced.
            int checkDigit = GetCheckDigit(number.ToString());
            int insertIndex = number.Length - 1;
            number.Length = insertIndex;
            number.Append(checkDigit);

            return number.ToString();
        }

        /// <summary>
        /// Validates the card number and attempts to parse it.
        /// </summary>
        /// <paramref name="value">The value to parse.</paramref>
        public static CardNumber Parse(string value)
        {
            CardNumber number;
            if(!TryParse(value, out number)) {
                throw new ArgumentOutOfRangeException("value");
            }

            return number;
        }

        /// <summary>
        /// Validates the card number and attempts to parse it.
        /// </summary>
        /// <paramref name="value">The value to parse.</paramref>
        /// <paramref name="number">The number value.</paramref>
        public static bool TryParse(string value, out CardNumber number)
        {
            // Null input becomes empty, matches no card type, and returns false instead of
            // throwing.
            number = null;
            value = GetNumericValue(value);

            // Get the type of the number.
            var type = GetCardType(value);
            if(type == CardType.None) {
                return false;
            }

            // Validate the checksum to make sure it is valid card number.
            if(!IsChecksumValid(value)) {
                return false;
            }

            number = new CardNumber(value, type);

            return true;
        }

        public string ToDisplay()
        {
            return Format(value);
        }

        public override string ToString()
        {
            return value;
        }

        /// <summary>
        /// Expects digits only; the patterns are tried in order, and the first match wins.
        /// </summary>
        public static CardType GetCardType(string value)
        {
            if(AmericanExpressRegex.IsMatch(value)) {
                return CardType.AmericanExpress;
            }
            if(DiscoverRegex.IsMatch(value)) {
                return CardType.Discover;
            }
            if(MasterCardRegex.IsMatch(value)) {
                return CardType.MasterCard;
            }
            if(VisaRegex.IsMatch(value)) {
                return CardType.Visa;
            }

            return CardType.None;
        }

        public static AccountSubtype GetAccountSubtype(string value)
        {
            switch(GetCardType(value)) {
            case CardType.AmericanExpress: return AccountSubtype.AmericanExpress;
            case CardType.Discover: return AccountSubtype.Discover;
            case CardType.MasterCard: return AccountSubtype.MasterCard;
            case CardType.Visa: return AccountSubtype.Visa;
            default: return AccountSubtype.None;
            }
        }

        /// <summary>
        /// Strips out any whitespace and dash characters.
        /// </summary>
        /// <param name="value">The value.</param>
        private static string GetNumericValue(string value)
        {
            // Null is treated as empty, so parsing fails instead of throwing.
            value = value ?? string.Empty;
            return RegexUtility.Replace(value, @"[\s-]+", string.Empty);
        }

        /// <summary>
        /// Determines whether the checksum is valid for the given value.
        /// </summary>
        /// <param name="value">The value.</param>
        private static bool IsChecksumValid(string value)
        {
            var sum = GetSum(value);
            // Luhn rule: the number is valid when the weighted digit sum is a multiple of ten.
            return(sum % 10 == 0);
        }

        private static int GetCheckDigit(string value)
        {
            int sum = GetSum(value);
            // For a sum of 67 this gives 10 - 7 = 3. A sum ending in 0 would give 10, which
            // becomes 0.
            int result = 10 - sum % 10;
            return(result < 10) ? result : 0;
        }

        private static int GetSum(string value)
        {
            // Walks right to left and doubles every second digit, starting with the one before the
            // last. A doubled digit above 9 has 9 subtracted, for example 8 gives 16, then 7.
            bool even = false;
            int sum = 0;
            for(int n = value.Length - 1; n >= 0; n--) {

                // Each character must be a digit; the card patterns make sure of this before
                // GetSum is reached from TryParse.
                int number = NumberUtility.ParseInvariant(value[n].ToString());
                if(even) {
                    number = number * 2;
                    if(number > 9) {
                        number -= 9;
                    }
                }

                sum = sum + number;
                even = !even;
            }

            return sum;
        }

        private static string Format(string number)
        {
            // Amex-length numbers are grouped 4-6-5 and 16-digit numbers 4-4-4-4. Any other length
            // is returned ungrouped.
            switch(number.Length) {
            case 15:
                number = number.Substring(0, 4) + " " + number.Substring(4, 6) + " " + number.Substring(10);
                break;
            case 16:
                number = number.Substring(0, 4) + " " + number.Substring(4, 4) + " " + number.Substring(8, 4) + " " + number.Substring(12);
                break;
            }

            return number;
        }
    }
}
