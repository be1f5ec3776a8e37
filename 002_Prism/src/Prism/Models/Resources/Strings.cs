/*
 * Supplies the app's user-facing English text from one place. Fixed messages and labels are
 * readonly static string fields, grouped into regions for system, shared errors, bills, users,
 * accounts, dates, shards, billers, paydays and themes. Text that needs a value is built in two
 * ways. Static methods build it by concatenation or String.Format, and plain static fields hold
 * composite format strings with a {0} placeholder for a caller to fill. Nothing here holds state
 * besides the field values, and no member picks text by language.
 */
using System;

namespace Prism.Models.Resources
{
    /// <summary>
    /// Static class: it cannot be instantiated, and every member is reached as Strings.Name.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Readonly static fields like this one are set once when the type initializes and cannot
        /// be reassigned afterward.
        /// </summary>
        public readonly static string ShardBillMinimumPaid = "You've paid the minimum due";

        /// <summary>
        /// Joins the prefix and the time by concatenation, so the time appears exactly as passed:
        /// "6 PM" gives "Tomorrow, 6 PM". A null time concatenates as empty, leaving "Tomorrow, ".
        /// </summary>
        public static string DeadlineTomorrowFormat(string time)
        {
            return "Tomorrow, " + time;
        }

        /// <summary>
        /// Concatenates both parts as given, so date "Mon" and time "6 PM" give "Scheduled for Mon
        /// at 6 PM". ShardBillDetailsScheduled takes only the date.
        /// </summary>
        public static string ShardBillDetailsScheduledTime(string date, string time)
        {
            return "Scheduled for " + date + " at " + time;
        }

        /// <summary>
        /// Date-only form: "Scheduled for " followed by the date, with no time part.
        /// </summary>
        public static string ShardBillDetailsScheduled(string date)
        {
            return "Scheduled for " + date;
        }

        /// <summary>
        /// Uses String.Format, so the count is rendered with the current culture. 3 gives "Planned
        /// for 3 days ago" and 1 gives "Planned for 1 days ago", while the one-day wording sits in
        /// the ShardBillDetailsPlannedPastOne field. Negative counts print with a minus sign.
        /// </summary>
        public static string ShardBillDetailsPlannedPast(int days)
        {
            return String.Format("Planned for {0} days ago", days);
        }

        /// <summary>
        /// Takes the same String.Format path, so 4 gives "Past due (4 days)". The one-day wording
        /// is the separate ShardBillDetailsPastDueOne field.
        /// </summary>
        public static string ShardBillDetailsPastDue(int days)
        {
            return String.Format("Past due ({0} days)", days);
        }

        /// <summary>
        /// The date string is inserted verbatim, so any date formatting must happen before the
        /// call.
        /// </summary>
        public static string ShardBillDetailsDue(string date)
        {
            return "Due " + date;
        }

        /// <summary>
        /// Builds "Potential Bill for " plus the date, so "Fri" gives "Potential Bill for Fri".
        /// </summary>
        public static string ShardBillerBillstubDetailsDue(string date)
        {
            return "Potential Bill for " + date;
        }

        /// <summary>
        /// The paid, skipped and planned-unpaid details share one shape: a fixed prefix plus the
        /// date text. A null date leaves just the prefix.
        /// </summary>
        public static string ShardBillDetailsPaid(string date)
        {
            return "Paid " + date;
        }

        public static string ShardBillDetailsSkipped(string date)
        {
            return "Skipped " + date;
        }

        public static string ShardBillDetailsPlannedUnpaid(string date)
        {
            return "Planned for " + date;
        }

        /// <summary>
        /// Short form of the setup prompt, so "gas utility" gives "Link your gas utility".
        /// ServiceStatusConfirmedSetup appends " to see your bills" to the same start.
        /// </summary>
        public static string ServiceStatusConfirmedSetupShort(string name)
        {
            return "Link your " + name;
        }

