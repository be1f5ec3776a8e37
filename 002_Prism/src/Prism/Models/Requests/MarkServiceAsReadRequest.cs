/*
 * Marks a service as read by id; SummaryRead is a plain bool and reads false unless set.
 */
namespace Prism.Models.Requests {
	public class MarkServiceAsReadRequest {
		public string ServiceId {
			get;
			set;
		}
		public bool SummaryRead {
			get;
			set;
		}
	}

}
