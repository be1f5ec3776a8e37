/*
 * Carries an array of proof strings for updating a biller.
 */
namespace Prism.Models.Requests {
	public class UpdateBillerRequest {
		public string[] Proofs {
			get;
			set;
		}
	}
}
