/*
 * Open or closed state of a biller issue; Open = 0 is the default.
 */
namespace Prism.Models {

	public enum BillerIssueStatus {
		Open = 0,
		Closed = 1
	}

}
