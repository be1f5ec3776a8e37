/*
 * Trims surrounding whitespace, turning null into an empty string instead of throwing.
 */
namespace Prism.Utilities
{
    public static class StringUtility
    {
        public static string TrimSafe(this string value)
        {
            value = value ?? string.Empty;
            value = value.Trim();

            return value;
        }
    }
}
