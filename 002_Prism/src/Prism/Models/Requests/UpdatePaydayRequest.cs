/*
 * Updates a payday's amount and nickname; a null Amount leaves it unset.
 */
namespace Prism.Models.Requests {
	public class UpdatePaydayRequest {
		public decimal? Amount {
			get;
			set;
		}
		public string Nickname {
			get;
			set;
		}
	}
}
