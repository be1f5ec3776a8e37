/*
 * Tells whether a balance type is one of the four suggestion kinds listed in IsSuggestion.
 */
namespace Prism.Models
{
    public static class BalanceTypeExtensions
    {
        #region Named Properties

        public static bool IsSuggestion(this BalanceType type)
        {
            switch (type)
            {
                case BalanceType.ServiceSuggestion:
                case BalanceType.SuggestedCard:
                case BalanceType.SuggestedInsurance:
                case BalanceType.SuggestedLoan:
                    return true;

                // Every other type, including any enum member not listed here, counts as not a
                // suggestion.
                default:
                    return false;
            }
        }
        #endregion
    }
}
