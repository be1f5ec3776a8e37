/*
 * Who owns an account; the zero-valued None is what an unassigned field holds.
 */
namespace Prism.Models {

	public enum AccountOwnerType {
		None = 0,
		Personal = 1,
		Joint = 2,
		Business = 3
	}

}
