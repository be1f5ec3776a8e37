/*
 * Pins the parse and validation rules of the model value types: routing numbers, card numbers,
 * expiration dates, ZIP codes, email addresses with typo correction, phone numbers and state
 * abbreviations. It also checks the User, Account and Payday validators together with the Strings
 * message each failure reports.
 */
using System;
using Prism.Models;
using Prism.Models.Resources;

public class ValidationTests
{
    /// <summary>
    /// Uses the standard 3-7-1 weighted routing checksum. For 011000015 the sum is 7+1+7+5 = 20, a
    /// multiple of 10, so it is valid. Ending in 6 gives 21 and fails. Surrounding spaces are
    /// accepted, and eight digits fail.
    /// </summary>
    [Theory]
    [InlineData("011000015", true)]
    [InlineData(" 021000021 ", true)]
    [InlineData("011000016", false)]
    [InlineData("01100001", false)]
    public void RoutingNumberChecksum(string text, bool valid)
    {
        Assert.Equal(valid, RoutingNumber.TryParse(text, out _));
    }

    /// <summary>
    /// The type follows the leading digits: 4 for Visa, 5555 or 2221 for MasterCard, 378 for
    /// American Express and 6011 for Discover. 4111…1112 fails the Luhn check, and the number
    /// starting with 9 is also rejected.
    /// </summary>
    [Theory]
    [InlineData("4111 1111 1111 1111", CardType.Visa)]
    [InlineData("5555-5555-5555-4444", CardType.MasterCard)]
    [InlineData("2221000000000009", CardType.MasterCard)]
    [InlineData("378282246310005", CardType.AmericanExpress)]
    [InlineData("6011111111111117", CardType.Discover)]
    [InlineData("4111111111111112", CardType.None)]
    [InlineData("9111111111111111", CardType.None)]
    public void CardNumberTypeAndLuhn(string text, CardType type)
    {
        var ok = CardNumber.TryParse(text, out var number);
        Assert.Equal(type != CardType.None, ok);
        // On failure, number may be null, so a missing number counts as CardType.None.
        Assert.Equal(type, number?.Type ?? CardType.None);
    }

    /// <summary>
    /// Accepts MMYY, MM/YY and a three-digit MYY, where "927" means month 9 of year 27.
    /// </summary>
    [Theory]
    [InlineData("1229", 12, 29)]
    [InlineData("03/27", 3, 27)]
    [InlineData("1030", 10, 30)]
    [InlineData("927", 9, 27)]
    public void ExpirationDateForms(string text, int month, int year)
    {
        var date = ExpirationDate.Parse(text);
        Assert.Equal((month, year), (date.Month, date.Year));
    }

    [Fact]
    public void ExpirationDateRange()
    {
        // Month 13 is rejected with the ExpirationDateEmpty message. A past date such as "01/10"
        // fails, and a date one year ahead in MM/yy form passes.
        Assert.False(ExpirationDate.IsExpirationDateValid("13/30", out var message));
        Assert.Equal(Strings.ExpirationDateEmpty, message);
        Assert.False(ExpirationDate.IsExpirationDateValid("01/10", out _));
        Assert.True(ExpirationDate.IsExpirationDateValid(DateTime.Now.AddYears(1).ToString("MM/yy"), out _));
    }

    /// <summary>
    /// A ZIP+4, with or without the dash, reduces to its first five digits. Four digits are
    /// rejected.
    /// </summary>
    [Theory]
    [InlineData("12345", "12345")]
    [InlineData("12345-6789", "12345")]
    [InlineData("123456789", "12345")]
    [InlineData("1234", null)]
    public void ZipCodes(string text, string canonical)
    {
        Assert.Equal(canonical, ZipCode.TryParse(text, out var zip) ? zip.ToString() : null);
    }

    /// <summary>
    /// A host without a dot, an IP literal and a space in the local part are all rejected.
    /// </summary>
    [Theory]
    [InlineData("a@example.com", true)]
    [InlineData("a@localhost", false)]
    [InlineData("a@127.0.0.1", false)]
    [InlineData("a b@example.com", false)]
    public void EmailAddresses(string text, bool valid)
    {
        Assert.Equal(valid, EmailAddress.TryParse(text, out _));
    }

    /// <summary>
    /// Fixes misspelled or truncated domains and adds a missing dot or top-level domain.
    /// </summary>
    [Theory]
    [InlineData("joe@gmial.com", "joe@gmail.com")]
    [InlineData("joe@gmail.cm", "joe@gmail.com")]
    [InlineData("joe@yahoonet", "joe@yahoo.net")]
    [InlineData("joe@yahoo", "joe@yahoo.com")]
    public void EmailTypoCorrection(string text, string corrected)
    {
        Assert.Equal(corrected, EmailAddress.CorrectEmailAddress(text));
    }

