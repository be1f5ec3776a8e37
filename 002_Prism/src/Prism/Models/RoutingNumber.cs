/*
 * Wraps a validated nine-digit US bank routing number. Instances exist only through TryParse or
 * Parse, which trim the input, require exactly nine digits and check the ABA checksum, so every
 * Value has passed both tests. Helpers mask a number for display and turn a failed check into a
 * user message.
 */
using Prism.Models.Resources;
using Prism.Utilities;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prism.Models
{
    public sealed class RoutingNumber
    {
        private static readonly Regex RoutingNumberRegex;
        private readonly string value;

        static RoutingNumber()
        {
            RoutingNumberRegex = RegexUtility.Create(@"^[0-9]{9}$");
        }

        private RoutingNumber(string value)
        {
            this.value = value;
        }

        public string Value
        {
            get { return this.value; }
        }

        public static string ToRestrictedDisplay(string value)
        {
            // Parse throws ArgumentOutOfRangeException for invalid input, so past this point the
            // value has nine digits and masking gives five X's plus the last four, e.g. 123456780
            // shows as XXXXX6780.
            RoutingNumber number = RoutingNumber.Parse(value);
            string display = number.value;

            // Restrict all but the last four digits.
            display = new string('X', display.Length - 4) + display.Substring(display.Length - 4, 4);

            return display;
        }

        public static RoutingNumber Parse(string value)
        {
            RoutingNumber result;
            if (!RoutingNumber.TryParse(value, out result))
            {
                throw new ArgumentOutOfRangeException("value");
            }
            return result;
        }

        public static bool TryParse(string value, out RoutingNumber number)
        {
            number = null;
            value = StringUtility.TrimSafe(value);
            if (!RoutingNumberRegex.IsMatch(value))
            {
                return false;
            }
            if (!IsChecksumValid(value))
            {
                return false;
            }
            number = new RoutingNumber(value);
            return true;
        }

        public static bool IsRoutingNumberValid(string value, out string message)
        {
            message = null;
            value = StringUtility.TrimSafe(value);
            // Blank input gets the empty message; anything else that fails parsing gets the
            // invalid one.
            if (string.IsNullOrEmpty(value))
            {
                message = Strings.RoutingNumberEmpty;
                return false;
            }
            RoutingNumber number;
            if (!RoutingNumber.TryParse(value, out number))
            {
                message = Strings.RoutingNumberInvalid;
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return this.value;
        }

        private static bool IsChecksumValid(string value)
        {
            int[] digits = value.Select(c => NumberUtility.ParseInvariant(c.ToString())).ToArray();

            // Weights 7, 3 and 9 repeat over the first eight digits, and the sum mod 10 must equal
            // the ninth digit. For example, 12345678 gives 84 + 45 + 81 = 210, so 123456780 is
            // valid. The indexing assumes the regex has already guaranteed nine digits.
            int s = (
                (7 * (digits[0] + digits[3] + digits[6])) +
                (3 * (digits[1] + digits[4] + digits[7])) +
                (9 * (digits[2] + digits[5]))
                ) % 10;
            return digits[8] == s;
        }
    }
}
