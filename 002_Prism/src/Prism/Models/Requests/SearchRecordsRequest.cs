/*
 * Record search by text with an optional BillerCategory. Category is nullable, so it can be left
 * out.
 */
namespace Prism.Models.Requests {
	public class SearchRecordsRequest {
		public string Query {
			get;
			set;
		}
		public BillerCategory? Category {
			get;
			set;
		}
	}

}
