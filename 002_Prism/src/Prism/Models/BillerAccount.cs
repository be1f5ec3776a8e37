/*
 * Holds one account under a biller as a change-notifying model. Amounts and dates are kept as
 * strings exactly as assigned, alongside status flags, recurring payment rules and a nested
 * balance record that is created on first read. Every setter raises its change event only when the
 * value differs, and Name and Nickname also notify the derived DisplayName. Merge folds an update
 * into this account, merging the balance record first and then assigning every other field inside
 * a tracker scope; Clone is an empty account merged from the source. CompareTo puts newer accounts
 * first, and Equals compares Id alone.
 */
using System;

using Prism.Utilities;

namespace Prism.Models
{
	public class BillerAccount : Core.Model, IComparable<BillerAccount>, IEquatable<BillerAccount>, IMergeable<BillerAccount>, ICloneable<BillerAccount>
	{
		private string id;
		private string name;
		private string nickname;
		private string billId;
		private BillStatus billStatus;
		/// <summary>
		/// Nullable, so an account may have no bill category; setting null where a value existed
		/// raises a change.
		/// </summary>
		private BillCategory? billCategory;
		/// <summary>
		/// Monetary values such as this one are stored and compared as raw strings, so "10.0" and
		/// "10.00" are different values, and a change between them raises an event.
		/// </summary>
		private string amountDue;
		private string minimumDue;
		private string pastDue;
		/// <summary>
		/// Date fields are strings too, so no parsing or date checks happen on assignment.
		/// </summary>
		private string dueDate;
		private string invoiceDate;
		private string balance;
		private string balanceAvailable;
		private string amountScheduled;
		private string scheduledDate;
		private string lastAmountPaid;
		private string lastPaidDate;
		private string paidExternalDate;
		private string skippedDate;
		private bool isHidden;
		private bool isPayable;
		private DocumentEnrollmentStatus documentEnrollmentStatus;
		private string latestDocumentId;
		private string notice;
		/// <summary>
		/// Merge assigns the update's array reference, so after any merge both accounts point to
		/// one array, and edits to its elements show in both.
		/// </summary>
		private AutoPayRule[] recurringRules;
		/// <summary>
		/// Merged field by field rather than replaced, so the account keeps its own BillerBalance
		/// instance across merges.
		/// </summary>
		private BillerBalance balanceInfo;
		private DateTime created;
		private DateTime updated;

		public BillerAccount()
		{

		}

		public string Id
		{
			get => this.id;
			set
			{
				if (this.id != value)
				{
					this.id = value;
					this.OnPropertyChanged(nameof(this.Id));
				}
			}
		}

		public string Name
		{
			get => this.name;
			set
			{
				if (this.name != value)
				{
					this.name = value;
					this.OnPropertyChanged(nameof(this.Name));
					this.OnPropertyChanged(nameof(this.DisplayName));
				}
			}
		}

		public string Nickname
		{
			get => this.nickname;
			set
			{
				if (this.nickname != value)
				{
					this.nickname = value;
					this.OnPropertyChanged(nameof(this.Nickname));
					this.OnPropertyChanged(nameof(this.DisplayName));
				}
			}
		}

		/// <summary>
		/// Returns Nickname unless it is null, empty or whitespace; otherwise returns Name, which
		/// may itself be null.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (!String.IsNullOrWhiteSpace(this.nickname))
				{
					return this.nickname;
				}

