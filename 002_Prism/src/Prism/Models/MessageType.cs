/*
 * Kind of conversation message, from system and support messages to voice and screenshots; None =
 * 0 is unset.
 */
namespace Prism.Models {
	public enum MessageType  {
		None = 0,
		Text = 1,
		System = 2,
		Support = 3,
		Feedback = 4,
		User = 5,
		Note = 6,
		MissingService = 7,
		Automated = 8,
		Voice = 9,
		UserText = 10,
		Screenshot = 11
	}
}
