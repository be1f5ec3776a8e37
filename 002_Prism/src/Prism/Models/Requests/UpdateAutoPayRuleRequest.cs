/*
 * Settings for an autopay rule: the payment account, which amount to pay, the schedule, and how
 * the series ends.
 */
using System;

namespace Prism.Models.Requests {

	public class UpdateAutoPayRuleRequest {
		public AutoPayType Type {
			get;
			set;
		}
		public string PaymentAccountId {
			get;
			set;
		}
		public AutoPayAmountType AmountType {
			get;
			set;
		}
		/// <summary>
		/// Not nullable, so it reads 0 unless set; it sits next to AmountType, which has an Other
		/// member.
		/// </summary>
		public decimal CustomAmount {
			get;
			set;
		}
		public AutoPayDateType DateType {
			get;
			set;
		}
		/// <summary>
		/// Uses AutoPayDayOfWeek, where Monday is 1 and 0 is None, not the numbering of
		/// System.DayOfWeek.
		/// </summary>
		public AutoPayDayOfWeek DayOfWeek {
			get;
			set;
		}
		/// <summary>
		/// The two nullable day-of-month fields can each be left null; both exist alongside the
		/// Semimonthly date type.
		/// </summary>
		public int? DayOfMonth1 {
			get;
			set;
		}
		public int? DayOfMonth2 {
			get;
			set;
		}
		public string DeviceSecurityCodeKey {
			get;
			set;
		}
		public string SecurityCode {
			get;
			set;
		}
		public bool? RuleEnabled {
			get;
			set;
		}
		public DateTime? InitialDate {
			get;
			set;
		}
		public int? DateInterval {
			get;
			set;
		}
		public AutoPayEndType EndType {
			get;
			set;
		}
		/// <summary>
		/// Not nullable, so it reads 0 when unset, just as EndType reads None = 0 by default.
		/// </summary>
		public int NumberOfPayments {
			get;
			set;
		}
		public DateTime? EndDate {
			get;
			set;
		}
		public bool? PayCurrentBill {
			get;
			set;
		}
	}
}
