/*
 * Classifies HTTP failures. No values are written out, so members number from zero in declaration
 * order and Error is the default; reordering changes every number.
 */
namespace Prism.Http {
	public enum HttpExceptionStatus {
		Error,
		NetworkUnavailable,
		ResourceNotFound,
		RequestCanceled,
		SecureChannelFailure,
		Timeout
	}
}
