/*
 * Holds one account's data as properties that raise change notifications, together with static
 * checks for user-entered fields and the rules for linking, ordering, equality and copying
 * accounts. The scalar setters notify only when the value actually changes, and some also notify
 * derived properties such as DisplayName and Number. Each validator normalizes its input first
 * (mostly null to empty, then trimmed) and returns false with a message from Strings, or true with
 * a null message. Merge copies every field from another account inside a change tracker and
 * reports whether anything changed. Clone is a Merge into a new, empty instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Prism.Models.Core;
using Prism.Models.Resources;
using Prism.Utilities;

namespace Prism.Models
{
	/// <summary>
	/// Comparison sorts non-deleted accounts first, then by display name, then by Id. Equality, in
	/// contrast, looks only at Id.
	/// </summary>
	public class Account : Model, IComparable<Account>, IEquatable<Account>, IMergeable<Account>, ICloneable<Account>
	{

		#region Fields

		/// <summary>
		/// Matches "inc" or "llc" as whole words in any case. "Acme Inc" matches, but "Lincoln"
		/// does not, because the "inc" inside it is not bounded by word breaks.
		/// </summary>
		private static readonly Regex BusinessPattern = RegexUtility.CreateCaseInsensitive(@"\b(inc|llc)\b");
		/// <summary>
		/// Matches the whole words "and" or "or", or any slash, comma or ampersand. "Jane and John"
		/// and "Doe, Jane" both match, but "Gordon" does not, because its "or" sits inside a word.
		/// </summary>
		private static readonly Regex JointPattern = RegexUtility.CreateCaseInsensitive(@"(\b(and|or)\b|/|,|&)");

		/// <summary>
		/// Created on first read by the Balances getter. GetWebsiteUrl reads the contacts field
		/// directly so that looking up a URL never creates an empty collection.
		/// </summary>
		private BalanceCollection balances;
		private ContactCollection contacts;
		private AccountType type;
		private AccountSubtype subtype;
		private AccountFundingType fundingType;
		private string id;
		private string logoId;
		private string name;
		private AccountStatus status;
		private SyncStatus syncStatus;
		private string nickname;
		private string address1;
		private string address2;
		private string city;
		private string state;
		private string zipCode;
		private DateTime created;
		private DateTime updated;
		private string serviceId;
		private string recordId;
		private bool detailed;
		private bool deleted;
		private bool hidden;
		private string notice;
		/// <summary>
		/// The three proof counters are copied by Merge only from detailed updates, so a summary
		/// update leaves them unchanged.
		/// </summary>
		private int proofsValidCount;
		private int proofsValidTotal;
		private int proofsAcceptedCount;
		private string balanceName;
		private bool balanceNameUnverified;
		private string balanceNickname;
		private DateTime? balanceSynced;
		private SyncStatusCode balanceSyncStatusCode;
		/// <summary>
		/// Created on first read by the getter, so BalanceSyncThresholds never returns null.
		/// </summary>
		private SyncThresholds balanceSyncThresholds;
		private bool read;
		private decimal? available;
		private decimal? outstanding;
		private decimal? credit;
		/// <summary>
		/// An empty list places no limit on linking. A non-empty list restricts CanLink to partial
		/// accounts whose RecordId is in it.
		/// </summary>
		private List<string> possibleRecordIds;
		private DateTime? termsAccepted;
		private AccountOwnerType ownerType;
		private string accountHoldersName;
		private bool accountHoldersNameSuspicious;
		private string routingNumber;
		private string accountNumber;
		private string cardNumber;
		private string cardholdersName;
		private DateTime expirationDate;
		private string securityCode;
		private string encryptedSecurityCode;

		#endregion

		#region Properties

		/// <summary>
		/// IsCountValid rejects counts above this value, so exactly 75 accounts still passes.
		/// </summary>
		public static int MaxAccounts
		{
			get { return 75; }
		}

		public static int MaxNicknameLength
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

		public static int MaxZipCodeLength
		{
			get { return 5; }
		}

		public static int MaxAccountHoldersNameLength
		{
			get { return 64; }
		}

		/// <summary>
		/// The account-number limits apply after IsAccountNumberValid strips dashes and spaces, so
		/// "12-34 5" counts as 5 digits and meets the minimum.
		/// </summary>
		public static int MaxAccountNumberLength
		{
			get { return 17; }
		}

		public static int MinAccountNumberLength
		{
			get { return 5; }
		}

		public static int MaxRoutingNumberLength
		{
			get { return 9; }
		}

		public static int MaxCardNumberLength
		{
			get { return 32; }
		}

		public static int MaxCardholdersNameLength
		{
			get { return 64; }
		}

		/// <summary>
		/// Returns AccountNumber whenever it is non-null, even if it is empty, and falls back to
		/// CardNumber only when it is null. Both setters raise a change notification for Number.
		/// </summary>
		public string Number
		{
			get { return AccountNumber ?? CardNumber; }
		}

		public AccountType Type
		{
			get { return type; }
			set
			{
				if (type != value)
				{
					type = value;
					OnPropertyChanged(nameof(Type));
				}
			}
		}

		public AccountSubtype Subtype
		{
			get { return subtype; }
			set
			{
				if (subtype != value)
				{
					subtype = value;
					OnPropertyChanged(nameof(Subtype));
				}
			}
		}

		public AccountFundingType FundingType
		{
			get { return fundingType; }
			set
			{
				if (fundingType != value)
				{
					fundingType = value;
					OnPropertyChanged(nameof(FundingType));
				}
			}
		}

		public AccountOwnerType OwnerType
		{
			get { return ownerType; }
			set
			{
				if (ownerType != value)
				{
					ownerType = value;
					OnPropertyChanged(nameof(OwnerType));
				}
			}
		}

		/// <summary>
		/// Falls back to Name when Nickname is null or empty. The Name and Nickname setters both
		/// raise a change notification for DisplayName so bound views refresh.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (!string.IsNullOrEmpty(Nickname))
					return Nickname;

				return Name;
			}
		}

		public string Id
		{
			get { return id; }
			set
			{
				if (id != value)
				{
					id = value;
					OnPropertyChanged(nameof(Id));
				}
			}
		}

		public string LogoId
		{
			get { return logoId; }
			set
			{
				if (logoId != value)
				{
					logoId = value;
					OnPropertyChanged(nameof(LogoId));
				}
			}
		}

		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged(nameof(Name));
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		public AccountStatus Status
		{
			get { return status; }
			set
			{
				if (status != value)
				{
					status = value;
					OnPropertyChanged(nameof(Status));
				}
			}
		}

		public SyncStatus SyncStatus
		{
			get { return syncStatus; }
			set
			{
				if (syncStatus != value)
				{
					syncStatus = value;
					OnPropertyChanged(nameof(SyncStatus));
				}
			}
		}

		public string Nickname
		{
			get { return nickname; }
			set
			{
				if (nickname != value)
				{
					nickname = value;
					OnPropertyChanged(nameof(Nickname));
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		public string Address1
		{
			get { return address1; }
			set
			{
				if (address1 != value)
				{
					address1 = value;
					OnPropertyChanged(nameof(Address1));
				}
			}
		}

		public string Address2
		{
			get { return address2; }
			set
			{
				if (address2 != value)
				{
					address2 = value;
					OnPropertyChanged(nameof(Address2));
				}
			}
		}

		public string City
		{
			get { return city; }
			set
			{
				if (city != value)
				{
					city = value;
					OnPropertyChanged(nameof(City));
				}
			}
		}

		public string State
		{
			get { return state; }
			set
			{
				if (state != value)
				{
					state = value;
					OnPropertyChanged(nameof(State));
				}
			}
		}

		public string ZipCode
		{
			get { return zipCode; }
			set
			{
				if (zipCode != value)
				{
					zipCode = value;
					OnPropertyChanged(nameof(ZipCode));
				}
			}
		}

		public DateTime Created
		{
			get { return created; }
			set
			{
				if (created != value)
				{
					created = value;
					OnPropertyChanged(nameof(Created));
				}
			}
		}

		public DateTime Updated
		{
			get { return updated; }
			set
			{
				if (updated != value)
				{
					updated = value;
					OnPropertyChanged(nameof(Updated));
				}
			}
		}

		public string ServiceId
		{
			get { return serviceId; }
			set
			{
				if (serviceId != value)
				{
					serviceId = value;
					OnPropertyChanged(nameof(ServiceId));
				}
			}
		}

		public string RecordId
		{
			get { return recordId; }
			set
			{
				if (recordId != value)
				{
					recordId = value;
					OnPropertyChanged(nameof(RecordId));
				}
			}
		}

		public bool Detailed
		{
			get { return detailed; }
			set
			{
				if (detailed != value)
				{
					detailed = value;
					OnPropertyChanged(nameof(Detailed));
				}
			}
		}

		public bool Deleted
		{
			get { return deleted; }
			set
			{
				if (deleted != value)
				{
					deleted = value;
					OnPropertyChanged(nameof(Deleted));
				}
			}
		}

		public bool Hidden
		{
			get { return hidden; }
			set
			{
				if (hidden != value)
				{
					hidden = value;
					OnPropertyChanged(nameof(Hidden));
				}
			}
		}

		public string Notice
		{
			get { return notice; }
			set
			{
				if (notice != value)
				{
					notice = value;
					OnPropertyChanged(nameof(Notice));
				}
			}
		}

		public int ProofsValidCount
		{
			get { return proofsValidCount; }
			set
			{
				if (proofsValidCount != value)
				{
					proofsValidCount = value;
					OnPropertyChanged(nameof(ProofsValidCount));
				}
			}
		}

		public int ProofsValidTotal
		{
			get { return proofsValidTotal; }
			set
			{
				if (proofsValidTotal != value)
				{
					proofsValidTotal = value;
					OnPropertyChanged(nameof(ProofsValidTotal));
				}
			}
		}

		public int ProofsAcceptedCount
		{
			get { return proofsAcceptedCount; }
			set
			{
				if (proofsAcceptedCount != value)
				{
					proofsAcceptedCount = value;
					OnPropertyChanged(nameof(ProofsAcceptedCount));
				}
			}
		}

		public string BalanceName
		{
			get { return balanceName; }
			set
			{
				if (balanceName != value)
				{
					balanceName = value;
					OnPropertyChanged(nameof(BalanceName));
				}
			}
		}

		public bool BalanceNameUnverified
		{
			get { return balanceNameUnverified; }
			set
			{
				if (balanceNameUnverified != value)
				{
					balanceNameUnverified = value;
					OnPropertyChanged(nameof(BalanceNameUnverified));
				}
			}
		}

		public string BalanceNickname
		{
			get { return balanceNickname; }
			set
			{
				if (balanceNickname != value)
				{
					balanceNickname = value;
					OnPropertyChanged(nameof(BalanceNickname));
				}
			}
		}

		public DateTime? BalanceSynced
		{
			get { return balanceSynced; }
			set
			{
				if (balanceSynced != value)
				{
					balanceSynced = value;
					OnPropertyChanged(nameof(BalanceSynced));
				}
			}
		}

		public SyncStatusCode BalanceSyncStatusCode
		{
			get { return balanceSyncStatusCode; }
			set
			{
				if (balanceSyncStatusCode != value)
				{
					balanceSyncStatusCode = value;
					OnPropertyChanged(nameof(BalanceSyncStatusCode));
				}
			}
		}

		/// <summary>
		/// Setting this to null is allowed; the next read then replaces it with a fresh default
		/// instance.
		/// </summary>
		public SyncThresholds BalanceSyncThresholds
		{
			get
			{
				if (balanceSyncThresholds == null)
					balanceSyncThresholds = new SyncThresholds();

				return balanceSyncThresholds;
			}
			set
			{
				if (balanceSyncThresholds != value)
				{
					balanceSyncThresholds = value;
					OnPropertyChanged(nameof(BalanceSyncThresholds));
				}
			}
		}

		public bool Read
		{
			get { return read; }
			set
			{
				if (read != value)
				{
					read = value;
					OnPropertyChanged(nameof(Read));
				}
			}
		}

		public decimal? Available
		{
			get { return available; }
			set
			{
				if (available != value)
				{
					available = value;
					OnPropertyChanged(nameof(Available));
				}
			}
		}

		public decimal? Outstanding
		{
			get { return outstanding; }
			set
			{
				if (outstanding != value)
				{
					outstanding = value;
					OnPropertyChanged(nameof(Outstanding));
				}
			}
		}

		public decimal? Credit
		{
			get { return credit; }
			set
			{
				if (credit != value)
				{
					credit = value;
					OnPropertyChanged(nameof(Credit));
				}
			}
		}

		/// <summary>
		/// Unlike the scalar properties, this setter and those of Contacts and PossibleRecordIds
		/// raise no change notification.
		/// </summary>
		public BalanceCollection Balances
		{
			get
			{
				if (balances == null)
					balances = new BalanceCollection();

				return balances;
			}
			set { balances = value; }
		}

		public ContactCollection Contacts
		{
			get
			{
				if (contacts == null)
					contacts = new ContactCollection();

				return contacts;
			}
			set { contacts = value; }
		}

		public List<string> PossibleRecordIds
		{
			get
			{
				if (possibleRecordIds == null)
					possibleRecordIds = new List<string>();

				return possibleRecordIds;
			}
			set { possibleRecordIds = value; }
		}

		public DateTime? TermsAccepted
		{
			get { return termsAccepted; }
			set
			{
				if (termsAccepted != value)
				{
					termsAccepted = value;
					OnPropertyChanged(nameof(TermsAccepted));
				}
			}
		}

		public string AccountHoldersName
		{
			get { return accountHoldersName; }
			set
			{
				if (accountHoldersName != value)
				{
					accountHoldersName = value;
					OnPropertyChanged(nameof(AccountHoldersName));
				}
			}
		}

		public bool AccountHoldersNameSuspicious
		{
			get { return accountHoldersNameSuspicious; }
			set
			{
				if (accountHoldersNameSuspicious != value)
				{
					accountHoldersNameSuspicious = value;
					OnPropertyChanged(nameof(AccountHoldersNameSuspicious));
				}
			}
		}

		public string RoutingNumber
		{
			get { return routingNumber; }
			set
			{
				if (routingNumber != value)
				{
					routingNumber = value;
					OnPropertyChanged(nameof(RoutingNumber));
				}
			}
		}

		public string AccountNumber
		{
			get { return accountNumber; }
			set
			{
				if (accountNumber != value)
				{
					accountNumber = value;
					OnPropertyChanged(nameof(AccountNumber));
					OnPropertyChanged(nameof(Number));
				}
			}
		}

		public string CardNumber
		{
			get { return cardNumber; }
			set
			{
				if (cardNumber != value)
				{
					cardNumber = value;
					OnPropertyChanged(nameof(CardNumber));
					OnPropertyChanged(nameof(Number));
				}
			}
		}

		public string CardholdersName
		{
			get { return cardholdersName; }
			set
			{
				if (cardholdersName != value)
				{
					cardholdersName = value;
					OnPropertyChanged(nameof(CardholdersName));
				}
			}
		}

		public DateTime ExpirationDate
		{
			get { return expirationDate; }
			set
			{
				if (expirationDate != value)
				{
					expirationDate = value;
					OnPropertyChanged(nameof(ExpirationDate));
				}
			}
		}

		public string SecurityCode
		{
			get { return securityCode; }
			set
			{
				if (securityCode != value)
				{
					securityCode = value;
					OnPropertyChanged(nameof(SecurityCode));
				}
			}
		}

		public string EncryptedSecurityCode
		{
			get { return encryptedSecurityCode; }
			set
			{
				if (encryptedSecurityCode != value)
				{
					encryptedSecurityCode = value;
					OnPropertyChanged(nameof(EncryptedSecurityCode));
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Passes the thresholds (created here if missing) and the last sync time, which may be
		/// null, to the shared Balance calculation.
		/// </summary>
		public BalanceAge GetBalanceAge()
		{
			return Balance.GetBalanceAge(BalanceSyncThresholds, BalanceSynced);
		}

		/// <summary>
		/// Allows 4 digits when the number is null or empty or starts with "34" or "37", and 3
		/// otherwise. For example, "3712…" gives 4 and "4111…" gives 3; an empty number gives the
		/// larger limit.
		/// </summary>
		public static int GetSecurityCodeMaxLength(string cardNumber)
		{
			if (string.IsNullOrEmpty(cardNumber) || cardNumber.StartsWith("34") || cardNumber.StartsWith("37"))
			{
				return 4;
			}

			return 3;
		}

		/// <summary>
		/// Allows 4 for AmericanExpress and for the mixed subtype that includes it, and 3 for every
		/// other subtype.
		/// </summary>
		public static int GetSecurityCodeMaxLength(AccountSubtype type)
		{
			if (type == AccountSubtype.AmericanExpress || type == AccountSubtype.VisaOrMasterCardOrDiscoverOrAmericanExpress)
			{
				return 4;
			}

			return 3;
		}

		public static bool IsCountValid(int count, out string message)
		{
			if (count > MaxAccounts)
			{
				message = Strings.AccountTooMany;
				return false;
			}

			message = null;
			return true;
		}

		public static bool IsTypeValid(AccountType type)
		{
			switch (type)
			{
				case AccountType.Bank:
				case AccountType.Card:
				case AccountType.Virtual:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Bank accepts only Checking or Savings, not the combined CheckingOrSavings that CanLink
		/// accepts on partial accounts. Card accepts only None, Virtual accepts any subtype, and
		/// every other type is rejected.
		/// </summary>
		public static bool IsSubtypeValid(AccountType type, AccountSubtype subtype)
		{
			switch (type)
			{
				case AccountType.Bank:
					switch (subtype)
					{
						case AccountSubtype.Checking:
						case AccountSubtype.Savings:
							return true;
						default:
							return false;
					}
				case AccountType.Card:
					switch (subtype)
					{
						case AccountSubtype.None:
							return true;
						default:
							return false;
					}
				case AccountType.Virtual:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Checks only the trimmed length, so a null or blank nickname is valid.
		/// </summary>
		public static bool IsNicknameValid(string nickname, out string message)
		{
			nickname = nickname ?? string.Empty;
			nickname = nickname.Trim();
			if (nickname.Length > MaxNicknameLength)
			{
				message = Strings.NicknameTooLong;
				return false;
			}

			message = null;
			return true;
		}

		/// <summary>
		/// The trimmed value must be 1 to 64 characters, so all-whitespace input fails as empty.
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
		/// Not trimmed, so surrounding spaces count toward the 64-character limit. Null or empty
		/// input is valid.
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

		public static bool IsStateValid(string state, out string message)
		{
			state = state ?? string.Empty;
			state = state.Trim();
			if (state.Length == 0)
			{
				message = Strings.StateEmpty;
				return false;
			}

			// The qualified names Models.State, Models.ZipCode, Models.RoutingNumber and
			// Models.CardNumber refer to the types rather than to this class's properties of the
			// same name.
			if (Models.State.FromAbbreviation(state) == null)
			{
				message = Strings.StateInvalid;
				return false;
			}

			message = null;
			return true;
		}

		public static bool IsZipCodeValid(string zipCode, out string message)
		{
			zipCode = zipCode ?? string.Empty;
			zipCode = zipCode.Trim();
			if (zipCode.Length == 0)
			{
				message = Strings.ZipCodeEmpty;
				return false;
			}

			// Only whether parsing succeeds matters; the parsed value is discarded.
			if (!Models.ZipCode.TryParse(zipCode, out ZipCode z))
			{
				message = Strings.ZipCodeInvalid;
				return false;
			}

			message = null;
			return true;
		}

		/// <summary>
		/// After trimming, the name must be 1 to 64 characters and contain a space. "Jane Doe"
		/// passes, while "Cher" fails; trimming ensures the space is an inner one.
		/// </summary>
		public static bool IsAccountHoldersNameValid(string accountHoldersName, out string message)
		{
			accountHoldersName = accountHoldersName ?? string.Empty;
			accountHoldersName = accountHoldersName.Trim();
			if (accountHoldersName.Length == 0)
			{
				message = Strings.AccountHoldersNameEmpty;
				return false;
			}

			if (accountHoldersName.Length > MaxAccountHoldersNameLength)
			{
				message = Strings.AccountHoldersNameTooLong;
				return false;
			}

			if (!accountHoldersName.Contains(' '))
			{
				message = Strings.AccountHoldersNameInvalid;
				return false;
			}

			message = null;
			return true;
		}

		/// <summary>
		/// The input is passed to the regex as given, with no null handling.
		/// </summary>
		public static bool IsAccountHoldersNameBusiness(string accountHoldersName)
		{
			return BusinessPattern.IsMatch(accountHoldersName);
		}

		public static bool IsAccountHoldersNameJoint(string accountHoldersName)
		{
			return JointPattern.IsMatch(accountHoldersName);
		}

		/// <summary>
		/// The empty check runs before separators are stripped, so "---" passes it, becomes "", and
		/// then fails as too short. "1234-5678" becomes "12345678", which is 8 digits and valid.
		/// </summary>
		public static bool IsAccountNumberValid(string accountNumber, out string message)
		{
			accountNumber = accountNumber ?? string.Empty;
			accountNumber = accountNumber.Trim();
			if (accountNumber.Length == 0)
			{
				message = Strings.AccountNumberEmpty;
				return false;
			}

			accountNumber = accountNumber.Replace("-", "");
			accountNumber = accountNumber.Replace(" ", "");

			if (accountNumber.Length < MinAccountNumberLength)
			{
				message = Strings.AccountNumberTooShort;
				return false;
			}

			if (accountNumber.Length > MaxAccountNumberLength)
			{
				message = Strings.AccountNumberTooLong;
				return false;
			}

			// Only digits may remain after stripping, so letters or other punctuation fail here.
			if (!RegexUtility.IsMatch(accountNumber, @"^[\d]+$"))
			{
				message = Strings.AccountNumberInvalid;
				return false;
			}

			message = null;
			return true;
		}

		public static bool IsRoutingNumberValid(string routingNumber, out string message)
		{
			routingNumber = routingNumber ?? string.Empty;
			routingNumber = routingNumber.Trim();
			if (routingNumber.Length == 0)
			{
				message = Strings.RoutingNumberEmpty;
				return false;
			}

			if (!Models.RoutingNumber.TryParse(routingNumber, out RoutingNumber r))
			{
				message = Strings.RoutingNumberInvalid;
				return false;
			}

			message = null;
			return true;
		}

		public static bool IsCardholdersNameValid(string cardholdersName, out string message)
		{
			cardholdersName = cardholdersName ?? string.Empty;
			cardholdersName = cardholdersName.Trim();
			if (cardholdersName.Length == 0)
			{
				message = Strings.CardholdersNameEmpty;
				return false;
			}

			if (cardholdersName.Length > MaxCardholdersNameLength)
			{
				message = Strings.CardholdersNameTooLong;
				return false;
			}

			if (!cardholdersName.Contains(' '))
			{
				message = Strings.CardholdersNameInvalid;
				return false;
			}

			message = null;
			return true;
		}

		/// <summary>
		/// The format rules belong to CardNumber.TryParse; this method only separates the empty
		/// case from the unparseable one.
		/// </summary>
		public static bool IsCardNumberValid(string cardNumber, out string message)
		{
			cardNumber = cardNumber.TrimSafe();
			if (cardNumber.Length == 0)
			{
				message = Strings.CardNumberEmpty;
				return false;
			}

			if (!Models.CardNumber.TryParse(cardNumber, out CardNumber n))
			{
				message = Strings.CardNumberInvalid;
				return false;
			}

			message = null;
			return true;
		}

		/// <summary>
		/// After trimming, the code must be 3 or 4 digits.
		/// </summary>
		public static bool IsSecurityCodeValid(string securityCode, out string message)
		{
			securityCode = securityCode ?? string.Empty;
			securityCode = securityCode.Trim();
			if (securityCode.Length == 0)
			{
				message = Strings.SecurityCodeEmpty;
				return false;
			}

			if (!RegexUtility.IsMatch(securityCode, @"^[\d]{3,4}$"))
			{
				message = Strings.SecurityCodeInvalid;
				return false;
			}

			message = null;
			return true;
		}

		/// <summary>
		/// Runs the generic 3-to-4-digit check first, which leaves message null on success. If the
		/// card number parses, AmericanExpress then needs exactly 4 digits and every other card
		/// type exactly 3. If it does not parse, only the generic check applies.
		/// </summary>
		public static bool IsSecurityCodeValid(string securityCode, string cardNumber, out string message)
		{
			if (!IsSecurityCodeValid(securityCode, out message))
				return false;

			if (Models.CardNumber.TryParse(cardNumber, out CardNumber n))
			{
				if (n.Type == CardType.AmericanExpress && securityCode.Length != 4)
				{
					message = Strings.AmericanExpressSecurityCodeInvalid;
					return false;
				}

				if (n.Type != CardType.AmericanExpress && securityCode.Length != 3)
				{
					message = Strings.VisaMasterCardDiscoverSecurityCodeInvalid;
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Every subtype other than AmericanExpress and the mixed subtype needs exactly 3 digits;
		/// the mixed subtype accepts 3 or 4, matching the limit GetSecurityCodeMaxLength returns.
		/// </summary>
		public static bool IsSecurityCodeValid(string securityCode, AccountSubtype subtype, out string message)
		{
			if (!IsSecurityCodeValid(securityCode, out message))
				return false;

			if (subtype == AccountSubtype.AmericanExpress && securityCode.Length != 4)
			{
				message = Strings.AmericanExpressSecurityCodeInvalid;
				return false;
			}

			if (subtype != AccountSubtype.AmericanExpress && subtype != AccountSubtype.VisaOrMasterCardOrDiscoverOrAmericanExpress && securityCode.Length != 3)
			{
				message = Strings.VisaMasterCardDiscoverSecurityCodeInvalid;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses the local current date as the reference.
		/// </summary>
		public static bool IsExpirationDateValid(DateTime date, out string message)
		{
			DateTime today = DateTime.Today;
			return IsExpirationDateValid(date, today, out message);
		}

		/// <summary>
		/// A date passes if it falls on or after the first day of the reference month. With a
		/// reference on the 17th of a month, any day in that month passes, but the last day of the
		/// previous month fails.
		/// </summary>
		public static bool IsExpirationDateValid(DateTime date, DateTime today, out string message)
		{
			DateTime thisMonth = DateTimeUtility.CreateUtc(today.Year, today.Month, 1);
			if (date < thisMonth)
			{
				message = Strings.ExpirationDateInvalid;
				return false;
			}

			message = null;
			return true;
		}

		/// <summary>
		/// Returns the display value of the first contact of type ViewWebsite, or null when there
		/// is none or contacts were never created.
		/// </summary>
		public string GetWebsiteUrl()
		{
			if (contacts != null)
			{
				var c = contacts.FirstOrDefault(x => x.Type == ContactType.ViewWebsite);
				if (c != null)
				{
					return c.DisplayValue;
				}
			}

			return null;
		}

		/// <summary>
		/// Exactly one of the two accounts must be Partial; the other acts as the primary. Null,
		/// the same instance, two partial accounts or two non-partial accounts all return false.
		/// Because both routes call the same check with the same roles, a.CanLink(b) equals
		/// b.CanLink(a).
		/// </summary>
		public bool CanLink(Account account)
		{
			if (account == null)
				return false;

			if (account == this)
				return false;

			if (Status == AccountStatus.Partial)
			{
				if (account.Status == AccountStatus.Partial)
					return false;

				return CanLink(account, this);
			}

			if (account.Status != AccountStatus.Partial)
				return false;

			return CanLink(this, account);
		}

		/// <summary>
		/// The primary must not yet have a BalanceName and must share the partial's Type. Its
		/// PossibleRecordIds, if any, must include the partial's RecordId, and for banks the
		/// partial's BalanceNameUnverified must be set. Finally, the partial's subtype must equal
		/// the primary's or be a combined subtype that covers it. For example, a Visa primary
		/// accepts VisaOrMasterCard, but a Discover primary does not.
		/// </summary>
		private static bool CanLink(Account primary, Account partial)
		{
			if (!string.IsNullOrEmpty(primary.BalanceName))
				return false;

			if (primary.Type != partial.Type)
				return false;

			if (primary.PossibleRecordIds.Any() && !primary.PossibleRecordIds.Contains(partial.RecordId))
				return false;

			if (primary.Type == AccountType.Bank && !partial.BalanceNameUnverified)
				return false;

			switch (primary.Subtype)
			{
				case AccountSubtype.Checking:
					return partial.Subtype == AccountSubtype.Checking ||
						partial.Subtype == AccountSubtype.CheckingOrSavings;
				case AccountSubtype.Savings:
					return partial.Subtype == AccountSubtype.Savings ||
						partial.Subtype == AccountSubtype.CheckingOrSavings;
				case AccountSubtype.AmericanExpress:
					return partial.Subtype == AccountSubtype.AmericanExpress ||
						partial.Subtype == AccountSubtype.VisaOrMasterCardOrDiscoverOrAmericanExpress;
				case AccountSubtype.Discover:
					return partial.Subtype == AccountSubtype.Discover ||
						partial.Subtype == AccountSubtype.VisaOrMasterCardOrDiscoverOrAmericanExpress;
				case AccountSubtype.MasterCard:
					return partial.Subtype == AccountSubtype.MasterCard ||
						partial.Subtype == AccountSubtype.VisaOrMasterCard ||
						partial.Subtype == AccountSubtype.VisaOrMasterCardOrDiscoverOrAmericanExpress;
				case AccountSubtype.Visa:
					return partial.Subtype == AccountSubtype.Visa ||
						partial.Subtype == AccountSubtype.VisaOrMasterCard ||
						partial.Subtype == AccountSubtype.VisaOrMasterCardOrDiscoverOrAmericanExpress;
				// Primary subtypes outside these six, such as None or the combined subtypes, never
				// link.
				default:
					return false;
			}
		}

		/// <summary>
		/// A null other sorts before this account. A non-deleted account sorts before a deleted
		/// one.
		/// </summary>
		public int CompareTo(Account other)
		{
			if (other == null)
				return 1;

			if (Deleted != other.Deleted)
			{
				if (!Deleted)
					return -1;

				return +1;
			}

			// Equal display names, including both being null, fall through to ordering by Id.
			if (DisplayName != other.DisplayName)
				return DisplayName.CompareToIgnoreArticle(other.DisplayName);

			return Id.CompareTo(other.Id);
		}

		/// <summary>
		/// Both Syncing and SyncingProofsVerified count as in progress.
		/// </summary>
		public bool GetIsSyncInProgress()
		{
			return this.SyncStatus == SyncStatus.Syncing || this.SyncStatus == SyncStatus.SyncingProofsVerified;
		}

		/// <summary>
		/// Equality uses Id only, so two accounts with the same Id are equal even when other fields
		/// differ. A null Id equals only another null Id.
		/// </summary>
		public bool Equals(Account other)
		{
			if (other == null)
				return false;

			return string.Equals(Id, other.Id);
		}

		/// <summary>
		/// Because Merge reads from the source, the clone gets the collections only when the source
		/// is Detailed. PossibleRecordIds is assigned by reference, so the clone and the source
		/// share one list.
		/// </summary>
		public Account Clone()
		{
			var clone = new Account();
			clone.Merge(this);
			return clone;
		}

		/// <summary>
		/// Throws on a null update. Balances and Contacts are merged only when the update is
		/// Detailed, so a summary update does not overwrite detail collections. Thresholds are
		/// merged on every call. Returns true if any sub-merge reported a change or the tracker
		/// counted any property change.
		/// </summary>
		public bool Merge(Account update)
		{
			if (update == null)
				throw new ArgumentNullException(nameof(update));

			bool anythingChanged = false;
			if (update.Detailed)
			{
				if (this.Balances.Merge(update.Balances))
					anythingChanged = true;

				if (this.Contacts.Merge(update.Contacts))
					anythingChanged = true;
			}

			if (this.BalanceSyncThresholds.Merge(update.BalanceSyncThresholds))
				anythingChanged = true;

			// Property changes made inside this block are counted by the tracker, and ChangeCount
			// is read before the tracker is disposed.
			using (var tracker = GetTracker())
			{
				Type = update.Type;
				Subtype = update.Subtype;
				FundingType = update.FundingType;
				Status = update.Status;
				SyncStatus = update.SyncStatus;
				Id = update.Id;
				LogoId = update.LogoId;
				Name = update.Name;
				Nickname = update.Nickname;
				Address1 = update.Address1;
				Address2 = update.Address2;
				City = update.City;
				State = update.State;
				ZipCode = update.ZipCode;
				Created = update.Created;
				Updated = update.Updated;
				ServiceId = update.ServiceId;
				RecordId = update.RecordId;
				Hidden = update.Hidden;
				Notice = update.Notice;
				BalanceName = update.BalanceName;
				BalanceNameUnverified = update.BalanceNameUnverified;
				BalanceNickname = update.BalanceNickname;
				BalanceSynced = update.BalanceSynced;
				BalanceSyncStatusCode = update.BalanceSyncStatusCode;
				Read = update.Read;
				Available = update.Available;
				Outstanding = update.Outstanding;
				Credit = update.Credit;
				// Assigns the update's list instance itself rather than a copy; the getter creates
				// that list first if it is missing.
				PossibleRecordIds = update.PossibleRecordIds;
				Deleted = update.Deleted;
				TermsAccepted = update.TermsAccepted;
				OwnerType = update.OwnerType;

				// Detailed can only become true here. A detailed account merged with a summary
				// update stays detailed.
				Detailed |= update.Detailed;

				AccountHoldersName = update.AccountHoldersName;
				AccountHoldersNameSuspicious = update.AccountHoldersNameSuspicious;
				RoutingNumber = update.RoutingNumber;
				AccountNumber = update.AccountNumber;
				CardNumber = update.CardNumber;
				CardholdersName = update.CardholdersName;
				ExpirationDate = update.ExpirationDate;
				SecurityCode = update.SecurityCode;
				EncryptedSecurityCode = update.EncryptedSecurityCode;

				// The proof counters are taken only from detailed updates, matching the collection
				// handling above.
				if (update.Detailed)
				{
					ProofsValidCount = update.ProofsValidCount;
					ProofsValidTotal = update.ProofsValidTotal;
					ProofsAcceptedCount = update.ProofsAcceptedCount;
				}

				anythingChanged |= tracker.ChangeCount > 0;
			}

			return anythingChanged;
		}

		#endregion
	}
}
