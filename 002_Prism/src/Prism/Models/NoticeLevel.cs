/*
 * Notice severity. It has the same names as AlertLevel but other numbers: Good is 2 here and 1
 * there.
 */
namespace Prism.Models {

	public enum NoticeLevel {
		None = 0,
		Informational = 1,
		Good = 2,
		Warning = 3,
		Error = 4
	}

}
