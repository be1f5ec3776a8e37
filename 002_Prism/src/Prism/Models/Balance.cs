/*
 * Models one balance of an account: names, routing and type, nullable Available, Outstanding and
 * Credit amounts, sync and update times, and three lists of balance points. Setters raise a
 * notification only on a real change, and Name and Nickname also notify DisplayName, which prefers
 * the nickname. Merge first replaces any point list that differs from the update's, then copies
 * every scalar property under a tracker, and Clone is Merge into a fresh instance. Static helpers
 * grade how old a sync time is and shorten a numeric name to its last four digits.
 */
using Prism.Models.Core;
using System;
using System.Collections.ObjectModel;

namespace Prism.Models {
	public class Balance : Model, IComparable<Balance>, IEquatable<Balance>, IMergeable<Balance>, ICloneable<Balance> {
		private string id;
		private string name;
		private bool nameUnverified;
		private string nickname;
		private string suffix;
		private string routing;
		private BalanceType type;
		private decimal? available;
		private decimal? outstanding;
		private decimal? credit;
		private DateTime synced;
		private DateTime updated;
		private ObservableCollection<BalancePoint> availablePoints;
		private ObservableCollection<BalancePoint> creditPoints;
		private ObservableCollection<BalancePoint> outstandingPoints;
		private bool deleted;
		private string subServiceId;

		//
		// Constructors
		//

		public Balance() {
		}

		//
		// Public Properties
		//

		public string Id {
			get { return id; }
			set {
				if (id != value) {
					id = value;
					OnPropertyChanged("Id");
				}
			}
		}

		/// <summary>
		/// A null or empty nickname falls back to Name.
		/// </summary>
		public string DisplayName {
			get {
				if (!string.IsNullOrEmpty(Nickname)) {
					return Nickname;
				}
				return Name;
			}
		}

		public string Name {
			get { return name; }
			set {
				if (name != value) {
					name = value;
					OnPropertyChanged("Name");
					// DisplayName is computed, so both name setters raise its notification as
					// well.
					OnPropertyChanged("DisplayName");
				}
			}
		}

		public bool NameUnverified {
			get { return nameUnverified; }
			set {
				if (nameUnverified != value) {
					nameUnverified = value;
					OnPropertyChanged("NameUnverified");
				}
			}
		}

		public string Nickname {
			get { return nickname; }
			set {
				if (nickname != value) {
					nickname = value;
					OnPropertyChanged("Nickname");
					OnPropertyChanged("DisplayName");
				}
			}
		}

		public string Suffix {
			get { return suffix; }
			set {
				if (suffix != value) {
					suffix = value;
					OnPropertyChanged("Suffix");
				}
			}
		}

		public string Routing {
			get { return routing; }
			set {
				if (routing != value) {
					routing = value;
					OnPropertyChanged("Routing");
				}
			}
		}

		public BalanceType Type {
			get { return type; }
			set {
				if (type != value) {
					type = value;
					OnPropertyChanged("Type");
				}
			}
		}

		public decimal? Available {
			get { return available; }
			set {
				if (available != value) {
					available = value;
					OnPropertyChanged("Available");
				}
			}
		}

		public decimal? Outstanding {
			get { return outstanding; }
			set {
				if (outstanding != value) {
					outstanding = value;
					OnPropertyChanged("Outstanding");
				}
			}
		}

		public decimal? Credit {
			get { return credit; }
			set {
				if (credit != value) {
					credit = value;
					OnPropertyChanged("Credit");
				}
			}
		}

		public DateTime Synced {
			get { return synced; }
			set {
				if (synced != value) {
					synced = value;
					OnPropertyChanged("Synced");
				}
			}
		}

		public DateTime Updated {
			get { return updated; }
			set {
				if (updated != value) {
					updated = value;
					OnPropertyChanged("Updated");
				}
			}
		}

		/// <summary>
		/// Each point list is created empty on first read, so the property never returns null; its
		/// setter raises no notification.
		/// </summary>
		public ObservableCollection<BalancePoint> AvailablePoints {
			get {
				if (availablePoints == null) {
					availablePoints = new ObservableCollection<BalancePoint>();
				}
				return availablePoints;
			}
			set {
				availablePoints = value;
			}
		}

		public ObservableCollection<BalancePoint> CreditPoints {
			get {
				if (creditPoints == null) {
					creditPoints = new ObservableCollection<BalancePoint>();
				}
				return creditPoints;
			}
			set {
				creditPoints = value;
			}
		}

		public ObservableCollection<BalancePoint> OutstandingPoints {
			get {
				if (outstandingPoints == null) {
					outstandingPoints = new ObservableCollection<BalancePoint>();
				}
				return outstandingPoints;
			}
			set {
				outstandingPoints = value;
			}
		}

		public bool Deleted {
			get { return deleted; }
			set {
				if (deleted != value) {
					deleted = value;
					OnPropertyChanged("Deleted");
				}
			}
		}

		public string SubServiceId {
			get { return subServiceId; }
			set {
				if (subServiceId != value) {
					subServiceId = value;
					OnPropertyChanged("SubServiceId");
				}
			}
		}

