/*
 * Repeat schedule of a manually added biller, Weekly through Yearly or OneTime; None = 0 is unset.
 * UpdateManualBillerRequest sends frequency as a string, not as this enum.
 */
namespace Prism.Models {

	public enum ManualBillerFrequency {
		None = 0,
		Weekly = 1,
		Biweekly = 2,
		Monthly = 3,
		Bimonthly = 4,
		Quarterly = 5,
		Semiyearly = 6,
		Yearly = 7,
		OneTime = 8
	}

}
