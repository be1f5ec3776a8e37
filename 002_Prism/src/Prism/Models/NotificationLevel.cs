/*
 * Level of a notification. There is no None member, so Normal = 0 is the default.
 */
namespace Prism.Models {

	public enum NotificationLevel {
		Normal = 0,
		Warning = 1,
		Error = 2,
		Success = 3,
		Passive = 4
	}

}
