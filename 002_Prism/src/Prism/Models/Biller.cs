/*
 * Holds one biller's data as a change-notifying model, with its accounts and balances kept in
 * nested collections that are created on first read. Each setter raises its change event only when
 * the new value differs, and Name and Nickname also raise one for the derived DisplayName. Merge
 * copies an update into this instance and reports whether anything changed: it merges the nested
 * collections first, then assigns scalar fields inside a tracker scope. Clone builds an empty
 * biller and merges the source into it. CompareTo supplies the ordering for sorted lists, while
 * Equals compares Id alone.
 */
using System;
using System.Linq;

using Prism.Utilities;

namespace Prism.Models
{
	public class Biller : Core.Model, IComparable<Biller>, IEquatable<Biller>, IMergeable<Biller>, ICloneable<Biller>
	{
		private string id;
		private string recordId;
		private string name;
		private string nickname;
		private BillerCategory category;
		private Proof[] proofs;
		private SyncStatus syncStatus;
		/// <summary>
		/// Never exposed as null: the Accounts getter replaces a null field with an empty
		/// collection, including after the setter has assigned null.
		/// </summary>
		private BillerAccountCollection accounts;
		private DateTime created;
		private DateTime? synced;
		private bool isDocumentSyncingEnabled;
		private DateTime? documentSynced;
		private DateTime updated;
		private bool isDeleted;
		private string notice;
		private string migratedRecordId;
		private string latestDocumentId;
		private bool isArchived;
		private string primaryColor;
		private bool isManualBillerSuggested;
		private string manualBillerId;
		private string logoId;
		private BalanceCollection balances;

		public Biller()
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

		public string RecordId
		{
			get => this.recordId;
			set
			{
				if (this.recordId != value)
				{
					this.recordId = value;
					this.OnPropertyChanged(nameof(this.RecordId));
				}
			}
		}

		public string LogoId
		{
			get => this.logoId;
			set
			{
				if (this.logoId != value)
				{
					this.logoId = value;
					this.OnPropertyChanged(nameof(this.LogoId));
				}
			}
		}

