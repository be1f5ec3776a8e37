/*
 * Wraps one payment option for a bill as a selectable funding account. It is backed by a linked
 * Account, by a Biller, or by neither, in which case it stands for a new account built from the
 * option alone. Most properties read the account first, then the biller, then the option, and fall
 * back to null or a None value. The source's PropertyChanged events are re-raised under this
 * wrapper's own property names, which links the source to this object until Dispose detaches them.
 * Fee lookup, notice level and sort order are computed on demand from the same sources.
 */
using System;
using System.Linq;

namespace Prism.Models
{
    public class PayableAccount : Core.Model, IComparable<PayableAccount>, IDisposable
    {
        /// <summary>
        /// Set only by the account constructor, and only when the account passed in is non-null.
        /// Each constructor assigns at most one of account and biller, so they are never both set,
        /// and whichever is set decides Type.
        /// </summary>
        readonly Account account;
        readonly Bill bill;
        readonly Biller biller;
        /// <summary>
        /// Dereferenced directly by AccountSubtype, by the last fallbacks of DisplayName and
        /// LogoId, and by both fee methods, so those members need a non-null option.
        /// </summary>
        readonly PaymentOption option;
        readonly Settings settings;

        /// <summary>
        /// Stores the shared inputs without checks. Used alone, it leaves account and biller null,
        /// which makes a New entry.
        /// </summary>
        public PayableAccount(Bill bill, PaymentOption option, Settings settings)
        {
            this.bill = bill;
            this.option = option;
            this.settings = settings;
        }

        /// <summary>
        /// A null account is accepted and leaves the entry New. A non-null account is subscribed so
        /// that its changes reach this wrapper's bindings.
        /// </summary>
        public PayableAccount(Bill bill, PaymentOption option, Account account, Settings settings)
            : this(bill, option, settings)
        {
            if (account != null)
            {
                this.account = account;
                this.account.PropertyChanged += OnAccountPropertyChanged;
            }
        }
        /// <summary>
        /// Subscribes without a null check, so biller must be non-null or the subscription throws
        /// NullReferenceException.
        /// </summary>
        public PayableAccount(Bill bill, PaymentOption option, Biller biller, Settings settings)
            : this(bill, option, settings)
        {
            this.biller = biller;
            this.biller.PropertyChanged += OnBillerPropertyChanged;
        }

