/*
 * Turns integers into English text. ToWord spells 0 through 10 as words, with 0 as "none", and
 * ToOrdinal appends an English ordinal suffix to the number.
 */
using System.Globalization;

namespace Prism.Models
{
	public static class Int32Extensions
	{
		public static string ToWord(this int integer)
		{
			switch (integer)
			{
				case 0: return "none";
				case 1: return "one";
				case 2: return "two";
				case 3: return "three";
				case 4: return "four";
				case 5: return "five";
				case 6: return "six";
				case 7: return "seven";
				case 8: return "eight";
				case 9: return "nine";
				case 10: return "ten";
				// Values outside 0–10, including negatives, come out as plain digits formatted
				// with the invariant culture.
				default: return integer.ToString(CultureInfo.InvariantCulture);
			}
		}

		public static string ToOrdinal(this int integer)
		{
			// 0 -> 0th
			// 1 -> 1st
			// 2 -> 2nd
			// 3 -> 3rd
			// 4 -> 4th
			// 10 -> 10th
			// 11 -> 11th
			// 12 -> 12th
			// 13 -> 13th
			// 14 -> 14th
			// 20 -> 20th
			// 21 -> 21st
			// 22 -> 22nd
			// 23 -> 23rd
			// 24 -> 24th
			// 100 -> 100th
			// 101 -> 101st
			// 1001 -> 1001st

			var mod100 = integer % 100;
			// Numbers ending in 11 through 19 take "th" whatever their last digit: 112 gives
			// mod100 12, so the result is "112th", not "112nd".
			if (mod100 > 10 && mod100 < 20)
				return integer + "th";

			var mod10 = integer % 10;
			if (mod10 == 1)
				return integer + "st";
			else if (mod10 == 2)
				return integer + "nd";
			else if (mod10 == 3)
				return integer + "rd";
			else
				return integer + "th";
		}
	}
}
