/*
 * Carries the free-text query for a search of help topics.
 */
namespace Prism.Models.Requests {
	public class SearchHelpTopicsRequest {
		public string Query {
			get;
			set;
		}
	}


}
