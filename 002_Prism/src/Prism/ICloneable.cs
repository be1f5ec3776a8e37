/*
 * Generic clone contract that returns T directly, so callers need no cast from object.
 */
namespace Prism {

	public interface ICloneable<T> {
		T Clone();
	}
}