        public static string ServiceStatusConfirmedSetup(string name)
        {
            return "Link your " + name + " to see your bills";
        }
        /// <summary>
        /// String and string name the same type, so these two methods behave like the others and
        /// put "Paid on " or "Skipped on " before the date.
        /// </summary>
        public static string ShardPaystubDetails(String date)
        {
            return "Paid on " + date;
        }

        public static string ShardPaystubDetailsSkipped(String date)
        {
            return "Skipped on " + date;
        }
        /// <summary>
        /// The too-early and too-late messages differ only in "or later" versus "or earlier". The
        /// date is placed between the fixed parts exactly as given.
        /// </summary>
        public static string ExpirationDateTooEarly(string date)
        {
            return "The expiration date must be " + date + " or later.";
        }

        public static string ExpirationDateTooLate(string date)
        {
            return "The expiration date must be " + date + " or earlier.";
        }
        #region System
        /// <summary>
        /// Repeats the NetworkUnavailable wording and adds a sentence about a compatibility
        /// conflict with another app.
        /// </summary>
        public readonly static string SecureChannelFailure = "We can't connect to Prism right now. Please check your cellular data or Wi-Fi connection. Also make sure you turn off Onavo Extend, as it is not compatible with Prism.";
        #endregion

        #region Shared
        /// <summary>
        /// Validation and error texts used across features.
        /// </summary>
        public readonly static string Address1Empty = "You must provide an address.";
        public readonly static string AddressTooLong = "The address you provided is too long. Please try to shorten it.";
        public readonly static string CityEmpty = "You must provide a city.";
        public readonly static string CityTooLong = "The city you provided is too long. Please try to shorten it.";
        public readonly static string ResourceNotFound = "The resource could not be found";
        public readonly static string RequestCanceled = "The action you performed was interrupted because you left the app while it was running. Please remain in the app until the action completes.";
        public readonly static string ServerInternalError = "We're experiencing some problems right now. Please try again.";
        public readonly static string NetworkUnavailable = "We can't connect to Prism right now. Please check your cellular data or Wi-Fi connection.";
        #endregion

        #region Bills
        /// <summary>
        /// Display labels for reminder categories. Some repeat the text of fields elsewhere, for
        /// example ReminderCategoryCable and BillerCategoryCable are both "TV".
        /// </summary>
        public readonly static string ReminderCategoryMedical = "Medical";
        public readonly static string ReminderCategoryCollections = "Collections";
        public readonly static string ReminderCategoryBalanceLoan = "Loan";
        public readonly static string ReminderCategoryAutoLoan = "Auto Loan";
        public readonly static string ReminderCategoryBank = "Bank";
        public readonly static string ReminderCategoryCredit = "Credit Card";
        public readonly static string ReminderCategoryInsurance = "Insurance";
        public readonly static string ReminderCategoryInternetPhoneCable = "Internet / Phone / TV";
        public readonly static string ReminderCategoryCable = "TV";
        public readonly static string ReminderCategoryElectric = "Electric";
        public readonly static string ReminderCategoryGas = "Gas";
        public readonly static string ReminderCategoryHome = "Home Maintenance";
        public readonly static string ReminderCategoryPrepaid = "Prepaid Card";
        public readonly static string ReminderCategoryGift = "Gift Card";
        public readonly static string ReminderCategoryClub = "Gym / Club";
        public readonly static string ReminderCategoryMedia = "Media Subscription";
        public readonly static string ReminderCategoryMortgage = "Mortgage";
        /// <summary>
        /// Holds the escaped entity "&amp;amp;" rather than a bare ampersand, so the stored text is
        /// in its escaped form.
        /// </summary>
        public readonly static string ReminderCategoryMortgageRent = "Mortgage &amp; Rent";
        public readonly static string ReminderCategoryInternet = "Internet";
        public readonly static string ReminderCategoryPhone = "Phone";
        public readonly static string ReminderCategorySecurity = "Security";
        public readonly static string ReminderCategoryWaste = "Waste";
        public readonly static string ReminderCategoryWater = "Water";
        public readonly static string ReminderCategoryTest = "Test";
        public readonly static string ReminderCategoryBalanceCash = "Cash";
        public readonly static string ReminderCategoryBalanceCredit = "Credit";
        /// <summary>
        /// Shares the text "Other" with ReminderCategoryOther, so comparing labels cannot tell
        /// these two fields apart.
        /// </summary>
        public readonly static string ReminderCategoryBalanceOther = "Other";
        public readonly static string ReminderCategoryLicense = "License";
        public readonly static string ReminderCategoryParking = "Parking / Toll";
        public readonly static string ReminderCategoryRent = "Rent";
        public readonly static string ReminderCategoryStorage = "Storage";
        public readonly static string ReminderCategoryStudentLoan = "Student Loan";
        public readonly static string ReminderCategorySubscription = "Subscription";
        public readonly static string ReminderCategoryUtility = "Utility";
        public readonly static string ReminderCategoryOther = "Other";
        #endregion

