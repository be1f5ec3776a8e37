/*
 * Week-count interval where each value equals its number of weeks, OneWeek = 1 to ThreeWeeks = 3;
 * None = 0 is unset.
 */
namespace Prism.Models {

	public enum ManualBillerInterval {
		None = 0,
		OneWeek = 1,
		TwoWeeks = 2,
		ThreeWeeks = 3
	}

}
