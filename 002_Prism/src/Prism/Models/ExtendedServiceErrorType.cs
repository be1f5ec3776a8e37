/*
 * Extra detail for a service error; None = 0 when no detail applies.
 */
namespace Prism.Models {
	public enum ExtendedServiceErrorType {
		None = 0,
		ProfileNeeded = 1,
		ServiceDuplicates = 2,
		InvalidName = 3,
		InvalidZip = 4
	}
}
