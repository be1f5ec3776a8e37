/*
 * Reports whether a biller type is a suggestion: true for exactly the four suggestion kinds
 * listed, false for any other value.
 */
namespace Prism.Models
{
    public static class BillerTypeExtensions
    {
        public static bool IsSuggestion(this BillerType type)
        {
            return type == BillerType.CategorySuggestion || type == BillerType.ReminderSuggestion ||
                type == BillerType.ServiceSuggestion || type == BillerType.UserSuggestion;
        }
    }
}
