/*
 * Icon for a message action; None = 0 is the unset default.
 */
namespace Prism.Models {

	public enum MessageActionIcon {
		None = 0,
		Info = 1,
		Star = 2,
		Share = 3,
		Attachment = 4
	}

}
