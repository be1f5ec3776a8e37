/*
 * Defines the enumerations and error-code strings shared across Prism.Models, covering
 * notifications, payables, paydays, payments, proofs, records, shards, support cases and sync
 * state. Most enums are ordinal lists whose numbers come from declaration order, so their values
 * shift when members are inserted or reordered. Those marked Flags are bit sets meant to be
 * combined with | and tested with &. Record status bits are spread across five int-based enums of
 * at most 32 bits each. Record categories use uint so that the top bit, 0x80000000, can be a named
 * member.
 */
namespace Prism.Models
{
    /// <summary>
    /// Every member has an implicit value counted from 0 in declaration order, so UnpaidBill is 0
    /// and BankWithdrawal is the last number. Adding a member anywhere but the end renumbers every
    /// member after it.
    /// </summary>
    public enum NotificationType {
        UnpaidBill, System, Account, Service, Sync, Support, ServiceAutomaticBill,
        SystemScheduledBill, ReminderBill, Reminder, UserSuggestion, SystemSuggestion,
        ServiceScheduledBill, Payday, InviteAccepted, UserScheduledBill,
        /// <summary>
        /// The attribute applies only to SubscriptionUnenrolled. It still keeps its slot, so
        /// ServicePaidBill and the members after it keep their numbers.
        /// </summary>
        [System.Obsolete]
        SubscriptionUnenrolled, ServicePaidBill, ServicePaidBillPaymentPending, UserPaidBill,
        Help, SupportCase, BillerIssue, Receipt, BankAutomaticBill,
        Syncing, Test, AutoPayScheduledBill, ReminderScheduledBill, AutoPayUpdate,
        BankOutboundWireCancelled, BankOutboundWireSubmitted, BankDeposit, BankWithdrawal,
    };

    public enum PayableAccountType { Account, Biller, New };

    public enum PayableAmountType { AmountDue, MinimumDue, PastDue, Planned, RemainingAmountDue, RemainingMinimumDue, Balance, Maximum, Other };

    public enum PayableDateType { Today, Tomorrow, ThreeDaysBefore, OneDayBefore, Other };

    public enum PayableNoticeLevel { None, Success, Warning, Error, ErrorTextOnly };

    public enum PaydayDayOfMonth { SpecificDay, FirstBusinessDay, LastBusinessDay, FirstFriday, LastFriday, SecondWednesday, ThirdWednesday, FourthWednesday };

    /// <summary>
    /// None takes 0, so Monday is 1 through Sunday at 7. Monday to Saturday match System.DayOfWeek
    /// numerically, but Sunday is 0 there and 7 here, so casting between the two misplaces Sunday.
    /// </summary>
    public enum PaydayDayOfWeek { None, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday };

    public enum PaydayFrequency { None, Weekly, Biweekly, Semimonthly, Monthly, OneTime, Custom };

    /// <summary>
    /// These seven names and values, None = 0 through AmericanExpress = 6, are the same as the
    /// first seven members of RecordPaymentType.
    /// </summary>
    public enum PaymentAccountSubtype { None, Checking, Savings, Visa, MasterCard, Discover, AmericanExpress };

    public enum PaymentDeadline {
        /// <summary>
        /// None is 0, Eastern3pm to Eastern12am run 1 to 10, and Local3pm to Local12am run 11 to
        /// 20. A Local deadline is therefore its Eastern counterpart plus 10, for example
        /// Eastern5pm = 3 and Local5pm = 13.
        /// </summary>
        None, Eastern3pm, Eastern4pm, Eastern5pm, Eastern6pm, Eastern7pm, Eastern8pm, Eastern9pm, Eastern10pm, Eastern11pm, Eastern12am,
        Local3pm, Local4pm, Local5pm, Local6pm, Local7pm, Local8pm, Local9pm, Local10pm, Local11pm, Local12am
    };

    public enum PaymentOptionType { None, Biller, CardPayment, ApplePay, GooglePay, PayPal, CardOnly, BankOnly };

    public enum PaymentStatus { None, Synced, Charged, ConfirmationPending, Forced, Processing, Pending, Reversed, Canceled };

    public enum PaystubStatus { None, Unpaid, Paid };