        #region Users
        /// <summary>
        /// Same text as PhoneNumberInvalid, so the user sees one message for both cases.
        /// </summary>
        public readonly static string PhoneNumberForeign = "The number you provided doesn't look right. Please make sure it looks like 555-555-1234.";
        public readonly static string PhoneNumberEmpty = "You must provide a phone number.";
        public readonly static string PhoneNumberInvalid = "The number you provided doesn't look right. Please make sure it looks like 555-555-1234.";
        public readonly static string PhoneNumberAreaCodeMissing = "The number you provided is missing an area code. Please make sure it looks like 555-555-1234.";
        public readonly static string ProofEmpty = "You must provide a value.";
        public readonly static string ProofTooLong = "The value you provided is too long.";
        public readonly static string ProofInvalidPattern = "The value you provided is not in the correct format. Please double check that you've entered it correctly.";
        public readonly static string ProofInvalidDatePattern = "The choice you provided is not valid. Please double check that you've entered it correctly.";
        public readonly static string ProofInvalidChoicePattern = "The choice you provided is not valid. Please double check that you've entered it correctly.";
        public readonly static string PasswordEmpty = "You must provide a password.";
        public readonly static string PasswordTooLong = "The password you provided is too long. Please try a shorter one.";
        /// <summary>
        /// Not readonly, unlike its neighbors, and it holds a {0} placeholder.
        /// String.Format(PasswordTooWeak, 8) puts "8" into "at least 8 characters", while showing
        /// the string unformatted leaves "{0}" in the text.
        /// </summary>
        public static string PasswordTooWeak = "The password you provided is not secure enough. Please make sure it contains at least {0} characters and has at least one lowercase letter, one uppercase letter, and one digit or punctation mark.";
        public readonly static string EmailAddressEmpty = "You must provide an email address.";
        public readonly static string EmailAddressTooLong = "You must provide a shorter email address.";
        public readonly static string EmailAddressInvalid = "The email address you provided doesn't look right. Make sure it looks like example@example.com.";
        /// <summary>
        /// Carries the same text as PhoneNumberEmpty.
        /// </summary>
        public readonly static string UsernameEmpty = "You must provide a phone number.";
        public readonly static string SocialSecurityNumberEmpty = "You must provide a social security number.";
        public readonly static string SocialSecurityNumberInvalid = "The social security number you provided doesn't look right. Please make sure it looks like 555-00-1234.";
        public readonly static string ResetCodeEmpty = "You must provide a reset code.";
        public readonly static string ResetCodeInvalid = "The password reset code you provided is not correct. Please double check that you've entered it correctly.";
        public readonly static string StateEmpty = "You must provide a state.";
        public readonly static string StateInvalid = "The state you provided is not valid.";
        public readonly static string UserProfileBirthYearInvalid = "Please enter just your birth year instead of your full birth date.";
        public readonly static string UserProfileNameEmpty = "You must provide a name.";
        public readonly static string UserProfileNameInvalid = "Please enter your first and last name.";
        public readonly static string UserProfileNameTooLong = "The name you provided is too long.";
        public readonly static string ZipCodeEmpty = "You must provide a zip code.";
        public readonly static string ZipCodeInvalid = "The zip code you provided is not valid.";
        #endregion

