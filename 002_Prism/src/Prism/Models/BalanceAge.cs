/*
 * Staleness buckets for a balance, from Fresh up to High; None = 0 is unset.
 */
namespace Prism.Models {

	public enum BalanceAge {
		None = 0,
		Fresh = 1,
		Low = 2,
		Medium = 3,
		High = 4
	}

}
