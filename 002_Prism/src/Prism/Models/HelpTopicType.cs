/*
 * Kind of help topic; None = 0 is the default for unset values.
 */
namespace Prism.Models {
	public enum HelpTopicType {
		None = 0,
		GetStarted = 1,
		CommonQuestions = 2,
		NewFeatures = 3,
		KnownIssues = 4,
		About = 5,
		InApp = 6,
		Other = 7,
		AskPrism = 8
	}
}
