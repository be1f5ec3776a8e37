using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Prism.Models
{
	public static class StringExtensions
	{
		static readonly string[] Articles;

		static StringExtensions()
		{
			// Each entry ends with a space, so "Theater" or "Anchor" keep their start.
			Articles = new string[]
			{
				"A ", "An ", "The "
			};
		}

		public static int CompareToIgnoreArticle(this string str, string other)
		{
			str = RemoveArticle(str);
			other = RemoveArticle(other);
			// Uses culture-sensitive CompareTo; throws if str is null, while a null other sorts
			// first.
			return str.CompareTo(other);
		}

		/// <summary>
		/// Returns the input string excluding a leading 'A', 'An' or 'The'.
		/// </summary>
		/// <returns>The string with a leading article removed.</returns>
		/// <param name="str">The source string.</param>
		/// <example>
		/// "A ball" => "ball", "An apple" => "apple", "The cat" => "cat"
		/// </example>
		public static string IgnoreArticle(this string str)
		{
			if (str == null)
				return str;
			return RemoveArticle(str);
		}

		#region LINQ support

		public static bool Contains(this string str, char c)
		{
			return str.Contains(c.ToString());
		}
		public static bool Any(this string str, Func<char, bool> predicate)
		{
			return str.AsEnumerable().Any(predicate);
		}
		public static IEnumerable<T> Select<T>(this string str, Func<char, T> selector)
		{
			return str.AsEnumerable().Select(selector);
		}

		static IEnumerable<char> AsEnumerable(this string str)
		{
			return str;
		}

		#endregion

		#region Array support

		public static bool Contains(this string[] s, string value)
		{
			return Array.IndexOf(s, value) >= 0;
		}

		#endregion

		#region Character support

		public static string ToString(this char c)
		{
			return char.ToString(c);
		}

		#endregion

		#region Article support

		/// <summary>
		/// Returns the input string excluding a leading 'A', 'An' or 'The'.
		/// Matching is case insensitive.
		/// </summary>
		/// <returns>The string with a leading article removed.</returns>
		/// <param name="str">The source string.</param>
		/// <example>
		/// "A ball" => "ball", "An apple" => "apple", "The cat" => "cat"
		/// </example>
		public static string RemoveArticle(this string str)
		{
			for (int i = 0; i < Articles.Length; i++)
			{
				// Only the first matching article is removed, so "The A Team" becomes "A Team".
				if (str.StartsWith(Articles[i], StringComparison.OrdinalIgnoreCase))
					return str.Substring(Articles[i].Length);
			}
			return str;
		}

		#endregion

		#region Misc

		/// <summary>
		/// Capitalizes the first alphabetical letter in the given string.
		/// </summary>
		/// <returns>The new string.</returns>
		/// <param name="str">The input string.</param>
		/// <example>
		/// foo       -> Foo
		/// foo bar   -> Foo bar
		/// foo-bar   -> Foo-bar
		/// foo_bar   -> Foo_bar
		/// Cat's ass -> Cat's ass
		/// Apple Pie -> Apple Pie
		/// 1998      -> 1998
		/// _gicko    -> _gicko
		/// </example>
		public static string ToUpperFirst(this string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return s;
			char c = s[0];
			if (char.IsLetter(c))
				return char.ToUpper(c).ToString() + s.Substring(1);
			else return s;
		}

		public static string ToPlural(this string s)
		{
			if (string.IsNullOrWhiteSpace(s))
				return s;
			// The 'y' branch returns the trimmed lower-case form, while the other branches append
			// to the original s, so case is kept only there.
			var lower = s.Trim().ToLower();
			switch (lower[lower.Length - 1])
			{
				case 'y':
					return lower.Substring(0, lower.Length - 1) + "ies";
				case 's':
				case 'z':
					// A one-letter "s" or "z" reaches index -1 here and throws.
					if (lower[lower.Length - 2] == 'e')
						return s + "s";
					else
						return s + "es";
			}
			return s + "s";
		}

		/// <summary>
		/// Returns a serialized string based on the given list of strings.
		/// Serialized data can be deserialized with SimpleDeserializeList.
		/// </summary>
		/// <returns>The serialized string.</returns>
		/// <param name="s">The source array of strings.</param>
		public static string SimpleSerializeList(this string[] s)
		{
			if (s == null)
				return null;
			// An empty array gives an empty string, and the deserializer turns that back into an
			// empty array, not one empty item.
			if (s.Length == 0)
				return string.Empty;
			// Null characters act as the separator, so items holding one would split apart when
			// deserialized.
			return string.Join("\0", s);
		}
		/// <summary>
		/// Returns an array of strings based on the given serialized string.
		/// The string must have been serialized with SimpleSerializeList.
		/// </summary>
		/// <returns>The new array of strings.</returns>
		/// <param name="s">The source serialized string.</param>
		public static string[] SimpleDeserializeList(this string s)
		{
			if (s == null)
				return null;
			if (s.Length == 0)
				return new string[0];
			return s.Split('\0');
		}

		public static bool Matches(this string s, string q)
		{
			// strip special characters
			s = RegexUtility.Replace(s, @"[^a-zA-Z0-9\s]", "");
			s = s.ToLowerInvariant();
			q = RegexUtility.Replace(q, @"[^a-zA-Z0-9\s]", "");
			q = q.ToLowerInvariant();
			// Only spaces split words; tabs and newlines survive the regex and stay inside a word.
			var sourceWords = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var queryWords = q.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			for (int j = 0; j < sourceWords.Length; j++)
			{
				for (int i = 0; i < queryWords.Length; i++)
				{
					string word = sourceWords[j];
					string miniQ = queryWords[i];
					// True on the first word pair where a query word equals a word or sits inside
					// a longer one, e.g. "elec" matches "electric"; an empty query matches
					// nothing.
					if ((word.Length > miniQ.Length && word.Contains(miniQ)) || word == miniQ)
						return true;
				}
			}
			return false;
		}

		#endregion
	}
}
