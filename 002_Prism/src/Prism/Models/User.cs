/*
 * Static validation rules for user account and profile fields. Each Is...Valid method returns true
 * with a null message, or false with a Strings message for the first rule it breaks. Because the
 * checks run in a fixed order, the message reflects the earliest failure. The length limits are
 * exposed as properties so other code can apply the same bounds. Some methods trim or
 * null-coalesce their input before checking, while others measure the raw value.
 */
using Prism.Models.Resources;
using Prism.Utilities;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Prism.Models
{
    public static class User
    {
        /// <summary>
        /// The value 5 matches the exactly-five-digit pattern enforced in IsResetCodeValid.
        /// </summary>
        public static int MaxResetCodeLength
        {
            get { return 5; }
        }

        public static int MaxUsernameLength
        {
            get { return 32; }
        }

        public static int MaxPasswordLength
        {
            get { return 32; }
        }

        public static int MinPasswordLength
        {
            get { return 6; }
        }

        public static int MaxZipCodeLength
        {
            get { return 5; }
        }

        public static int MaxEmailAddressLength
        {
            get { return 254; }
        }

        public static int MinBirthYear
        {
            get { return 1900; }
        }

        /// <summary>
        /// Computed from the local clock on every read, so the accepted range moves forward each
        /// new year. IsBirthYearValid accepts only birth years at or before the current year minus
        /// 15.
        /// </summary>
        public static int MaxBirthYear
        {
            get { return DateTime.Now.Year - 15; }
        }

        public static int MaxNameLength
        {
            get { return 64; }
        }

        public static int MaxAddress1Length
        {
            get { return 64; }
        }

        public static int MaxAddress2Length
        {
            get { return 64; }
        }

        public static int MaxCityLength
        {
            get { return 64; }
        }

        /// <summary>
        /// The value 11 is the longest form the pattern below accepts: nine digits plus two dashes,
        /// as in "123-45-6789".
        /// </summary>
        public static int MaxSocialSecurityNumberLength
        {
            get { return 11; }
        }

        /// <summary>
        /// Captures area (3 digits), group (2) and serial (4). Each dash is optional, so
        /// "123456789", "123-45-6789" and "12345-6789" all match.
        /// </summary>
        private static readonly Regex PatternSocialSecurity = RegexUtility.Create("^(\\d\\d\\d)-?(\\d\\d)-?(\\d\\d\\d\\d)$");

        /// <summary>
        /// A username must be a phone number: after trimming, it has to parse as a PhoneNumber. On
        /// failure, the parser's own message is passed straight out.
        /// </summary>
        public static bool IsUsernameValid(string username, out string message)
        {
            username = username.TrimSafe();

            if (username.Length == 0)
            {
                message = Strings.UsernameEmpty;
                return false;
            }

            PhoneNumber phoneNumber;
            if (!PhoneNumber.TryParse(username, out phoneNumber, out message))
            {
                return false;
            }

            // Reset explicitly so that success always reports a null message, whatever TryParse
            // left in it.
            message = null;
            return true;
        }

        /// <summary>
        /// Checks run in this order: empty, too short, missing character class, too long. Because
        /// strength comes before the maximum, a 40-character all-lowercase password reports
        /// PasswordTooWeak rather than PasswordTooLong. Nothing is trimmed, so spaces count toward
        /// the length.
        /// </summary>
        public static bool IsPasswordValid(string password, out string message)
        {
            if (string.IsNullOrEmpty(password))
            {
                message = Strings.PasswordEmpty;
                return false;
            }

            if (password.Length < MinPasswordLength)
            {
                message = string.Format(Strings.PasswordTooWeak, MinPasswordLength);
                return false;
            }

            // Requires at least one lowercase letter, one uppercase letter, and one digit,
            // punctuation mark or symbol. For example, "abcdef" fails and "Abcde1" passes. This
            // check reuses the same formatted PasswordTooWeak message as the length check.
            if (!password.Any(c => char.IsLower(c)) ||
                !password.Any(c => char.IsUpper(c)) ||
                !password.Any(c => char.IsDigit(c) || char.IsPunctuation(c) || char.IsSymbol(c)))
            {
                message = string.Format(Strings.PasswordTooWeak, MinPasswordLength);
                return false;
            }

            if (password.Length > MaxPasswordLength)
            {
                message = Strings.PasswordTooLong;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// Length is measured on the trimmed value before parsing, so an over-long string never
        /// reaches EmailAddress.TryParse. The parsed result is discarded, so only validity is
        /// reported.
        /// </summary>
        public static bool IsEmailAddressValid(string emailAddress, out string message)
        {
            emailAddress = emailAddress.TrimSafe();
            if (string.IsNullOrEmpty(emailAddress))
            {
                message = Strings.EmailAddressEmpty;
                return false;
            }

            if (emailAddress.Length > MaxEmailAddressLength)
            {
                message = Strings.EmailAddressTooLong;
                return false;
            }

            EmailAddress result;
            if (!EmailAddress.TryParse(emailAddress, out result))
            {
                message = Strings.EmailAddressInvalid;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// The input is not trimmed, so leading or trailing spaces make the anchored pattern fail
        /// and produce SocialSecurityNumberInvalid.
        /// </summary>
        public static bool IsSocialSecurityNumberValid(string social, out string message)
        {
            if (string.IsNullOrEmpty(social))
            {
                message = Strings.SocialSecurityNumberEmpty;
                return false;
            }

            //
            // The following is the rule for SSN identifiers that are issued for the following:
            //
            // Area Group Serial Issues not recognized
            // ---- ----- ------ -------------------
            // 000 Any Any An SSN with an invalid area number (Positions 1-3) is invalid. In addition, IRS filers will receive corresponding conditional edit messages and notices.
            // 666 Any Any An SSN with an invalid area number (Positions 1-3) is invalid. In addition, IRS filers will receive corresponding conditional edit messages and notices.
            // Any 00 Any A Social Security Number with a group number (Positions 4-5) of 00 is invalid.
            // Any Any 0000 A Social Security Number with the serial number (Positions 6-9) equal to 0000 is invalid.
            //

            var match = PatternSocialSecurity.Match(social);
            if (match.Success)
            {
                // These comparisons use the captured text, so "000-12-3456", "666123456",
                // "123-00-4567" and "123-45-0000" all match the pattern but are still rejected
                // here.
                var area = match.Groups[1].Value;
                if ((area == "000") || (area == "666"))
                {
                    message = Strings.SocialSecurityNumberInvalid;
                    return false;
                }

                if (match.Groups[2].Value == "00")
                {
                    message = Strings.SocialSecurityNumberInvalid;
                    return false;
                }

                if (match.Groups[3].Value == "0000")
                {
                    message = Strings.SocialSecurityNumberInvalid;
                    return false;
                }

                message = null;
                return true;
            }

            message = Strings.SocialSecurityNumberInvalid;
            return false;
        }

        /// <summary>
        /// After trimming, the pattern requires exactly five digits, in line with
        /// MaxResetCodeLength. "1234" and "12a45" both give ResetCodeInvalid.
        /// </summary>
        public static bool IsResetCodeValid(string code, out string message)
        {
            code = code.TrimSafe();

            if (code.Length == 0)
            {
                message = Strings.ResetCodeEmpty;
                return false;
            }

            if (!RegexUtility.IsMatch(code, "^[\\d]{5}$"))
            {
                message = Strings.ResetCodeInvalid;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// Accepts any form ZipCode.TryParse takes, including ZIP+4 such as "12345-6789", even
        /// though MaxZipCodeLength is 5. The parsed result is discarded, so the caller's string is
        /// not shortened.
        /// </summary>
        public static bool IsZipCodeValid(string zipCode, out string message)
        {
            zipCode = zipCode.TrimSafe();

            if (zipCode.Length == 0)
            {
                message = Strings.ZipCodeEmpty;
                return false;
            }

            ZipCode result;
            if (!ZipCode.TryParse(zipCode, out result))
            {
                message = Strings.ZipCodeInvalid;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// Null becomes empty and is then trimmed, so whitespace-only input gives Address1Empty.
        /// The 64-character limit applies to the trimmed text.
        /// </summary>
        public static bool IsAddress1Valid(string address1, out string message)
        {
            address1 = address1 ?? string.Empty;
            address1 = address1.Trim();

            if (address1.Length == 0)
            {
                message = Strings.Address1Empty;
                return false;
            }

            if (address1.Length > MaxAddress1Length)
            {
                message = Strings.AddressTooLong;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// The second address line is optional: null or empty passes. Because it is not trimmed,
        /// surrounding spaces count toward the limit. It shares AddressTooLong with the first line.
        /// </summary>
        public static bool IsAddress2Valid(string address2, out string message)
        {
            address2 = address2 ?? string.Empty;

            if (address2.Length > MaxAddress2Length)
            {
                message = Strings.AddressTooLong;
                return false;
            }

            message = null;
            return true;
        }

        public static bool IsCityValid(string city, out string message)
        {
            city = city ?? string.Empty;
            city = city.Trim();

            if (city.Length == 0)
            {
                message = Strings.CityEmpty;
                return false;
            }

            if (city.Length > MaxCityLength)
            {
                message = Strings.CityTooLong;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// Trimmed before lookup. A null result from State.FromAbbreviation means the abbreviation
        /// was not recognized.
        /// </summary>
        public static bool IsStateValid(string state, out string message)
        {
            state = state ?? string.Empty;
            state = state.Trim();

            if (state.Length == 0)
            {
                message = Strings.StateEmpty;
                return false;
            }

            if (State.FromAbbreviation(state) == null)
            {
                message = Strings.StateInvalid;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// After trimming, the name must contain at least one space. "Ann" fails with
        /// UserProfileNameInvalid and "Ann Lee" passes. Because trimming happens first, " Ann "
        /// also fails.
        /// </summary>
        public static bool IsNameValid(string name, out string message)
        {
            name = name ?? string.Empty;
            name = name.Trim();

            if (name.Length == 0)
            {
                message = Strings.UserProfileNameEmpty;
                return false;
            }

            if (name.Length > MaxNameLength)
            {
                message = Strings.UserProfileNameTooLong;
                return false;
            }

            if (!name.Contains(' '))
            {
                message = Strings.UserProfileNameInvalid;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// Unlike IsNameValid, empty input passes and nothing is trimmed. Only MaxNameLength is
        /// enforced, using the same too-long message.
        /// </summary>
        public static bool IsPreferredNameValid(string name, out string message)
        {
            name = name ?? string.Empty;

            if (name.Length > MaxNameLength)
            {
                message = Strings.UserProfileNameTooLong;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// Both bounds are inclusive: 1900 passes and 1899 fails. The upper bound is read at call
        /// time.
        /// </summary>
        public static bool IsBirthYearValid(int birthYear, out string message)
        {
            if ((birthYear < MinBirthYear) || (birthYear > MaxBirthYear))
            {
                message = Strings.UserProfileBirthYearInvalid;
                return false;
            }

            message = null;
            return true;
        }

    }
}
