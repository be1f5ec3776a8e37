/*
 * State of a running sync; None = 0 is the value of an unset field.
 */
namespace Prism.Models {

	public enum ActiveSyncStatus {
		None = 0,
		Update = 1,
		Completed = 2,
		Error = 3,
		TimedOut = 4
	}

}