    /// <summary>
    /// The values are explicit and do not follow the length of the timeout. FiveMinutes is 0, so it
    /// is what an unset or default PinTimeout holds, and 3 has no member.
    /// </summary>
    public enum PinTimeout { FiveMinutes = 0, Immediate = 1, FifteenMinutes = 2, ThirtyMinutes = 4, SixtyMinutes = 5 };

    /// <summary>
    /// Each field is one bit, so a set of missing or required fields is an OR of them. For example,
    /// FirstName | LastName is 0x18. Testing HasFlag(None) is true for any value because None is 0.
    /// </summary>
    [System.Flags]
    public enum ProfileFields { None = 0, BirthYear = 0x1, Name = 0x2, Address = 0x4, FirstName = 0x8, LastName = 0x10, SocialSecurityNumber = 0x20 };

    /// <summary>
    /// There is no Flags attribute, so these are plain distinct codes despite the hex spelling.
    /// Phone is its own value, 0x3.
    /// </summary>
    public enum ProofTraits { None = 0, Numeric = 0x1, Email = 0x2, Phone = 0x3 };

    public enum ProofType { None, Username, Password, QuestionAnswer, Text, Date, Choice, Text2, Text3, Text4, QuestionAnswerChoice, ReverseCode, Oauth };

    /// <summary>
    /// The backing type is uint, so Other can use 0x80000000 and All can set all 32 bits. Members
    /// from 0x1 to 0x80000000 are the single categories.
    /// </summary>
    [System.Flags]
    public enum RecordCategories : uint {
        None = 0, Credit = 0x1, Water = 0x2, Waste = 0x4, Internet = 0x8, Cable = 0x10, Phone = 0x20, AutoLoan = 0x40, StudentLoan = 0x80, AutoInsurance = 0x100, HomeInsurance = 0x200, LifeInsurance = 0x400, Rent = 0x800, Mortgage = 0x1000, Media = 0x2000, Toll = 0x4000, License = 0x8000, Condominium = 0x10000, Parking = 0x20000, Electric = 0x40000, Gas = 0x80000, Lawncare = 0x100000, Pool = 0x200000, Club = 0x400000, HealthInsurance = 0x800000, Store = 0x1000000, HealthLoan = 0x2000000, Security = 0x4000000, BusinessInsurance = 0x8000000, Storage = 0x10000000, Bank = 0x20000000, Test = 0x40000000, Other = 0x80000000,
        /// <summary>
        /// Each Group value is an OR of single categories, for example GroupInternetPhoneCable 0x38
        /// = Internet 0x8 | Cable 0x10 | Phone 0x20, and GroupUtility 0xC0006 = Water | Waste |
        /// Electric | Gas. A one-bit group such as GroupMortgage shares its number with the single
        /// member. Enum.ToString or a serializer may then print either name for that value.
        /// </summary>
        GroupAutoLoan = 0x40, GroupBank = 0x20000000, GroupClub = 0x400000, GroupCredit = 0x1000001, GroupHome = 0x4310000, GroupInsurance = 0x8800700, GroupInternetPhoneCable = 0x38, GroupMortgage = 0x1000, GroupLicense = 0x8000, GroupLoans = 0x20010C0, GroupMedia = 0x2000, GroupParking = 0x24000, GroupRent = 0x800, GroupRentMortgage = 0x1800, GroupStorage = 0x10000000, GroupStudentLoan = 0x80, GroupUtility = 0xC0006, GroupOther = 0x80000060, GroupTest = 0x40000000,
        /// <summary>
        /// All has every bit set, including bits that are not named here. A test like (value &amp;
        /// All) == value is therefore true for any RecordCategories.
        /// </summary>
        All = 0xFFFFFFFF,
    };

    /// <summary>
    /// Second category bit set, kept separate from RecordCategories, with All likewise covering all
    /// 32 bits of its uint.
    /// </summary>
    [System.Flags]
    public enum RecordCategories2 : uint { None = 0, Prepaid = 0x1, Gift = 0x2, PrepaidPhone = 0x4, Medical = 0x8, Collections = 0x10, Retailer = 0x20, Subscription = 0x40, All = 0xFFFFFFFF };

