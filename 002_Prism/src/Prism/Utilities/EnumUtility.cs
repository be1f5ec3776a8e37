/*
 * Parses an enum name or numeric text into T, ignoring case.
 */
using System;

namespace Prism.Utilities
{
    public static class EnumUtility
    {
        public static T Parse<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
