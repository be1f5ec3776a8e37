using System;
using System.Globalization;

namespace Prism.Models
{
	public static class DecimalExtensions
	{
		/// <summary>
		/// Shared by every formatter here so output never depends on the current thread culture.
		/// </summary>
		static NumberFormatInfo usdNumberFormat;

		static DecimalExtensions()
		{
			// Define US dollar formatting
			usdNumberFormat = new NumberFormatInfo();
			usdNumberFormat.CurrencyDecimalDigits = 2;
			usdNumberFormat.CurrencyDecimalSeparator = ".";
			usdNumberFormat.CurrencyGroupSeparator = ",";
			usdNumberFormat.CurrencyGroupSizes = new int[] { 3 };
			usdNumberFormat.CurrencySymbol = "$";
			// Pattern 1 puts the minus before the symbol, so -5 formats as "-$5.00" rather than in
			// parentheses.
			usdNumberFormat.CurrencyNegativePattern = 1;
		}

		/// <summary>
		/// Formats the value as a percentage.
		/// </summary>
		/// <returns>The percentage.</returns>
		/// <param name="d">The value to format.</param>
		public static string ToPercentage(this decimal d)
		{
			// Scaling by 10000 then rounding keeps two decimal places of percent, e.g. 0.12345 ->
			// 1234.5 -> 1234 (banker's rounding) -> 12.34%.
			d *= 10000;
			d = Math.Round(d);
			d /= 100;
			return d.ToString("G", CultureInfo.InvariantCulture) + "%";
		}
		/// <summary>
		/// Formats the value as a US currency amount.
		/// </summary>
		/// <example>$1,234.56</example>
		public static string ToCurrencyUsd(this decimal d)
		{
			return d.ToString("C", usdNumberFormat);
		}
		/// <summary>
		/// Formats the value as a US currency amount.
		/// Cents are truncated if they're equal to '.00'.
		/// </summary>
		/// <example>
		/// 1.1      => $1.10
		/// 1.01     => $1.01
		/// 1        => $1
		/// 1.005    => $1.01
		/// 1.004    => $1
		/// 1.000001 => $1
		/// </example>
		public static string ToCurrencyUsdShort(this decimal d)
		{
			var s = d.ToCurrencyUsd();
			// Only an exact ".00" after two-digit rounding is dropped, so 1.004 becomes "$1" but
			// 1.10 keeps its cents.
			if (s.EndsWith(".00"))
				s = s.Substring(0, s.Length - 3);
			return s;
		}
		/// <summary>
		/// Formats the value as a US currency amount.
		/// Cents are truncated if the value's over $100.
		/// </summary>
		/// <example>
		/// 1.1          => $1.10
		/// 1.01         => $1.01
		/// 1            => $1
		/// 1.005        => $1.01
		///	1.004        => $1
		///	100.00       => $100
		///	100.01       => $100
		///	1,234,567.89 => $1,234,568
		/// </example>
		public static string ToCurrencyUsdDollars(this decimal d)
		{
			// Exactly 100 still goes through the short form, so 100.00 shows "$100" but 100.50
			// shows "$100.50".
			if (Math.Abs(d) > 100)
				return d.ToString("C0", usdNumberFormat);
			else
				return d.ToCurrencyUsdShort();
		}
		/// <summary>
		/// Formats the value as a US currency amount.
		/// For amounts at least 10 thousand, dollar amounts are truncated to five characters, such as $10.2K,
		/// or $1.23M, or $765B.
		/// Cents are always truncated, unless the value's less than 1 thousand and the parameter showCents is true.
		/// </summary>
		/// <example>
		///     1000000 => $1M
		///  1230000.00 => $1.23M
		///    10000.00 => $10K
		///     1100.00 => $1,100
		///	     999.00 => $999
		///	  123453.00 => $123K
		///	  123453.46 => $123K
		///	 1234534.00 => $1.23M
		///	123456000.00 => $123M
		///	     999.99 => $999.99 (iff showCents is true)
		///	    9900.99 => $9,900
		/// </example>
		public static string ToCurrencyUsdTruncated(this decimal d, bool showCents = false)
		{
			return d.ToCurrencyUsdTruncated(1, showCents);
		}
		/// <summary>
		/// Formats the value as a US currency amount.
		/// For amounts at least 10 thousand and at least the parameter min, dollar amounts are truncated to five characters,
		/// such as $10.2K, or $1.23M, or $765B.
		/// Cents are always truncated, unless the value's less than 1 thousand and the parameter showCents is true.
		/// </summary>
		/// <example>
		///     1000000 => $1M
		///  1230000.00 => $1.23M
		///    10000.00 => $10K
		///     1100.00 => $1,100
		///	     999.00 => $999
		///	  123453.00 => $123K
		///	  123453.46 => $123K
		///	 1234534.00 => $1.23M
		///	123456000.00 => $123M
		///	     999.99 => $999.99 (iff showCents is true)
		///	    9900.99 => $9,900
		/// </example>
		public static string ToCurrencyUsdTruncated(this decimal d, decimal min, bool showCents = false)
		{
			decimal abs = Math.Abs(d);
			// Checks run largest unit first, so each value gets the biggest suffix it reaches; min
			// can hold a value below it in plain dollars.
			if (abs >= 1000000000 && abs >= min)
			{
				var c = ToCurrencyUsd(d / 1000000000);
				return Truncate(c) + "B";
			}
			if (abs >= 1000000 && abs >= min)
			{
				var c = ToCurrencyUsd(d / 1000000);
				return Truncate(c) + "M";
			}
			// The K suffix starts at 10000, not 1000, so 1000 to 9999 show in full, e.g. "$9,900".
			if (abs >= 10000 && abs >= min)
			{
				var c = ToCurrencyUsd(d / 1000);
				return Truncate(c) + "K";
			}
			if (showCents && abs < 1000)
				return d.ToCurrencyUsd();
			else
			{
				// Cents are cut off, not rounded, so 9900.99 shows "$9,900".
				var a = d.ToString("C", usdNumberFormat);
				var i = a.IndexOf('.');
				if (i != -1)
					return a.Substring(0, i);
				else
					return a;
			}
		}
		/// <summary>
		/// Keeps at most five characters including the "$", e.g. "$1.23" or "$123.4"; a trailing
		/// "." at index 4 is dropped as well, so "$123.45" becomes "$123".
		/// </summary>
		static string Truncate(string c)
		{
			if (c.EndsWith(".00"))
				c = c.Substring(0, c.Length - 3);

			// Length counts a leading "-" too, so negative amounts keep one less digit.
			if (c.Length > 5)
			{
				if (c[4] == '.')
					c = c.Substring(0, 4);
				else
					c = c.Substring(0, 5);
			}

			return c;
		}
	}
}