    /// <summary>
    /// VisaDebit is set to 10, so 7 to 9 are unused, and the debit and prepaid members count on
    /// from there: MasterCardDebit = 11 through AmericanExpressPrepaid = 17.
    /// </summary>
    public enum RecordPaymentType { None, Checking, Savings, Visa, MasterCard, Discover, AmericanExpress, VisaDebit = 10, MasterCardDebit, DiscoverDebit, AmericanExpressDebit, VisaPrepaid, MasterCardPrepaid, DiscoverPrepaid, AmericanExpressPrepaid };

    /// <summary>
    /// Each member is one bit of an int, and 0x20 is not assigned. The highest member is
    /// 0x40000000, which leaves the sign bit free. Further status bits continue in RecordStatus2 to
    /// RecordStatus5 rather than here.
    /// </summary>
    [System.Flags]
    public enum RecordStatus {
        None = 0, AddingDisabled = 0x1, SyncingDisabled = 0x2, PaymentDisabled = 0x4, PaymentHistoryDisabled = 0x8, ValidationRequired = 0x10, PaperlessEnrollmentRequired = 0x40, CustomPaymentAmountDisabled = 0x80, StatementAmountOnly = 0x100,
        StatementAmountMissing = 0x200, WebsiteUnavailable = 0x400, ProofsInvalidUntrusted = 0x800, CategoryUnsupported = 0x1000, PaymentReviewUnavailable = 0x2000, BillIncreasesAfterDue = 0x4000, ProxyDisabled = 0x8000, FastAssisted = 0x10000,
        AccessRestricted = 0x20000, Test = 0x40000, ManualSyncingRequired = 0x80000, LessThanDuePaymentAmountDisabled = 0x100000, InternetExplorerUserAgentRequired = 0x200000, BankLoginUnavailable = 0x400000, ExternalPaymentDisabled = 0x800000,
        PaymentTracingDisabled = 0x1000000, TracedLogin = 0x2000000, IPStickinessRequired = 0x4000000, MinimumDueGreaterThanAmountDueAllowed = 0x8000000, PreserveBrowserState = 0x10000000, DistributedSync = 0x20000000, ResourceCacheEnabled = 0x40000000
    };

    [System.Flags]
    public enum RecordStatus2 {
        None = 0, AutoGenerated = 0x1, BillsDueFarInFutureAllowed = 0x2, BalanceRenameAllowed = 0x4, BillRenameAllowed = 0x8, ApprovalRequired = 0x10, PaymentCompletionWithoutSubmitAllowed = 0x20, CaptureAllWindows = 0x40,
        DelaySubmitsInPaymentFlow = 0x80, FinancialInstitutionDataFault = 0x100, DontPersistCookies = 0x200, AssemblyRequired = 0x400, BalanceAcrossAllProxies = 0x800, Chrome28UserAgentRequired = 0x1000, RunMaximized = 0x2000,
        CookiesDisabled = 0x4000, PrimeAccountDisabled = 0x8000, RetryOnDifferentProxy = 0x10000, ForceSyncEveryDay = 0x20000, LandingPageDisabled = 0x40000, VirtualPaymentsAllowed = 0x80000, MoreThanDuePaymentAmountDisabled = 0x100000,
        OutOfBandPaymentsDisabled = 0x200000, DeprecatedRecord = 0x400000, ReceiptAllowIdCodeRequired = 0x800000, WorkInProgress = 0x1000000, SidebarDisabled = 0x2000000, DueNowSoonExpected = 0x4000000, ImagesEnabled = 0x8000000,
        ImmediateLoadEnabled = 0x10000000, SyncQueueManaged = 0x20000000, HighResolutionEnabled = 0x40000000
    };