		/// <summary>
		/// The balances the biller reports for its accounts; created lazily like Accounts.
		/// </summary>
		public BalanceCollection Balances
		{
			get
			{
				if (this.balances == null)
				{
					this.balances = new BalanceCollection();
				}

				return this.balances;
			}
			set
			{
				if (this.balances != value)
				{
					this.balances = value;
					this.OnPropertyChanged(nameof(this.Balances));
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
		/// Nickname wins when it has any non-whitespace character; otherwise Name is returned, so a
		/// nickname of "  " shows Name, and the result is null when both are null.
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

		public BillerCategory Category
		{
			get => this.category;
			set
			{
				if (this.category != value)
				{
					this.category = value;
					this.OnPropertyChanged(nameof(this.Category));
				}
			}
		}

		/// <summary>
		/// The setter compares array references, so assigning a new array with the same elements
		/// still counts as a change and raises the event.
		/// </summary>
		public Proof[] Proofs
		{
			get => this.proofs;
			set
			{
				if (this.proofs != value)
				{
					this.proofs = value;
					this.OnPropertyChanged(nameof(this.Proofs));
				}
			}
		}

		public SyncStatus SyncStatus
		{
			get => this.syncStatus;
			set
			{
				if (this.syncStatus != value)
				{
					this.syncStatus = value;
					this.OnPropertyChanged(nameof(this.SyncStatus));
				}
			}
		}

		public BillerAccountCollection Accounts
		{
			get
			{
				if (this.accounts == null)
				{
					this.accounts = new BillerAccountCollection();
				}

				return this.accounts;
			}
			set
			{
				if (this.accounts != value)
				{
					this.accounts = value;
					this.OnPropertyChanged(nameof(this.Accounts));
				}
			}
		}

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

		public DateTime? Synced
		{
			get => this.synced;
			set
			{
				if (this.synced != value)
				{
					this.synced = value;
					this.OnPropertyChanged(nameof(this.Synced));
				}
			}
		}

		public bool IsDocumentSyncingEnabled
		{
			get => this.isDocumentSyncingEnabled;
			set
			{
				if (this.isDocumentSyncingEnabled != value)
				{
					this.isDocumentSyncingEnabled = value;
					this.OnPropertyChanged(nameof(this.IsDocumentSyncingEnabled));
				}
			}
		}

		public DateTime? DocumentSynced
		{
			get => this.documentSynced;
			set
			{
				if (this.documentSynced != value)
				{
					this.documentSynced = value;
					this.OnPropertyChanged(nameof(this.DocumentSynced));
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

		public bool IsArchived
		{
			get => this.isArchived;
			set
			{
				if (this.isArchived != value)
				{
					this.isArchived = value;
					this.OnPropertyChanged(nameof(this.IsArchived));
				}
			}
		}

		public string PrimaryColor
		{
			get => this.primaryColor;
			set
			{
				if (this.primaryColor != value)
				{
					this.primaryColor = value;
					this.OnPropertyChanged(nameof(this.PrimaryColor));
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

		public bool Deleted
		{
			get => this.isDeleted;
			set
			{
				if (this.isDeleted != value)
				{
					this.isDeleted = value;
					this.OnPropertyChanged(nameof(this.Deleted));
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

		public string MigratedRecordId
		{
			get => this.migratedRecordId;
			set
			{
				if (this.migratedRecordId != value)
				{
					this.migratedRecordId = value;
					this.OnPropertyChanged(nameof(this.MigratedRecordId));
				}
			}
		}

		public string ManualBillerId
		{
			get => this.manualBillerId;
			set
			{
				if (this.manualBillerId != value)
				{
					this.manualBillerId = value;
					this.OnPropertyChanged(nameof(this.ManualBillerId));
				}
			}
		}

		public bool IsManualBillerSuggested
		{
			get => this.isManualBillerSuggested;
			set
			{
				if (this.isManualBillerSuggested != value)
				{
					this.isManualBillerSuggested = value;
					this.OnPropertyChanged(nameof(this.IsManualBillerSuggested));
				}
			}
		}

		/// <summary>
		/// True only for the Syncing and SyncingProofsVerified states; every other SyncStatus value
		/// counts as not syncing.
		/// </summary>
		public bool GetIsSyncInProgress()
		{
			if (this.SyncStatus == SyncStatus.Syncing || this.SyncStatus == SyncStatus.SyncingProofsVerified)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reading Accounts creates the collection if needed, so the result is null only when no
		/// account's Id equals id under ordinal string comparison.
		/// </summary>
		public BillerAccount GetBillerAccountById(string id)
		{
			if (this.Accounts != null)
			{
				return this.Accounts.FirstOrDefault(a => a.Id == id);
			}

			return null;
		}

		/// <summary>
		/// Orders non-deleted billers before deleted ones, then by DisplayName through
		/// CompareToIgnoreArticle, then by Id as a tie-break; any non-null biller sorts after null.
		/// </summary>
		public int CompareTo(Biller other)
		{
			if (other == null)
			{
				return 1;
			}

			// Biller won't show delete label so let's handle it this way
			if (this.Deleted != other.Deleted)
			{
				// Deleted billers sort last: a deleted this against a live other returns 1, and
				// the reverse returns -1.
				if (this.Deleted) return 1;
				else return -1;
			}

			if (this.DisplayName != other.DisplayName)
			{
				return this.DisplayName.CompareToIgnoreArticle(other.DisplayName);
			}

			// Reached only when both DisplayName values are equal, so two billers named "Water"
			// order by Id, e.g. "a1" before "b2"; this throws NullReferenceException if this Id is
			// null.
			return this.Id.CompareTo(other.Id);
		}

		public bool Equals(Biller other)
		{
			if (other == null)
			{
				return false;
			}

			// Identity is Id alone; two billers with the same Id but different fields are equal.
			return String.Equals(this.Id, other.Id);
		}

		/// <summary>
		/// The clone starts empty and receives values only through Merge, so it holds exactly what
		/// Merge copies or merges from this biller.
		/// </summary>
		public Biller Clone()
		{
			var clone = new Biller();
			clone.Merge(this);
			return clone;
		}

		/// <summary>
		/// Mutates this instance from update and returns true when a nested merge or any tracked
		/// field assignment changed something; throws ArgumentNullException for a null update.
		/// </summary>
		public bool Merge(Biller update)
		{
			if (update == null)
				throw new ArgumentNullException(nameof(update));

			var changed = false;

			// sort data

			if (this.Accounts.Merge(update.Accounts))
			{
				changed = true;
			}

			// Unlike the accounts merge, a change here also raises a Balances property event on
			// this biller.
			if (this.Balances.Merge(update.Balances))
			{
				this.OnPropertyChanged(nameof(this.Balances));
				changed = true;
			}

			// set data

			using (var tracker = this.GetTracker())
			{
				// Assignments run inside the tracker scope, and ChangeCount is read before the
				// scope closes; a field whose value already matches triggers no setter event.
				this.Id = update.Id;
				this.RecordId = update.RecordId;
				this.LogoId = update.LogoId;
				this.Name = update.Name;
				this.Nickname = update.Nickname;
				this.Category = update.Category;
				this.Proofs = update.Proofs;
				this.SyncStatus = update.SyncStatus;
				this.Created = update.Created;
				this.Synced = update.Synced;
				this.IsDocumentSyncingEnabled = update.IsDocumentSyncingEnabled;
				this.DocumentSynced = update.DocumentSynced;
				this.LatestDocumentId = update.LatestDocumentId;
				this.Updated = update.Updated;
				this.Deleted = update.Deleted;
				this.Notice = update.Notice;
				this.MigratedRecordId = update.MigratedRecordId;
				this.IsArchived = update.IsArchived;

				// Combined with OR so a change found in Accounts or Balances is kept even when no
				// scalar field differed.
				changed |= tracker.ChangeCount > 0;
			}

			return changed;
		}
	}
}