        #region User Accounts
        /// <summary>
        /// Fixed display names for card-network and bank-account types.
        /// </summary>
        public readonly static string AmericanExpressDebit = "American Express Debit";
        public readonly static string AmericanExpressPrepaid = "American Express Prepaid";
        public readonly static string AmericanExpress = "American Express";
        public readonly static string Checking = "Checking";
        public readonly static string DiscoverDebit = "Discover Debit";
        public readonly static string DiscoverPrepaid = "Discover Prepaid";
        public readonly static string Discover = "Discover";
        public readonly static string MasterCardDebit = "MasterCard Debit";
        /// <summary>
        /// The value begins with a space, which takes part in any comparison or concatenation.
        /// </summary>
        public readonly static string MasterCardPrepaid = " MasterCard Prepaid";
        public readonly static string MasterCard = "MasterCard";
        public readonly static string Savings = "Savings";
        public readonly static string Visa = "Visa";
        public readonly static string VisaDebit = "Visa Debit";
        public readonly static string VisaPrepaid = "Visa Prepaid";
        public readonly static string BankAccount = "Bank Account";
        public readonly static string CardAccount = "CardAccount";
        #endregion

        #region Dates
        /// <summary>
        /// In this region, the fields with a {0} placeholder are plain static, so any code can
        /// reassign them, and they are filled with String.Format: DaysAgoFormat with 3 gives "3
        /// days ago". The remaining fields are readonly fixed phrases.
        /// </summary>
        public static string HoursAgoFormat = "{0} hours ago";
        public static string DaysAgoFormat = "{0} days ago";
        public readonly static string LastMonth = "last month";
        public static string MonthsAgoFormat = "{0} months ago";
        public static string MonthsUntilFormat = "in {0} months";
        public static string MonthsFormat = "{0} months";
        public readonly static string OneMonth = "1 month";
        public readonly static string OverOneYear = "over 1 year";
        public static string OverYearsFormat = "over {0} years";
        public readonly static string NextMonth = "next month";
        public readonly static string ThisMonth = "this month";
        public static string MinutesAgoFormat = "{0} minutes ago";
        public readonly static string MomentAgo = "a moment ago";
        public readonly static string OneHourAgo = "1 hour ago";
        public readonly static string OneMinuteAgo = "1 minute ago";
        /// <summary>
        /// Custom date format: "M" and "d" drop leading zeros, and "/" becomes the current
        /// culture's date separator. A date of March 5 therefore renders as "3/5" under an en-US
        /// culture.
        /// </summary>
        public static string ShortDateFormat = "{0:M/d}";
        /// <summary>
        /// "dddd" yields the full weekday name in the current culture, for example "Friday".
        /// </summary>
        public static string ShortDayFormat = "{0:dddd}";
        /// <summary>
        /// Adds a two-digit year after the second separator through "yy".
        /// </summary>
        public static string ShortDateYearFormat = "{0:M/d/yy}";
        /// <summary>
        /// Same pattern as ShortDateFormat with "on " in front. DateMonthShortFormat has identical
        /// text.
        /// </summary>
        public static string DateFormat = "on {0:M/d}";
        public static string DayFormat = "on {0:dddd}";
        public static string DaysUntilFormat = "in {0} days";
        public static string DateYearFormat = "on {0:M/d/yy}";
        /// <summary>
        /// The single quotes mark a literal space between the full month name and the day, so March
        /// 5 gives "on March 5".
        /// </summary>
        public static string DateMonthFormat = "on {0:MMMM' 'd}";
        /// <summary>
        /// Adds a literal ", " and a four-digit year after the month and day.
        /// </summary>
        public static string DateMonthYearFormat = "on {0:MMMM' 'd', 'yyyy}";
        public static string DateMonthShortFormat = "on {0:M/d}";
        /// <summary>
        /// Appends a period to whatever value is passed, so "Jan" becomes "Jan.".
        /// </summary>
        public static string MonthAbbreviation = "{0}.";
        public static string HoursUntilFormat = "in {0} hours";
        public static string MinutesUntilFormat = "in {0} minutes";
        public readonly static string MomentUntil = "in a moment";
        public readonly static string OneHourUntil = "in 1 hour";
        public readonly static string OneMinuteUntil = "in 1 minute";
        /// <summary>
        /// These fixed relative-time words are lowercase, so they can sit mid-sentence.
        /// </summary>
        public readonly static string Today = "today";
        public readonly static string Now = "now";
        public readonly static string Soon = "soon";
        public readonly static string Tomorrow = "tomorrow";
        public readonly static string Yesterday = "yesterday";
        public readonly static string YesterdayMorning = "yesterday morning";
        public readonly static string YesterdayAfternoon = "yesterday afternoon";
        public readonly static string YesterdayEvening = "last night";
        #endregion

