/*
 * Logo variant to use; Default = 0 is what an unset field holds.
 */
namespace Prism.Models {

	public enum LogoStyle {
		Default = 0,
		Light = 1
	}
}