    /// <summary>
    /// messageName names a Strings field, which is read by reflection. Null means the input must
    /// parse.
    /// </summary>
    [Theory]
    [InlineData("(555) 555-1234", null)]
    [InlineData("+1 555.555.1234", null)]
    [InlineData("", "PhoneNumberEmpty")]
    [InlineData("555-1234", "PhoneNumberAreaCodeMissing")]
    [InlineData("+44 20 7946 0958", "PhoneNumberForeign")]
    [InlineData("155-555-1234", "PhoneNumberInvalid")]
    [InlineData("call me", "PhoneNumberInvalid")]
    public void PhoneNumbers(string text, string messageName)
    {
        var ok = PhoneNumber.TryParse(text, out var number, out var message);
        Assert.Equal(messageName == null, ok);
        // Bracket, dash, dot and +1 forms all normalize to 555-555-1234. Seven digits lack an area
        // code, +44 is foreign, and an area code starting with 1 is invalid.
        Assert.Equal(messageName == null ? null : (string)typeof(Strings).GetField(messageName).GetValue(null), message);
        if (ok)
            Assert.Equal("555-555-1234", number.ToString());
    }

    [Fact]
    public void ContactShowsPhoneNumbers()
    {
        // A +1 number is shown in dashed form, and text that is not a number comes back unchanged.
        Assert.Equal("555-555-1234", PhoneNumber.ToDisplay("+15555551234"));
        Assert.Equal("ext. 12", PhoneNumber.ToDisplay("ext. 12"));
    }

    [Theory]
    [InlineData("ca", true)]
    [InlineData("DC", true)]
    [InlineData("California", false)]
    [InlineData("XX", false)]
    public void States(string text, bool known)
    {
        Assert.Equal(known, State.FromAbbreviation(text) != null);
    }

    [Fact]
    public void UserValidatorMessages()
    {
        string m;
        // Usernames are checked as phone numbers, so the phone messages apply, and spaced digits
        // pass. Whitespace alone is empty.
        Assert.False(User.IsUsernameValid("  ", out m)); Assert.Equal(Strings.UsernameEmpty, m);
        Assert.False(User.IsUsernameValid("555-1234", out m)); Assert.Equal(Strings.PhoneNumberAreaCodeMissing, m);
        Assert.True(User.IsUsernameValid("555 555 1234", out m)); Assert.Null(m);
        Assert.False(User.IsStateValid("Texas", out m)); Assert.Equal(Strings.StateInvalid, m);
        Assert.False(User.IsStateValid(" ", out m)); Assert.Equal(Strings.StateEmpty, m);
        // A single-word name is rejected, and a two-word name with surrounding spaces passes.
        Assert.False(User.IsNameValid("Cher", out m)); Assert.Equal(Strings.UserProfileNameInvalid, m);
        Assert.True(User.IsNameValid(" Ada Lovelace ", out m));
    }

    [Fact]
    public void AccountValidatorMessages()
    {
        string m;
        Assert.False(Account.IsRoutingNumberValid("011000016", out m)); Assert.Equal(Strings.RoutingNumberInvalid, m);
        Assert.False(Account.IsRoutingNumberValid(null, out m)); Assert.Equal(Strings.RoutingNumberEmpty, m);
        Assert.False(Account.IsCardNumberValid("4111111111111112", out m)); Assert.Equal(Strings.CardNumberInvalid, m);
        Assert.False(Account.IsStateValid("ZZ", out m)); Assert.Equal(Strings.StateInvalid, m);
        // The security code is checked against the card number: three digits fail for American
        // Express but pass for Visa.
        Assert.False(Account.IsSecurityCodeValid("123", "378282246310005", out m)); Assert.Equal(Strings.AmericanExpressSecurityCodeInvalid, m);
        Assert.True(Account.IsSecurityCodeValid("123", "4111111111111111", out m));
        // MaxAccounts itself is allowed, and one more is not.
        Assert.False(Account.IsCountValid(Account.MaxAccounts + 1, out m)); Assert.Equal(Strings.AccountTooMany, m);
        Assert.True(Account.IsCountValid(Account.MaxAccounts, out _));
    }

    [Fact]
    public void PaydayCountLimit()
    {
        // The same inclusive limit applies to paydays.
        Assert.True(Payday.IsCountValid(Payday.MaxPaydays));
        Assert.False(Payday.IsCountValid(Payday.MaxPaydays + 1));
    }
}