        #region Shards
        /// <summary>
        /// Same text as ShardBillDetailsPlanned.
        /// </summary>
        public readonly static string ShardBillDetailsPlannedToday = "Planned for today";
        public readonly static string ShardBillDetailsPlannedPastOne = "Planned for yesterday";
        public readonly static string ShardBillDetailsPlanned = "Planned for today";
        public readonly static string ShardBillstubEstimated = "Last Bill";
        public readonly static string BillPaymentPendingShort = "Confirm your payment";
        public readonly static string ServiceStatusConfirmedUserSuggestion = "We're looking into this biller";
        public readonly static string ServiceStatusConfirmedCategorySuggestion = "Enter your bill details";
        public readonly static string ShardProofsValid = "Login details verified";
        /// <summary>
        /// ShardUnsynced and ShardSyncingCompletedError share one text, as do ShardSyncingCompleted
        /// and ShardSynced, so the shown message alone cannot tell those states apart.
        /// </summary>
        public readonly static string ShardUnsynced = "Finish linking your biller";
        public readonly static string ShardSyncing = "We're linking your biller";
        public readonly static string ShardSyncingCompletedError = "Finish linking your biller";
        public readonly static string ShardSyncingCompleted = "We've linked your biller";
        public readonly static string ShardSynced = "We've linked your biller";
        /// <summary>
        /// Fixed one-day wording. ShardBillDetailsPastDue(1) produces "Past due (1 days)" instead.
        /// </summary>
        public readonly static string ShardBillDetailsPastDueOne = "Past due (yesterday)";
        public readonly static string BlockedBillerShardDetail = "We're unable to link you bills";
        #endregion

