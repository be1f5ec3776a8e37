/*
 * Fields for updating a payment account: nickname, billing address, owner, bank numbers, card
 * details and a device security key.
 */
using System;

namespace Prism.Models.Requests {

	public class UpdateAccountRequest {
		public string Nickname {
			get;
			set;
		}
		public string Address1 {
			get;
			set;
		}
		public string Address2 {
			get;
			set;
		}
		public string City {
			get;
			set;
		}
		public string ZipCode {
			get;
			set;
		}
		public string State {
			get;
			set;
		}
		/// <summary>
		/// Not nullable, so an unset OwnerType reads as None = 0 rather than being absent.
		/// </summary>
		public AccountOwnerType OwnerType { 
			get;
			set;
		}
		public string AccountHoldersName {
			get;
			set;
		}
		/// <summary>
		/// Nullable override flag; null leaves it unspecified, which is not the same as false.
		/// </summary>
		public bool? AccountHoldersNameSuspiciousOverride {
			get;
			set;
		}
		public string AccountNumber {
			get;
			set;
		}
		public string RoutingNumber {
			get;
			set;
		}
		public string CardNumber {
			get;
			set;
		}
		public string CardholdersName {
			get;
			set;
		}
		public string SecurityCode {
			get;
			set;
		}
		public DateTime? ExpirationDate {
			get;
			set;
		}
		/// <summary>
		/// Unlike OwnerType, Subtype is nullable and can be omitted.
		/// </summary>
		public AccountSubtype? Subtype {
			get;
			set;
		}
		public string DeviceSecurityCodeKey {
			get;
			set;
		}
	}
}
