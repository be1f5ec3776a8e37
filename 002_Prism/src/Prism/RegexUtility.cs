/*
 * Thin wrappers over System.Text.RegularExpressions. Two methods build reusable compiled Regex
 * objects. The rest call the static Regex helpers, which take the pattern text again on every
 * call.
 */
using System.Text.RegularExpressions;


namespace Prism
{
    public static class RegexUtility
    {
        /// <summary>
        /// RegexOptions.Compiled makes construction slower in exchange for faster matching, so the
        /// returned object is worth keeping and reusing rather than rebuilding.
        /// </summary>
        public static Regex Create(string pattern)
        {
            return new Regex(pattern, RegexOptions.Compiled);
        }

        public static Regex CreateCaseInsensitive(string pattern)
        {
            return new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Only this matcher is an extension method on string. The case-insensitive matcher, both
        /// Replace overloads and Escape are called as ordinary static methods.
        /// </summary>
        public static bool IsMatch(this string input, string regex)
        {
            return Regex.IsMatch(input, regex);
        }

        public static bool IsMatchCaseInsensitive(string input, string regex)
        {
            return Regex.IsMatch(input, regex, RegexOptions.IgnoreCase);
        }

        public static string Replace(string input, string regex, string replace)
        {
            return Regex.Replace(input, regex, replace);
        }

        public static string Replace(string input, string regex, string replace, RegexOptions options)
        {
            return Regex.Replace(input, regex, replace, options);
        }

        public static string Escape(string regex)
        {
            return Regex.Escape(regex);
        }
    }
}