        #region Billers
        /// <summary>
        /// Lowercase singular nouns, unlike the title-case plural BillerCategory labels that
        /// follow. BillerCategoryShortOther reads "biller".
        /// </summary>
        public readonly static string BillerCategoryShortAutoLoan = "auto loan";
        public readonly static string BillerCategoryShortBank = "bank";
        public readonly static string BillerCategoryShortCredit = "credit card";
        public readonly static string BillerCategoryShortGift = "gift card";
        public readonly static string BillerCategoryShortInsurance = "insurer";
        public readonly static string BillerCategoryShortSubscription = "subscription";
        public readonly static string BillerCategoryShortMortgage = "mortgage";
        public readonly static string BillerCategoryShortPrepaid = "prepaid card";
        public readonly static string BillerCategoryShortRent = "rental";
        public readonly static string BillerCategoryShortStudentLoan = "student loan";
        public readonly static string BillerCategoryShortElectric = "electric utility";
        public readonly static string BillerCategoryShortGas = "gas utility";
        public readonly static string BillerCategoryShortUtility = "utility";
        public readonly static string BillerCategoryShortWaste = "waste utility";
        public readonly static string BillerCategoryShortWater = "water utility";
        public readonly static string BillerCategoryShortCable = "cable provider";
        public readonly static string BillerCategoryShortInternet = "internet provider";
        public readonly static string BillerCategoryShortProvider = "provider";
        public readonly static string BillerCategoryShortPhone = "phone provider";
        public readonly static string BillerCategoryShortOther = "biller";
        public readonly static string BillerCategoryAutoLoan = "Auto Loans";
        public readonly static string BillerCategoryBalanceCash = "Cash Balances";
        public readonly static string BillerCategoryBalanceCredit = "Credit Balances";
        public readonly static string BillerCategoryBalanceLoan = "Loan Balances";
        public readonly static string BillerCategoryBalanceOther = "Other Balances";
        public readonly static string BillerCategoryBank = "Banks";
        public readonly static string BillerCategoryCable = "TV";
        /// <summary>
        /// Like several labels here, this one uses the escaped "&amp;amp;" in place of a bare
        /// ampersand.
        /// </summary>
        public readonly static string BillerCategoryClub = "Gyms &amp; Clubs";
        public readonly static string BillerCategoryCollections = "Collections";
        public readonly static string BillerCategoryCredit = "Credit Cards";
        public readonly static string BillerCategoryElectric = "Electric";
        public readonly static string BillerCategoryGas = "Gas";
        public readonly static string BillerCategoryGift = "Gift Cards";
        public readonly static string BillerCategoryHome = "Home Maintenance";
        public readonly static string BillerCategoryInsurance = "Insurance";
        public readonly static string BillerCategoryInternet = "Internet";
        public readonly static string BillerCategoryInternetPhoneCable = "Internet, Phone &amp; TV";
        public readonly static string BillerCategoryLicense = "Licenses";
        public readonly static string BillerCategoryMedia = "Media Subscriptions";
        public readonly static string BillerCategoryMedical = "Medical";
        public readonly static string BillerCategoryMortgage = "Mortgages";
        public readonly static string BillerCategoryMortgageRent = "Mortgage &amp; Rent";
        public readonly static string BillerCategoryOther = "Other";
        public readonly static string BillerCategoryParking = "Parking &amp; Tolls";
        public readonly static string BillerCategoryPhone = "Phone";
        public readonly static string BillerCategoryPrepaid = "Prepaid Cards";
        public readonly static string BillerCategoryRent = "Rent";
        public readonly static string BillerCategorySecurity = "Security";
        public readonly static string BillerCategoryStorage = "Storage";
        public readonly static string BillerCategoryStudentLoan = "Student Loans";
        public readonly static string BillerCategoryTest = "Test";
        public readonly static string BillerCategoryUtility = "Utilities";
        public readonly static string BillerCategoryWaste = "Waste";
        public readonly static string BillerCategoryWater = "Water";
        public readonly static string BillersPageTitle = "Billers";
        #endregion

        #region Accounts
        /// <summary>
        /// Validation messages for adding bank and card accounts, all fixed readonly text.
        /// </summary>
        public readonly static string AccountTooMany = "You have registered too many accounts. You must remove one before you can add another.";
        public readonly static string AccountHoldersNameEmpty = "You must provide an account holder name.";
        public readonly static string AccountHoldersNameTooLong = "The account holder name you provided is too long.";
        public readonly static string AccountHoldersNameInvalid = "The account holder name you provided is not valid. Please make sure it matches the name on your account.";
        public readonly static string AccountNumberEmpty = "You must provide an account number.";
        public readonly static string AccountNumberTooLong = "The account number you provided is too long.";
        public readonly static string AccountNumberTooShort = "The account number you provided is too short. Please provide your full account number.";
        public readonly static string AccountNumberInvalid = "The account number you provided is not valid. Please double check that you've entered it correctly.";
        public readonly static string RoutingNumberEmpty = "You must provide a routing number.";
        public readonly static string RoutingNumberInvalid = "The routing number you provided is not valid. Please double check that you've entered it correctly.";
        public readonly static string CardholdersNameEmpty = "You must provide a cardholder name.";
        public readonly static string CardholdersNameTooLong = "The cardholder name you provided is too long.";
        public readonly static string CardholdersNameInvalid = "The cardholder name you provided is not valid. Please make sure it matches the name on your card.";
        public readonly static string CardNumberEmpty = "You must provide a card number.";
        public readonly static string CardNumberInvalid = "The card number you provided is not valid. Please double check that you've entered it correctly.";
        public readonly static string SecurityCodeEmpty = "You must provide a security code.";
        public readonly static string SecurityCodeInvalid = "The security code you provided is not valid. Please double check that you've entered it correctly.";
        /// <summary>
        /// Network-specific length messages: one asks for a 4-digit code on the front of the card,
        /// the other for a 3-digit code on the back.
        /// </summary>
        public readonly static string AmericanExpressSecurityCodeInvalid = "The security code you provided is too short. Please enter the 4 digit code printed on the front of your card.";
        public readonly static string VisaMasterCardDiscoverSecurityCodeInvalid = "The security code you provided is too long. Please enter the 3 digit code printed on the back of your card.";
        public readonly static string ExpirationDateInvalid = "The card you're trying to add has expired. Please add a card that is active.";
        public readonly static string NicknameTooLong = "The nickname you provided is too long. Please try a shorter one.";
        #endregion