				return this.name;
			}
		}

		public string BillId
		{
			get => this.billId;
			set
			{
				if (this.billId != value)
				{
					this.billId = value;
					this.OnPropertyChanged(nameof(this.BillId));
				}
			}
		}

		public BillStatus BillStatus
		{
			get => this.billStatus;
			set
			{
				if (this.billStatus != value)
				{
					this.billStatus = value;
					this.OnPropertyChanged(nameof(this.BillStatus));
				}
			}
		}

		public BillCategory? BillCategory
		{
			get => this.billCategory;
			set
			{
				if (this.billCategory != value)
				{
					this.billCategory = value;
					this.OnPropertyChanged(nameof(this.BillCategory));
				}
			}
		}

		public string AmountDue
		{
			get => this.amountDue;
			set
			{
				if (this.amountDue != value)
				{
					this.amountDue = value;
					this.OnPropertyChanged(nameof(this.AmountDue));
				}
			}
		}

		public string MinimumDue
		{
			get => this.minimumDue;
			set
			{
				if (this.minimumDue != value)
				{
					this.minimumDue = value;
					this.OnPropertyChanged(nameof(this.MinimumDue));
				}
			}
		}

		public string PastDue
		{
			get => this.pastDue;
			set
			{
				if (this.pastDue != value)
				{
					this.pastDue = value;
					this.OnPropertyChanged(nameof(this.PastDue));
				}
			}
		}

		public string DueDate
		{
			get => this.dueDate;
			set
			{
				if (this.dueDate != value)
				{
					this.dueDate = value;
					this.OnPropertyChanged(nameof(this.DueDate));
				}
			}
		}

		public string InvoiceDate
		{
			get => this.invoiceDate;
			set
			{
				if (this.invoiceDate != value)
				{
					this.invoiceDate = value;
					this.OnPropertyChanged(nameof(this.InvoiceDate));
				}
			}
		}

		public string Balance
		{
			get => this.balance;
			set
			{
				if (this.balance != value)
				{
					this.balance = value;
					this.OnPropertyChanged(nameof(this.Balance));
				}
			}
		}

		public string BalanceAvailable
		{
			get => this.balanceAvailable;
			set
			{
				if (this.balanceAvailable != value)
				{
					this.balanceAvailable = value;
					this.OnPropertyChanged(nameof(this.BalanceAvailable));
				}
			}
		}

		public string AmountScheduled
		{
			get => this.amountScheduled;
			set
			{
				if (this.amountScheduled != value)
				{
					this.amountScheduled = value;
					this.OnPropertyChanged(nameof(this.AmountScheduled));
				}
			}
		}

		public string ScheduledDate
		{
			get => this.scheduledDate;
			set
			{
				if (this.scheduledDate != value)
				{
					this.scheduledDate = value;
					this.OnPropertyChanged(nameof(this.ScheduledDate));
				}
			}
		}

		public string LastAmountPaid
		{
			get => this.lastAmountPaid;
			set
			{
				if (this.lastAmountPaid != value)
				{
					this.lastAmountPaid = value;
					this.OnPropertyChanged(nameof(this.LastAmountPaid));
				}
			}
		}

		public string LastPaidDate
		{
			get => this.lastPaidDate;
			set
			{
				if (this.lastPaidDate != value)
				{
					this.lastPaidDate = value;
					this.OnPropertyChanged(nameof(this.LastPaidDate));
				}
			}
		}

		public string PaidExternalDate
		{
			get => this.paidExternalDate;
			set
			{
				if (this.paidExternalDate != value)
				{
					this.paidExternalDate = value;
					this.OnPropertyChanged(nameof(this.PaidExternalDate));
				}
			}
		}

		public string SkippedDate
		{
			get => this.skippedDate;
			set
			{
				if (this.skippedDate != value)
				{
					this.skippedDate = value;
					this.OnPropertyChanged(nameof(this.SkippedDate));
				}
			}
		}

		public bool IsHidden
		{
			get => this.isHidden;
			set
			{
				if (this.isHidden != value)
				{
					this.isHidden = value;
					this.OnPropertyChanged(nameof(this.IsHidden));
				}
			}
		}

		public bool IsPayable
		{
			get => this.isPayable;
			set
			{
				if (this.isPayable != value)
				{
					this.isPayable = value;
					this.OnPropertyChanged(nameof(this.IsPayable));
				}
			}
		}

		public DocumentEnrollmentStatus DocumentEnrollmentStatus
		{
			get => this.documentEnrollmentStatus;
			set
			{
				if (this.documentEnrollmentStatus != value)
				{
					this.documentEnrollmentStatus = value;
					this.OnPropertyChanged(nameof(this.DocumentEnrollmentStatus));
				}
			}
		}

		public string LatestDocumentId
		{
			get => this.latestDocumentId;
			set
			{
				if (this.latestDocumentId != value)
				{
					this.latestDocumentId = value;
					this.OnPropertyChanged(nameof(this.LatestDocumentId));
				}
			}
		}

		public string Notice
		{
			get => this.notice;
			set
			{
				if (this.notice != value)
				{
					this.notice = value;
					this.OnPropertyChanged(nameof(this.Notice));
				}
			}
		}

		public AutoPayRule[] RecurringRules
		{
			get => this.recurringRules;
			set
			{
				if (this.recurringRules != value)
				{
					this.recurringRules = value;
					this.OnPropertyChanged(nameof(this.RecurringRules));
				}
			}
		}

		/// <summary>
		/// Never returns null: a missing record is replaced with a fresh BillerBalance on read, and
		/// Merge relies on this for both accounts.
		/// </summary>
		public BillerBalance BalanceInfo
		{
			get
			{
				if (this.balanceInfo == null)
				{

					this.balanceInfo = new BillerBalance();
				}

				return this.balanceInfo;
			}
			set
			{
				if (this.balanceInfo != value)
				{
					this.balanceInfo = value;
					this.OnPropertyChanged(nameof(this.BalanceInfo));
				}
			}
		}

		/// <summary>
		/// Backed by a field declared just below this property; Merge copies it like the other
		/// flags.
		/// </summary>
		public bool PaidNotificationsDisabled
		{
			get => this.paidNotificationsDisabled;
			set
			{
				if (this.paidNotificationsDisabled != value)
				{
					this.paidNotificationsDisabled = value;
					this.OnPropertyChanged(nameof(this.PaidNotificationsDisabled));
				}
			}
		}

		private bool paidNotificationsDisabled;

		public DateTime Created
		{
			get => this.created;
			set
			{
				if (this.created != value)
				{
					this.created = value;
					this.OnPropertyChanged(nameof(this.Created));
				}
			}
		}

		public DateTime Updated
		{
			get => this.updated;
			set
			{
				if (this.updated != value)
				{
					this.updated = value;
					this.OnPropertyChanged(nameof(this.Updated));
				}
			}
		}

		/// <summary>
		/// A later Created value gives a negative result, so newer accounts sort first; equal
		/// Created values compare as 0 regardless of Id, and a null other returns 1.
		/// </summary>
		public int CompareTo(BillerAccount other)
		{
			if (other == null)
			{
				return 1;
			}

			// insert at front
			return -this.Created.CompareTo(other.Created);
		}

		/// <summary>
		/// Identity is Id alone under ordinal comparison, so two null Ids count as equal while all
		/// other fields are ignored.
		/// </summary>
		public bool Equals(BillerAccount other)
		{
			if (other == null)
			{
				return false;
			}

			return String.Equals(this.Id, other.Id);
		}

		/// <summary>
		/// Clone goes through Merge, so a clone ends up sharing the source RecurringRules instance
		/// and holds its own BalanceInfo.
		/// </summary>
		public BillerAccount Clone()
		{
			var clone = new BillerAccount();
			clone.Merge(this);
			return clone;
		}

		/// <summary>
		/// Copies update into this account and returns true if the balance record or any tracked
		/// field changed; throws ArgumentNullException on null.
		/// </summary>
		public bool Merge(BillerAccount update)
		{
			if (update == null)
				throw new ArgumentNullException(nameof(update));

			// The balance merge runs outside the tracker, so its result is captured here and no
			// BalanceInfo event is raised on this account; the nested record raises its own field
			// events.
			var changed = false;

			// sort data

			if (this.BalanceInfo.Merge(update.BalanceInfo))
			{
				changed = true;
			}

			// set data

			using (var tracker = this.GetTracker())
			{
				// All remaining fields, including RecurringRules by reference, are assigned inside
				// the tracker scope; setters whose value already matches raise nothing.
				this.Id = update.Id;
				// Each assignment raises its events immediately, so listeners see fields change in
				// this order and may observe a partly updated account mid-merge.
				this.Name = update.Name;
				this.Nickname = update.Nickname;
				this.Created = update.Created;
				this.AmountDue = update.AmountDue;
				this.AmountScheduled = update.AmountScheduled;
				this.Balance = update.Balance;
				this.BalanceAvailable = update.BalanceAvailable;
				this.BillCategory = update.BillCategory;
				this.BillId = update.BillId;
				this.BillStatus = update.BillStatus;
				this.DueDate = update.DueDate;
				this.InvoiceDate = update.InvoiceDate;
				this.LastAmountPaid = update.LastAmountPaid;
				this.LastPaidDate = update.LastPaidDate;
				this.MinimumDue = update.MinimumDue;
				this.ScheduledDate = update.ScheduledDate;
				this.PastDue = update.PastDue;
				this.PaidExternalDate = update.PaidExternalDate;
				this.SkippedDate = update.SkippedDate;
				this.IsHidden = update.IsHidden;
				this.IsPayable = update.IsPayable;
				this.PaidNotificationsDisabled = update.PaidNotificationsDisabled;
				this.DocumentEnrollmentStatus = update.DocumentEnrollmentStatus;
				this.LatestDocumentId = update.LatestDocumentId;
				this.RecurringRules = update.RecurringRules;
				this.Updated = update.Updated;
				this.Notice = update.Notice;

				// OR keeps a change already reported by the balance merge when every scalar field
				// matched.
				changed |= tracker.ChangeCount > 0;
			}

			return changed;
		}

	}
}