    [System.Flags]
    public enum RecordStatus3 {
        None = 0, Chrome39UserAgentRequired = 0x1, Chrome45UserAgentRequired = 0x2, VirtualPaymentsCompanyZipCodeRequired = 0x4, ChromeLatestUserAgentRequired = 0x8, SoftTimeout3M = 0x10, BillInvalidStatusChangedAllowed = 0x20,
        BalanceNameUnexpectedAllowed = 0x40, BillNameUnexpectedAllowed = 0x80, CookieStickiness = 0x100, MobilligyUserAgentRequired = 0x200, CardPaymentsAllowed = 0x400, DocumentSyncEnabled = 0x800, AvoidReentry = 0x1000,
        PaymentDisabled = 0x2000, TracedDocumentExtractions = 0x4000, DocumentEnrollmentRequired = 0x8000, PluginsEnabled = 0x10000, ProofsAccepted = 0x20000, MultipleBillRetractAllowed = 0x40000, AutoOutageFollowUpEnabled = 0x80000,
        WebSecurityDisabled = 0x100000, BankSyncEnabled = 0x200000, ReceiptResourceCacheEnabled = 0x400000, ReceiptImagesDisabled = 0x800000, ReceiptPluginsDisabled = 0x1000000, BankPdfParsingEnabled = 0x2000000,
        /// <summary>
        /// The underlying type is int, and the literal 0x80000000 is out of int range, so it needs
        /// an unchecked cast. BlockedSoft is the sign bit, int.MinValue, which makes any value
        /// containing it negative. Sorting or comparing by number would then place it below None.
        /// </summary>
        VirtualCardEnrollmentEnforced = 0x4000000, TracedEbillExtractions = 0x8000000, TracedBankExtractions = 0x10000000, EbillPdfParsingEnabled = 0x20000000, BlockedHard = 0x40000000, BlockedSoft = unchecked((int)0x80000000)
    };

    [System.Flags]
    public enum RecordStatus4 {
        /// <summary>
        /// Bit 0x2 is not assigned, and the sign bit is unused.
        /// </summary>
        None = 0, CollectingProofs = 0x1, RemittanceSyncingEnabled = 0x4, AccountOnFileCardOnFileEnabled = 0x8, AccountOnFileAutopayEnabled = 0x10, AccountOnFileTopOfWalletEnabled = 0x20, AccountOnFileCardOnFilePossible = 0x40,
        AccountOnFileEnableAutopayPossible = 0x80, AccountOnFileAutopayOnly = 0x100, ComplianceRequested = 0x200, ComplianceApproved = 0x400, RppsCompatibleBillNames = 0x800, AccountOnFileDisableAutopayPossible = 0x1000, AccountOnFileSetDefaultPossible = 0x2000,
        RemittanceDataInEbill = 0x4000, HTTPIntegrationEnabled = 0x8000, EnhancedCardDataInEbill = 0x10000, BlindBiller = 0x20000, OneTimePaymentTracingDisabled = 0x40000, DocumentPdfParsingEnabled = 0x80000, EnhancedCardDataPdfParsingEnabled = 0x100000,
        MissingAprAllowed = 0x200000, MissingCreditLimitAllowed = 0x400000, AccountOnFileSubscription = 0x800000, AccountOnFileTraditionalBiller = 0x1000000, AccountOnFileEcommerce = 0x2000000, AccountOnFileValidateCardOnFilePossible = 0x4000000,
        AccountOnFileRemoveCardOnFilePossible = 0x8000000, AccountOnFileValidateCardEnabled = 0x10000000, AccountOnFileCardRemovalEnabled = 0x20000000, AccountOnFileDisableAutopayEnabled = 0x40000000
    };

    [System.Flags]
    public enum RecordStatus5 {
        None = 0, ComplianceFailed = 0x1, CombinedEbillAndDocumentSyncs = 0x2, AccountOnFileRequiresAutopay = 0x4, AccountOnFileRequiresCardOnFile = 0x8, RetryOnThrottled = 0x10, FirefoxHeadful = 0x20,
        FirefoxHeadless = 0x40, ChromiumHeadful = 0x80, ChromiumHeadless = 0x100, HTTPDocumentIntegrationEnabled = 0x200, VirtualAccountNumbersAllowed = 0x400, OtpVirtualAccountNumbersAllowed = 0x800, PrismManual = 0x1000
    };

    /// <summary>
    /// Bits combine to select record kinds, for example Bills | Reminders = 0x5.
    /// </summary>
    [System.Flags]
    public enum RecordType { None = 0, Bills = 0x1, Balances = 0x2, Reminders = 0x4 };

    public enum ResendCodeMode { Text, Voice };