        #region Items
        /// <summary>
        /// These are plain static rather than readonly, so they can be reassigned. ServiceNotFound
        /// and ReminderNotFound share the same text.
        /// </summary>
        public static string ServiceNotFound = "The biller you requested could not be found.";
        public static string ReminderNotFound = "The biller you requested could not be found.";
        public static string AccountNotFound = "The account you requested could not be found.";
        public static string BillNotFound = "The bill you requested could not be found.";
        public static string PaymentNotFound = "The payment you requested could not be found.";
        #endregion

        #region Paydays
        /// <summary>
        /// Fixed labels for day-of-month choices, from business-day rules to a specific day.
        /// </summary>
        public readonly static string DayOfMonthFirstBusinessDay = "First business day";
        public readonly static string DayOfMonthLastBusinessDay = "Last business day";
        public readonly static string DayOfMonthFirstFriday = "First Friday";
        public readonly static string DayOfMonthLastFriday = "Last Friday";
        public readonly static string DayOfMonthSecondWednesday = "Second Wednesday";
        public readonly static string DayOfMonthThirdWednesday = "Third Wednesday";
        public readonly static string DayOfMonthFourthWednesday = "Fourth Wednesday";
        public readonly static string DayOfMonthSpecificDay = "Specific day";
        public readonly static string Payday = "Payday";
        #endregion

        #region Messages
        public readonly static string MessageContentEmpty = "You must provide a message.";
        public readonly static string MessageContentTooLong = "You must provide a shorter message.";
        #endregion

        #region Cards
        /// <summary>
        /// Tells the user to enter the date in the MM/YY format.
        /// </summary>
        public readonly static string ExpirationDateEmpty = "You must enter an expiration date in the format of MM/YY.";
        #endregion

        #region Themes
        /// <summary>
        /// Theme display names: one default name and thirteen numbered color names.
        /// </summary>
        public readonly static string ThemeDefaultName = "Harbor Blue";
        public readonly static string ThemeColor1Name = "Jazzberry Jam";
        public readonly static string ThemeColor2Name = "Rhubarb Rose";
        public readonly static string ThemeColor3Name = "Tangelo Tart";
        public readonly static string ThemeColor4Name = "Butternut Bisque";
        public readonly static string ThemeColor5Name = "Pineapple Pilsner";
        public readonly static string ThemeColor6Name = "Marigold Maize";
        public readonly static string ThemeColor7Name = "Kiwi Kraze";
        public readonly static string ThemeColor8Name = "Tortuga Teal";
        public readonly static string ThemeColor9Name = "Blueberry Blast";
        public readonly static string ThemeColor10Name = "Sapphire Sky";
        public readonly static string ThemeColor11Name = "Zesty Zaffre";
        public readonly static string ThemeColor12Name = "Wild Wonka";
        public readonly static string ThemeColor13Name = "Midnight Madness";
        #endregion
    }
}
