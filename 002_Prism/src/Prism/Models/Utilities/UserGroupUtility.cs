/*
 * Scales percentage to 0–255 as two hex digits (50 gives 127, "7f"); userId is in the group when
 * it sorts at or before that, ignoring case.
 */
using System;

namespace Prism.Models.Utilities
{
    public static class UserGroupUtility
    {
        public static bool IsInUserGroup(string userId, int percentage)
        {
            if (percentage <= 0)
            {
                return false;
            }
            else if (percentage >= 100)
            {
                return true;
            }

            var cutoffValue = ((int)(percentage / 100.0M * byte.MaxValue)).ToString("x2");
            var result = string.Compare(userId, cutoffValue, StringComparison.CurrentCultureIgnoreCase);
            return (result <= 0);
        }
    }
}
