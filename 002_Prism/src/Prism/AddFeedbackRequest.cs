/*
 * Carries the feedback type and the free-text description that a user submits.
 */
namespace Prism
{
    public class AddFeedbackRequest
    {
        public FeedbackType Type { get; set; }
        public string Description { get; set; }
    }
}
