/*
 * Profile fields a user can update: full and preferred name, address, email and birth year.
 */
namespace Prism.Models.Requests {
	public class UpdateUserProfileRequest {

		public string Address1 {
			get;
			set;
		}

		public string Address2 {
			get;
			set;
		}

		/// <summary>
		/// BirthYear is an int?, so a missing year stays null instead of reading 0.
		/// </summary>
		public int? BirthYear {
			get;
			set;
		}

		public string City {
			get;
			set;
		}

		public string Name {
			get;
			set;
		}

		public string PreferredName {
			get;
			set;
		}

		public string State {
			get;
			set;
		}

		public string ZipCode {
			get;
			set;
		}
		public string EmailAddress {
			get;
			set;
		}
	}
}
