/*
 * Holds a map from string keys to byte arrays, created empty on first read, and copies it from
 * another instance for Merge and Clone.
 */
using Prism.Models.Core;
using System.Collections.Generic;

namespace Prism.Models {
	public sealed class AccountSecurityCodes : Model, ICloneable<AccountSecurityCodes> {
		private Dictionary<string, byte[]> codes;

		public Dictionary<string, byte[]> Codes {
			get {
				if (codes == null) {
					codes = new Dictionary<string, byte[]>();
				}
				return codes;
			}
			set {
				if (codes != value) {
					codes = value;
					OnPropertyChanged("Codes");
				}
			}
		}

		public AccountSecurityCodes Clone() {
			AccountSecurityCodes clone = new AccountSecurityCodes();
			clone.Merge(this);
			return clone;
		}

		public bool Merge(AccountSecurityCodes update) {
			using (var tracker = GetTracker()) {
				// Assigns the update's dictionary object, not a copy of its entries, so a clone
				// shares one map with its source.
				Codes = update.Codes;
				return tracker.ChangeCount > 0;
			}
		}
	}
}
