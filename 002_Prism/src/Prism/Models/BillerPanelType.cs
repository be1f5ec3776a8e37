/*
 * Whether a biller panel is linked; Unlinked = 0 is the default value.
 */
namespace Prism.Models {
	public enum BillerPanelType {
		Unlinked = 0,
		Linked = 1
	}
}