		/// <summary>
		/// Gets the balance age.
		/// </summary>
		/// <returns>The balance age.</returns>
		/// <param name="thresholds">Thresholds.</param>
		/// <param name="synced">Synced.</param>
		public static BalanceAge GetBalanceAge(SyncThresholds thresholds, DateTime? synced) {
			// A null synced time becomes DateTime.MinValue here, so both null and MinValue count
			// as Fresh and synced.Value below cannot fail.
			if (synced.GetValueOrDefault() == DateTime.MinValue) {
				return BalanceAge.Fresh;
			}
			var dateTime = synced.Value.ToDisplayTime();
			var difference = DateTime.Now - dateTime;
			// Thresholds are tried from High down, so the largest one passed wins. Example: with
			// Low 6, Medium 24 and High 48 hours, a sync 30 hours old fails High, passes Medium
			// and returns Medium, while one 2 hours old passes none and is Fresh.
			if (difference.TotalHours >= thresholds.High) {
				return BalanceAge.High;
			}
			else if (difference.TotalHours >= thresholds.Medium) {
				return BalanceAge.Medium;
			}
			else if (difference.TotalHours >= thresholds.Low) {
				return BalanceAge.Low;
			}
			return BalanceAge.Fresh;
		}

		/// <summary>
		/// Get the last 4 digits of a numeric balance name.
		/// </summary>
		/// <returns>The short numeric balance name.</returns>
		/// <param name="balanceName">Balance name.</param>
		public static string GetShortNumericBalanceName(string balanceName) {
			if (string.IsNullOrEmpty(balanceName)) {
				return string.Empty;
			}
			var length = balanceName.Length;
			// Only the last four characters are checked. Examples: "1234" returns "1234",
			// "Checking 5678" returns "*5678", and "12A4" or "123" return empty. int.TryParse with
			// default style also accepts a leading sign or spaces, so a tail such as "-123" passes
			// too.
			if (length >= 4) {
				var suffix = balanceName.Substring(length - 4);
				if (int.TryParse(suffix, out var accountNumber)) {
					if (length == 4) {
						return suffix;
					}
					return "*" + suffix;
				}
			}
			return string.Empty;
		}

		public ObservableCollection<BalancePoint> GetPoints() {
			// Available points win whenever an available amount exists, outstanding points are
			// used otherwise, and with neither set a new empty list is returned without being
			// stored on the balance.
			if (available != null) {
				return availablePoints;
			}
			else if (outstanding != null) {
				return outstandingPoints;
			}
			return new ObservableCollection<BalancePoint>();
		}

		//
		// Public Methods
		//

		public bool Equals(Balance other) {
			if (other == null) {
				return false;
			}
			return string.Equals(Id, other.Id);
		}

		public int CompareTo(Balance other) {
			if (other == null) {
				return 1;
			}
			// Orders by display name first; the Id settles the order only when display names are
			// equal.
			if (DisplayName != other.DisplayName) {
				return DisplayName.CompareToIgnoreArticle(other.DisplayName);
			}
			return Id.CompareTo(other.Id);
		}

		public Balance Clone() {
			Balance clone = new Balance();
			// The clone keeps its own point collections, refilled from the source's lists by the
			// private Merge.
			clone.Merge(this);
			return clone;
		}

		public bool Merge(Balance update) {
			bool changed = false;
			// Point lists are merged before the tracker opens, so their changes count through the
			// private Merge's result and are combined into changed here.
			if (Merge(AvailablePoints, update.AvailablePoints)) {
				changed = true;
			}
			if (Merge(CreditPoints, update.CreditPoints)) {
				changed = true;
			}
			if (Merge(OutstandingPoints, update.OutstandingPoints)) {
				changed = true;
			}
			using (var tracker = GetTracker()) {
				Id = update.Id;
				Name = update.Name;
				NameUnverified = update.NameUnverified;
				Nickname = update.Nickname;
				Suffix = update.Suffix;
				Routing = update.Routing;
				Type = update.Type;
				Available = update.Available;
				Outstanding = update.Outstanding;
				Credit = update.Credit;
				Synced = update.Synced;
				Updated = update.Updated;
				Deleted = update.Deleted;
				SubServiceId = update.SubServiceId;
				changed |= tracker.ChangeCount > 0;
			}
			return changed;
		}

		//
		// Private Methods
		//

		private bool Merge(ObservableCollection<BalancePoint> collection1, ObservableCollection<BalancePoint> collection2) {
			// Lists differ if their lengths differ, otherwise at the first index whose points are
			// not Equal. Example: [a, b] against [a, c] differs at index 1, so the target is
			// cleared, refilled with a and c, and true is returned; equal lists are left untouched
			// and false is returned.
			bool changed = collection1.Count != collection2.Count;
			if (!changed) {
				for (int i = 0, n = collection1.Count; i < n; i += 1) {
					var point1 = collection1[i];
					var point2 = collection2[i];
					if (!point1.Equals(point2)) {
						changed = true;
						break;
					}
				}
			}
			if (changed) {
				collection1.Clear();
				collection1.AddRange(collection2);
			}
			return changed;
		}
	}
}
