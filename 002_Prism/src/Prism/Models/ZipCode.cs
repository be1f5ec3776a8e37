/*
 * Parses five-digit ZIP codes and ZIP+4 codes (with or without the dash), keeping only the first
 * five digits as the value. TryParse reports failure by returning false, while Parse and
 * ToCanonical throw ArgumentOutOfRangeException.
 */
using System;
using System.Text.RegularExpressions;

namespace Prism.Models
{
    public sealed class ZipCode
    {
        private static readonly Regex ZipCodeRegex;
        private static readonly Regex ZipCodeDetailRegex;

        static ZipCode()
        {
            ZipCodeRegex = RegexUtility.Create("^[0-9]{5}$");
            ZipCodeDetailRegex = RegexUtility.Create("^[0-9]{5}-?[0-9]{4}$");
        }

        private readonly string value;

        private ZipCode(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// Goes through Parse, so invalid input throws rather than returning null.
        /// </summary>
        public static string ToCanonical(string value)
        {
            return Parse(value).value;
        }

        public static ZipCode Parse(string value)
        {
            ZipCode result;
            if (!TryParse(value, out result))
            {
                throw new ArgumentOutOfRangeException("value");
            }

            return result;
        }

        /// <summary>
        /// Null is treated as empty and fails both patterns. "12345-6789" and "123456789" both give
        /// "12345", while "1234" returns false with zipCode left null.
        /// </summary>
        public static bool TryParse(string value, out ZipCode zipCode)
        {
            zipCode = null;
            value = value ?? string.Empty;
            if (ZipCodeRegex.IsMatch(value))
            {
                zipCode = new ZipCode(value);
                return true;
            }

            if (ZipCodeDetailRegex.IsMatch(value))
            {
                zipCode = new ZipCode(value.Substring(0, 5));
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return value;
        }
    }
}
