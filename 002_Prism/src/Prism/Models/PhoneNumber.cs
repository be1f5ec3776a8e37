using System.Text.RegularExpressions;
using Prism.Models.Resources;
using Prism.Utilities;

namespace Prism.Models
{
    /// <summary>
    /// A US phone number: a three-digit area code, a three-digit exchange and a four-digit line,
    /// shown as 555-555-1234.
    /// </summary>
    public sealed class PhoneNumber
    {
        /// <summary>
        /// Digits with spaces, dashes, dots or parentheses between them, and an optional leading
        /// plus sign.
        /// </summary>
        private static readonly Regex PhoneNumberRegex;

        static PhoneNumber()
        {
            PhoneNumberRegex = RegexUtility.Create(@"^\+?[0-9 ().-]+$");
        }

        /// <summary>
        /// The ten digits, without the country code.
        /// </summary>
        private readonly string value;

        private PhoneNumber(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// Accepts ten digits, with or without the country code 1 in front. Seven digits are
        /// reported as a missing area code, another country code as a foreign number. Area codes
        /// and exchanges start with 2 through 9.
        /// </summary>
        public static bool TryParse(string text, out PhoneNumber phoneNumber, out string message)
        {
            phoneNumber = null;
            text = text.TrimSafe();

            if (text.Length == 0)
            {
                message = Strings.PhoneNumberEmpty;
                return false;
            }

            if (!PhoneNumberRegex.IsMatch(text))
            {
                message = Strings.PhoneNumberInvalid;
                return false;
            }

            var digits = Regex.Replace(text, "[^0-9]", string.Empty);

            if (digits.Length == 11 && digits[0] == '1')
            {
                digits = digits.Substring(1);
            }
            else if (text.StartsWith("+"))
            {
                message = Strings.PhoneNumberForeign;
                return false;
            }

            if (digits.Length == 7)
            {
                message = Strings.PhoneNumberAreaCodeMissing;
                return false;
            }

            if (digits.Length != 10 || digits[0] < '2' || digits[3] < '2')
            {
                message = Strings.PhoneNumberInvalid;
                return false;
            }

            phoneNumber = new PhoneNumber(digits);
            message = null;
            return true;
        }

        /// <summary>
        /// The number as 555-555-1234, or the text unchanged when it is no US phone number.
        /// </summary>
        public static string ToDisplay(string text)
        {
            PhoneNumber phoneNumber;
            string message;

            return TryParse(text, out phoneNumber, out message) ? phoneNumber.ToString() : text;
        }

        public override string ToString()
        {
            return value.Substring(0, 3) + "-" + value.Substring(3, 3) + "-" + value.Substring(6);
        }
    }
}
