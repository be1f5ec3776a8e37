/*
 * Reports whether an autopay date type repeats: Weekly, Semimonthly and Monthly do, and every
 * other value does not.
 */
namespace Prism.Models {
	public static class AutoPayDateTypeExtensions {
		//
		// Public Methods
		//

		public static bool IsRecurring(this AutoPayDateType type) {
			switch (type) {
				case AutoPayDateType.Weekly:
				case AutoPayDateType.Semimonthly:
				case AutoPayDateType.Monthly:
					return true;
				default:
					return false;
			}
		}
	}
}
