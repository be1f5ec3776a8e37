using Prism.Models.Core;

namespace Prism.Models
{
    /// <summary>
    /// Represents the accounts a bill or loan can be paid from. The service sends it beside
    /// SupportedPaymentAmounts and SupportedPaymentDates; nothing reads its contents yet.
    /// </summary>
    public class SupportedPaymentAccounts : Model
    {
    }
}
