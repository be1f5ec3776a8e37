/*
 * Carries a full name and zip code for updating a user.
 */
namespace Prism.Models.Requests {
	public class UpdateUserRequest {

		public string FullName {
			get;
			set;
		}

		public string ZipCode {
			get;
			set;
		}
	}
}
