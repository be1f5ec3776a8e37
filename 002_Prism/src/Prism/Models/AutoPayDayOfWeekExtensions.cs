/*
 * Converts between the autopay day-of-week enum and System.DayOfWeek by matching each named day,
 * not its numeric value, so the two enums need not number their members alike. For all seven days
 * the two conversions undo each other.
 */
using System;

namespace Prism.Models {
	public static class AutoPayDayOfWeekExtensions {
		//
		// Public Methods
		//

		public static DayOfWeek ToDayOfWeek(this AutoPayDayOfWeek dayOfWeek) {
			// Any value outside the seven named days, such as an integer cast into the enum,
			// throws ArgumentOutOfRangeException.
			switch (dayOfWeek) {
				case AutoPayDayOfWeek.Monday:
					return DayOfWeek.Monday;
				case AutoPayDayOfWeek.Tuesday:
					return DayOfWeek.Tuesday;
				case AutoPayDayOfWeek.Wednesday:
					return DayOfWeek.Wednesday;
				case AutoPayDayOfWeek.Thursday:
					return DayOfWeek.Thursday;
				case AutoPayDayOfWeek.Friday:
					return DayOfWeek.Friday;
				case AutoPayDayOfWeek.Saturday:
					return DayOfWeek.Saturday;
				case AutoPayDayOfWeek.Sunday:
					return DayOfWeek.Sunday;
				default:
					throw new ArgumentOutOfRangeException("dayOfWeek");
			}
		}

		/// <summary>
		/// Round trip example: Sunday converted to the autopay enum and back gives Sunday again.
		/// </summary>
		public static AutoPayDayOfWeek ToAutoPayDayOfWeek(this DayOfWeek dayOfWeek) {
			switch (dayOfWeek) {
				case DayOfWeek.Monday:
					return AutoPayDayOfWeek.Monday;
				case DayOfWeek.Tuesday:
					return AutoPayDayOfWeek.Tuesday;
				case DayOfWeek.Wednesday:
					return AutoPayDayOfWeek.Wednesday;
				case DayOfWeek.Thursday:
					return AutoPayDayOfWeek.Thursday;
				case DayOfWeek.Friday:
					return AutoPayDayOfWeek.Friday;
				case DayOfWeek.Saturday:
					return AutoPayDayOfWeek.Saturday;
				case DayOfWeek.Sunday:
					return AutoPayDayOfWeek.Sunday;
				default:
					throw new ArgumentOutOfRangeException("dayOfWeek");
			}
		}
	}
}
