/*
 * Enumerates the kinds of feedback a user can send; None = 0 is the value an unset field holds.
 */
namespace Prism {

	public enum FeedbackType {
		None = 0,
		Suggestion = 1,
		Problem = 2,
		MissingService = 3,
		Other = 4,
		Reply = 5
	}
}
