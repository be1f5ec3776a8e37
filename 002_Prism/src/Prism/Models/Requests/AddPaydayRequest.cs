/*
 * Defines a payday schedule: frequency, nickname, weekday, up to two days of the month or a
 * PaydayDayOfMonth rule, an amount and a start date. Amount may be null, and StartDate stays a
 * string.
 */
using System;

namespace Prism.Models.Requests
{
    public class AddPaydayRequest
    {
        public PaydayFrequency Frequency { get; set; }
        public string Nickname { get; set; }
        public PaydayDayOfWeek DayOfWeek { get; set; }
        public int? DayOfMonth1 { get; set; }
        public int? DayOfMonth2 { get; set; }
        public PaydayDayOfMonth DayOfMonth { get; set; }
        public decimal? Amount { get; set; }
        public string StartDate { get; set; }
    }
}
