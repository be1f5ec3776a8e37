/*
 * Parses an integer with the invariant culture, throwing on null, bad format or overflow.
 */
using System.Globalization;


namespace Prism.Utilities
{
    public static class NumberUtility
    {
        public static int ParseInvariant(string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
