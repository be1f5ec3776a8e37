/*
 * Declares merging another T into the current instance, with the outcome reported as a bool.
 */
namespace Prism {

	public interface IMergeable<T> {
		bool Merge(T other);
	}
}
