/*
 * Severity of an alert. Numbers do not follow severity, since Informational = 4 comes after Error
 * = 3, so don't compare them numerically.
 */
namespace Prism.Models {

	public enum AlertLevel {
		None = 0,
		Good = 1,
		Warning = 2,
		Error = 3,
		Informational = 4
	}

}
