/*
 * Describes an automatic payment rule: the paying account, how the amount is chosen, the schedule
 * and the end condition. Nullable members such as DayOfMonth1, RuleEnabled, InitialDate and
 * EndDate read null when not supplied. CustomAmount and NumberOfPayments default to 0, and the
 * enums default to their zero value.
 */
using System;

namespace Prism.Models.Requests
{
    public class AddAutoPayRuleRequest
    {
        public AutoPayType Type { get; set; }
        public string PaymentAccountId { get; set; }
        public AutoPayAmountType AmountType { get; set; }
        public decimal CustomAmount { get; set; }
        public AutoPayDateType DateType { get; set; }
        public AutoPayDayOfWeek DayOfWeek { get; set; }
        public int? DayOfMonth1 { get; set; }
        public int? DayOfMonth2 { get; set; }
        public string DeviceSecurityCodeKey { get; set; }
        public string SecurityCode { get; set; }
        public bool? RuleEnabled { get; set; }
        public DateTime? InitialDate { get; set; }
        public int? DateInterval { get; set; }
        public AutoPayEndType EndType { get; set; }
        public int NumberOfPayments { get; set; }
        public DateTime? EndDate { get; set; }
        public bool? PayCurrentBill { get; set; }
    }
}
