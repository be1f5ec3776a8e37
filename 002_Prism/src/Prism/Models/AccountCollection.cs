using Prism.Models.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Prism.Models {
	/// <summary>
	/// Sorted, observable list of accounts whose reads, lookups, clones and merges are serialized
	/// on a private lock; it also raises UnreadCount changes as items come, go or flip their Read
	/// flag.
	/// </summary>
	public class AccountCollection : SortedObservableCollection<Account>, ICloneable<AccountCollection> {
		//
		// Private Properties
		//
		private readonly object lockObj;

		//
		// Constructor
		//

		public AccountCollection() {
			lockObj = new object();
		}

		//
		// Public Methods
		//

		public int UnreadCount {
			get {
				int count = 0;
				lock (lockObj) {
					count = this.Where(item => !item.Read).Count();
				}
				return count;
			}
		}

		/// <summary>
		/// Gets the account by identifier.
		/// </summary>
		/// <returns>The account by identifier.</returns>
		/// <param name="id">Identifier.</param>
		public Account GetById(string id) {
			Account account = null;
			lock (lockObj) {
				account = this.FirstOrDefault(a => a.Id == id);
			}
			return account;
		}

		/// <summary>
		/// Clone the collection using the Account and AccountCollecton constructor.
		/// </summary>
		/// <returns>A clone of the collection.</returns>

		public AccountCollection Clone() {
			AccountCollection collection = new AccountCollection();
			lock (lockObj) {
				foreach (Account account in this) {
					collection.Add(account.Clone());
				}
			}
			return collection;
		}

		/// <summary>
		/// Merge the specified collection into the current collection. Identical items will be merged and new items will be added.
		/// </summary>
		/// <returns>True if the collection was changed, false otherwise.</returns>
		/// <param name="other">The other collection.</param>
		public bool Merge(ICollection<Account> other) {
			bool hasChanges = false;
			lock (lockObj) {
				hasChanges = Merge(other,
				(Account a1, Account a2) => a1.Id.CompareTo(a2.Id),
				(Account a1, Account a2) => {
					int comparison = a1.Updated.CompareTo(a2.Updated);
					if (comparison != 0) {
						return comparison;
					}
					comparison = a1.BalanceSyncThresholds.CompareTo(a2.BalanceSyncThresholds);
					if (comparison != 0) {
						return comparison;
					}
					return 0;
				});
			}
			return hasChanges;
		}

		/// <summary>
		/// Invoked when the account is added to the collection.
		/// Handled the Account PropertyChanged event.
		/// </summary>
		/// <param name="item">The account.</param>
		protected override void OnItemAdded(Account item) {
			item.PropertyChanged += OnAccountPropertyChanged;
			if (!item.Read) {
				OnPropertyChanged(new PropertyChangedEventArgs("UnreadCount"));
			}
		}

		/// <summary>
		/// Invoked when the account is removed from the collection.
		/// Handled the Account PropertyChanged event.
		/// </summary>
		/// <param name="item">The account.</param>
		protected override void OnItemRemoved(Account item) {
			item.PropertyChanged -= OnAccountPropertyChanged;
			if (!item.Read) {
				OnPropertyChanged(new PropertyChangedEventArgs("UnreadCount"));
			}
		}

		private void OnAccountPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "Read") {
				OnPropertyChanged(new PropertyChangedEventArgs("UnreadCount"));
			}
		}
	}
}