        /// <summary>
        /// The account pass-throughs below yield null, false or a None value whenever there is no
        /// account, and that includes biller-backed entries.
        /// </summary>
        public string AccountId => account?.Id;
        public string AccountHoldersName => account?.AccountHoldersName;
        /// <summary>
        /// Comparing with true turns the null result you get without an account into false.
        /// </summary>
        public bool AccountHoldersNameSuspicious => account?.AccountHoldersNameSuspicious == true;
        public string AccountName => account?.Name;
        public string AccountNickname => account?.Nickname;
        public string AccountNumber => account?.Number;
        public AccountSubtype AccountSubtype => this.option.Subtype;
        /// <summary>
        /// A biller-backed entry reports Bank even though it has no account record, which groups it
        /// with banks in CompareTo.
        /// </summary>
        public AccountType AccountType
        {
            get
            {
                if (account != null)
                {
                    return account.Type;
                }
                else if (biller != null)
                {
                    return AccountType.Bank;
                }
                else
                {
                    return AccountType.None;
                }
            }
        }
        public string Address1 => account?.Address1;
        public string Address2 => account?.Address2;
        /// <summary>
        /// Available is used first, and Credit only when Available is null. Available 120 gives
        /// 120; Available null with Credit 500 gives 500; both null, or no account, gives null.
        /// </summary>
        public decimal? Balance => account?.Available ?? account?.Credit;
        public BalanceAge BalanceAge => account?.GetBalanceAge() ?? BalanceAge.None;
        public bool BalanceAvailable => account?.SyncStatus == SyncStatus.Available;
        public string BalanceNickname => account?.BalanceNickname;
        public DateTime? BalanceSynced => account?.BalanceSynced;
        public SyncStatusCode BalanceSyncStatusCode => account?.BalanceSyncStatusCode ?? SyncStatusCode.None;
        public string CardNumber => account?.CardNumber;
        public string City => account?.City;
        /// <summary>
        /// Falls back from the account to the biller, and then to a name built from the option's
        /// subtype and funding type.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.account != null)
                {
                    return this.account.DisplayName;
                }
                else if (this.biller != null)
                {
                    return this.biller.DisplayName;
                }
                else
                {
                    return this.option.Subtype.GetDisplayName(this.option.FundingType);
                }
            }
        }
        public bool Expired => account?.Status == AccountStatus.Expired;
        public DateTime? ExpirationDate => account?.ExpirationDate;
        /// <summary>
        /// Uses the account's funding type when there is an account, and the option's otherwise.
        /// </summary>
        public AccountFundingType FundingType => account?.FundingType ?? option.FundingType;
        public bool Invalid => account?.Status == AccountStatus.Invalid;
        public bool Locked => account?.SyncStatus == SyncStatus.Locked;
        public string LogoId
        {
            get
            {
                if (account != null)
                {
                    return this.account.LogoId;
                }
                else if (this.biller != null)
                {
                    return this.biller.LogoId;
                }
                else
                {
                    return this.option.Subtype.GetLogoId(this.option.FundingType);
                }
            }
        }
        public decimal? MaximumPaymentAmount => option?.MaximumPaymentAmount;
        public string Number => account?.Number;
        public bool Outage => account?.SyncStatus == SyncStatus.Outage;
        public AccountOwnerType OwnerType => account?.OwnerType ?? AccountOwnerType.None;
        /// <summary>
        /// Biller-backed entries always count as partial and New entries never do. For an account,
        /// Partial is true only when its status is Partial.
        /// </summary>
        public bool Partial
        {
            get
            {
                if (account != null)
                {
                    return account.Status == AccountStatus.Partial;
                }
                else if (biller != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public PaymentOptionType PaymentOptionType => option?.Type ?? PaymentOptionType.None;
        public bool ProofsInvalid => account?.SyncStatus == SyncStatus.ProofsInvalid;
        public bool ProofsMissing => account?.SyncStatus == SyncStatus.ProofsMissing;
        /// <summary>
        /// Null for a New entry, since only an account or a biller carries a record id.
        /// </summary>
        public string RecordId
        {
            get
            {
                if (account != null)
                {
                    return this.account.RecordId;
                }
                else if (biller != null)
                {
                    return this.biller.RecordId;
                }
                else
                {
                    return null;
                }
            }
        }
        public bool Renamed => account?.Status == AccountStatus.Renamed;
        public string State => account?.State;
        public DateTime? TermsAccepted => account?.TermsAccepted;
        /// <summary>
        /// The account is checked first, then the biller. New means neither was given, or the
        /// account passed in was null.
        /// </summary>
        public PayableAccountType Type
        {
            get
            {
                if (account != null)
                {
                    return PayableAccountType.Account;
                }
                else if (biller != null)
                {
                    return PayableAccountType.Biller;
                }
                else
                {
                    return PayableAccountType.New;
                }
            }
        }
        public string ZipCode => account?.ZipCode;

        /// <summary>
        /// Searches option.Fees in order and returns the first fee that applies to the amount for
        /// the exact payment type derived from the option; a null amount is checked as 0. If
        /// nothing matches, it repeats the search with that type's primary type, and it returns
        /// null when both searches fail. Because the first match wins, the order of option.Fees
        /// decides between overlapping fees.
        /// </summary>
        public Fee GetApplicableFee(decimal? amount)
        {
            var fees = option.Fees;
            var paymentType = option.Subtype.ToPaymentType(option.FundingType);

            var fee = fees.FirstOrDefault(f => f.IsApplicable(amount ?? 0, paymentType));
            if (fee == null)
            {
                var aggregateType = paymentType.GetPrimaryType();
                fee = fees.FirstOrDefault(f => f.IsApplicable(amount ?? 0, aggregateType));
            }

            return fee;
        }

        /// <summary>
        /// Counts the fees that might apply, whatever the amount. More than one fee for the exact
        /// type means true, and the primary type is consulted only when the exact type has none. So
        /// one exact fee plus three primary-type fees gives false, while zero exact fees and two
        /// primary-type fees gives true.
        /// </summary>
        public bool HasVariableFees()
        {
            var fees = option.Fees;
            var paymentType = option.Subtype.ToPaymentType(option.FundingType);

            var checkFees = fees.Where(f => f.IsPotentiallyApplicable(paymentType)).ToArray();
            if (checkFees.Count() > 1)
            {
                return true;
            }

            if (!checkFees.Any())
            {
                var aggregateType = paymentType.GetPrimaryType();

                var aggregateFees = fees.Where(f => f.IsPotentiallyApplicable(aggregateType)).ToArray();
                if (aggregateFees.Count() > 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks run in a fixed order so the most serious state wins. An Expired or Invalid status
        /// gives Error before any sync problem is looked at, so an expired account that is also
        /// locked reports Error. Entries without an account always get None.
        /// </summary>
        public PayableNoticeLevel GetLevel(decimal? amount)
        {
            if (this.account != null)
            {
                switch (this.account.Status)
                {
                    case AccountStatus.Expired:
                    case AccountStatus.Invalid:
                        return PayableNoticeLevel.Error;
                    default:
                        break;
                }

                // Sync problems are checked before Partial and Renamed. A renamed account with an
                // outage gets Warning here, and a partial account with missing proofs never
                // reaches the fee check.
                switch (this.account.SyncStatus)
                {
                    case SyncStatus.Locked:
                    case SyncStatus.Outage:
                    case SyncStatus.ProofsInvalid:
                    case SyncStatus.ProofsMissing:
                        return PayableNoticeLevel.Warning;
                    default:
                        break;
                }

                switch (this.account.Status)
                {
                    // A partial account yields Success only when the fee chosen for this amount is
                    // a card fee. With no fee, or a fee of another type, it falls through to None.
                    case AccountStatus.Partial:
                        var fee = this.GetApplicableFee(amount);
                        if (fee?.Type == FeeType.Card)
                        {
                            return PayableNoticeLevel.Success;
                        }
                        break;
                    case AccountStatus.Renamed:
                        return PayableNoticeLevel.Warning;
                    default:
                        break;
                }
            }
            return PayableNoticeLevel.None;
        }

        /// <summary>
        /// Detaches the handlers the constructors added. Until this runs, the account or biller
        /// holds a reference to this wrapper through its event and keeps forwarding changes to it.
        /// </summary>
        public void Dispose()
        {
            if (account != null)
            {
                this.account.PropertyChanged -= OnAccountPropertyChanged;
            }
            if (biller != null)
            {
                this.biller.PropertyChanged -= OnBillerPropertyChanged;
            }
        }

        /// <summary>
        /// Compares field by field, but only fields that are non-null on this instance take part,
        /// so a field that is null here is skipped whatever the other holds. For example, if both
        /// share a bill and option and this one has no account, they compare equal even when the
        /// other has one. A null other gives false.
        /// </summary>
        public bool Equals(PayableAccount other)
        {
            var equality = true;

            if (other == null)
            {
                return false;
            }

            if (bill != null)
            {
                equality = equality && bill.Equals(other.bill);
            }
            if (biller != null)
            {
                equality = equality && biller.Equals(other.biller);
            }
            if (account != null)
            {
                equality = equality && account.Equals(other.account);
            }
            if (option != null)
            {
                equality = equality && option.Equals(other.option);
            }

            return equality;
        }

        /// <summary>
        /// A null other sorts first (this returns 1), and New entries sort last. Banks come before
        /// cards, and within each type non-partial entries come before partial ones. Among
        /// non-partial banks, Checking comes before Savings, and any other pairing ties at 0.
        /// </summary>
        public int CompareTo(PayableAccount account)
        {
            if (account == null) return 1;

            // When both are New they compare as equal.
            if (this.Type == PayableAccountType.New) return account.Type == PayableAccountType.New ? 0 : 1;
            if (account.Type == PayableAccountType.New) return -1;

            // Biller-backed entries count as both Bank and Partial. Against any card they return
            // -1 here before Partial is checked, which places them ahead of all cards but after
            // non-partial banks.
            if (this.AccountType == AccountType.Bank)
            {
                if (account.AccountType == AccountType.Card) return -1;

                if (this.Partial)
                {
                    if (account.Partial) return 0;
                    if (!account.Partial) return 1;
                }
                else
                {
                    if (account.Partial) return -1;

                    // Subtypes other than Savings and Checking fall through to 0, so Checking
                    // compared with some third subtype ties.
                    if (this.AccountSubtype == AccountSubtype.Savings)
                    {
                        if (account.AccountSubtype == AccountSubtype.Savings) return 0;
                        if (account.AccountSubtype == AccountSubtype.Checking) return 1;
                    }
                    else if (this.AccountSubtype == AccountSubtype.Checking)
                    {
                        if (account.AccountSubtype == AccountSubtype.Checking) return 0;
                        if (account.AccountSubtype == AccountSubtype.Savings) return -1;
                    }
                }
            }
            else if (this.AccountType == AccountType.Card)
            {
                if (account.AccountType == AccountType.Bank) return 1;

                // Cards are split only by Partial, so two non-partial cards always tie.
                if (this.Partial)
                {
                    if (account.Partial) return 0;
                    if (!account.Partial) return 1;
                }
                else if (!this.Partial)
                {
                    if (!account.Partial) return 0;
                    if (account.Partial) return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Maps the account's property names to the names this wrapper exposes, and sometimes one
        /// change fans out to several dependent properties. Names without a case are ignored, so a
        /// new pass-through property needs its own case here or bound views won't refresh.
        /// </summary>
        void OnAccountPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Account.AccountHoldersNameSuspicious):
                    this.OnPropertyChanged(nameof(AccountHoldersNameSuspicious));
                    break;
                // Balance reads both Available and Credit, so a change to either must re-raise it.
                case nameof(Account.Available):
                case nameof(Account.Credit):
                    this.OnPropertyChanged(nameof(Balance));
                    break;
                case nameof(Account.BalanceNickname):
                    this.OnPropertyChanged(nameof(BalanceNickname));
                    break;
                // BalanceAge is computed from the account through GetBalanceAge, so it is raised
                // together with BalanceSynced.
                case nameof(Account.BalanceSynced):
                    this.OnPropertyChanged(nameof(BalanceAge));
                    this.OnPropertyChanged(nameof(BalanceSynced));
                    break;
                case nameof(Account.BalanceSyncStatusCode):
                    this.OnPropertyChanged(nameof(BalanceSyncStatusCode));
                    break;
                case nameof(Account.BalanceSyncThresholds):
                    this.OnPropertyChanged(nameof(BalanceAge));
                    break;
                case nameof(Account.CardNumber):
                    this.OnPropertyChanged(nameof(CardNumber));
                    break;
                case nameof(Account.DisplayName):
                    this.OnPropertyChanged(nameof(DisplayName));
                    break;
                case nameof(Account.ExpirationDate):
                    this.OnPropertyChanged(nameof(ExpirationDate));
                    break;
                case nameof(Account.Id):
                    this.OnPropertyChanged(nameof(AccountId));
                    break;
                case nameof(Account.LogoId):
                    this.OnPropertyChanged(nameof(LogoId));
                    break;
                case nameof(Account.Name):
                    this.OnPropertyChanged(nameof(AccountName));
                    break;
                case nameof(Account.Nickname):
                    this.OnPropertyChanged(nameof(AccountNickname));
                    break;
                // AccountNumber and Number both read account.Number, so both are raised.
                case nameof(Account.Number):
                    this.OnPropertyChanged(nameof(AccountNumber));
                    this.OnPropertyChanged(nameof(Number));
                    break;
                case nameof(Account.RecordId):
                    this.OnPropertyChanged(nameof(RecordId));
                    break;
                // One Status value drives four flags, so all four are raised together.
                case nameof(Account.Status):
                    this.OnPropertyChanged(nameof(Expired));
                    this.OnPropertyChanged(nameof(Invalid));
                    this.OnPropertyChanged(nameof(Partial));
                    this.OnPropertyChanged(nameof(Renamed));
                    break;
                case nameof(Account.Subtype):
                    this.OnPropertyChanged(nameof(AccountSubtype));
                    break;
                // SyncStatus likewise backs five flags, and all five are raised.
                case nameof(Account.SyncStatus):
                    this.OnPropertyChanged(nameof(BalanceAvailable));
                    this.OnPropertyChanged(nameof(Locked));
                    this.OnPropertyChanged(nameof(Outage));
                    this.OnPropertyChanged(nameof(ProofsInvalid));
                    this.OnPropertyChanged(nameof(ProofsMissing));
                    break;
                case nameof(Account.TermsAccepted):
                    this.OnPropertyChanged(nameof(TermsAccepted));
                    break;
                case nameof(Account.Type):
                    this.OnPropertyChanged(nameof(AccountType));
                    break;
            }
        }

        /// <summary>
        /// Forwards only the three biller properties that feed the biller fallbacks of DisplayName,
        /// LogoId and RecordId.
        /// </summary>
        void OnBillerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Biller.DisplayName):
                    this.OnPropertyChanged(nameof(DisplayName));
                    break;
                case nameof(Biller.LogoId):
                    this.OnPropertyChanged(nameof(LogoId));
                    break;
                case nameof(Biller.RecordId):
                    this.OnPropertyChanged(nameof(RecordId));
                    break;
            }
        }
    }
}
