/*
 * Decides whether a payment status counts as paid: Synced, Processing, ConfirmationPending,
 * Charged and Forced do, so a payment still Processing already counts, while every other status
 * does not.
 */
namespace Prism.Models
{
    public static class PaymentStatusExtensions
    {
        #region Status-Related Properties and Methods

        public static bool IsPaid(this PaymentStatus status)
        {
            switch (status)
            {
                case PaymentStatus.Synced:
                case PaymentStatus.Processing:
                case PaymentStatus.ConfirmationPending:
                case PaymentStatus.Charged:
                case PaymentStatus.Forced:
                    return true;
                default:
                    return false;
            }
        }

        #endregion
    }
}