    /// <summary>
    /// Each constant's text equals its own name, for comparing error code strings. Because they are
    /// const, the strings are copied into any code that uses them at build time.
    /// </summary>
    public static class ServiceErrorCode
    {
        public const string InputInvalid = "InputInvalid";
        public const string ParameterInvalid = "ParameterInvalid";
        public const string RequestInvalid = "RequestInvalid";
        public const string RequestContentInvalid = "RequestContentInvalid";
        public const string RequestCanceled = "RequestCanceled";
        public const string RequestForbidden = "RequestForbidden";
        public const string RequestTooMany = "RequestTooMany";
        public const string ResourceAlreadyExists = "ResourceAlreadyExists";
        public const string ResourceNotAuthorized = "ResourceNotAuthorized";
        public const string ResourceNotFound = "ResourceNotFound";
        public const string ResourceTooMany = "ResourceTooMany";
        public const string ServerInternalError = "ServerInternalError";
        public const string TokenMissing = "TokenMissing";
        public const string TokenExpired = "TokenExpired";
        public const string TokenInvalid = "TokenInvalid";
        public const string TokenUnverified = "TokenUnverified";
        public const string KeyMissing = "KeyMissing";
        public const string KeyInvalid = "KeyInvalid";
        public const string ClientNetworkUnavailable = "ClientNetworkUnavailable";
        public const string OperationNotAllowed = "OperationNotAllowed";
        public const string NetworkError = "NetworkError";
        public const string SecurityCodeNeeded = "SecurityCodeNeeded";
        public const string ProfileNeeded = "ProfileNeeded";
        public const string NameVerificationNeeded = "NameVerificationNeeded";
        public const string Timeout = "Timeout";
        public const string ProofInvalid = "ProofInvalid";
        public const string Locked = "Locked";
    }

    /// <summary>
    /// Implicit ordinal values in declaration order, with None = 0. New shard kinds appended at the
    /// end keep the existing numbers.
    /// </summary>
    public enum ShardType {
        None, UnpaidBill, ServiceAutomaticBill, ServiceScheduledBill, ScheduledBill, PaidBill, ReminderBill, PredictedBill, Suggestion, Paystub, SkippedBill, ProofsValid, Payment,
        DismissedBill, BankAutomaticBill, Unsynced, Syncing, Synced, Billstub, SkippedPaystub, TipUpsell, PaidPaymentPending, PrismAutoPay, ReminderScheduledBill, ScheduledPayment,
        PrismAutoPayPayment, Paymentstub, BlockedBiller, PartialAccount, ManualBillerSuggestion
    };

    public enum SupportCaseMessageStatus { Unread, Read, UserSentLast };

    public enum SupportCaseStatus { None, Closed, Open, Investigating, Resolved, ResponseNeeded, WontFix };

    public enum SupportTreeItemPriority { Normal, High, Low, Urgent };

    public enum SupportTreeItemType { Picker, PickBiller, PickBalance, PickBill, PickPayday, PickAccount, TextInput, Text, Help, BillerIssue, PickReceipt, PickService };

    public enum SupportTreeType { User, Partner };

    public enum SyncExtendedStatus { None, IdentificationCodeRequired };

    /// <summary>
    /// Implicit ordinal values from None = 0. Not a Flags enum, so one value describes one state.
    /// </summary>
    public enum SyncStatus {
        None, Syncing, Synced, ProofsInvalid, Locked, Available, Pending, Closed, ProofsValid, ProofsMissing, Outage, SyncedPartial, Unavailable, Debit, Credit, Dismissed, Forwarded, Confirmed, Unconfirmed, SyncingProofsVerified,
        Deprecated, ProofsAccepted, Verifying, VerificationFailed, EnrollmentInvalid, EnrollmentMissing
    };

    public enum SyncStatusCode { None, Success, Error, TimeOut, Outage };

    public enum Theme {
        /// <summary>
        /// Default is 0 and ColorN is explicitly N, so a color number maps straight to its member.
        /// Valid values run 0 to 13.
        /// </summary>
        Default, Color1 = 1, Color2 = 2, Color3 = 3, Color4 = 4, Color5 = 5, Color6 = 6, Color7 = 7, Color8 = 8, Color9 = 9,
        Color10 = 10, Color11 = 11, Color12 = 12, Color13 = 13
    };

    public enum UserType {
        /// <summary>
        /// PhoneNumber is 0, so it is the value of an unset UserType.
        /// </summary>
        PhoneNumber, Anonymous
    };

    public enum VirtualPaymentEnrollmentStatus { None, OptedIn, OptedOut };
}
