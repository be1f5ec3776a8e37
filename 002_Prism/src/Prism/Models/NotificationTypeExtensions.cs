/*
 * Tells whether a notification type is one of the bill kinds. The check is a fixed list of enum
 * cases, so a newly added bill type counts only once it gets its own case.
 */
namespace Prism.Models
{
    public static class NotificationTypeExtensions
    {
        /// <summary>
        /// Returns true for the twelve listed values and false for every other value, including any
        /// value outside the declared members.
        /// </summary>
        public static bool IsBill(this NotificationType status)
        {
            switch (status)
            {
                case NotificationType.UnpaidBill:
                case NotificationType.ServiceAutomaticBill:
                case NotificationType.SystemScheduledBill:
                case NotificationType.ReminderBill:
                case NotificationType.ServiceScheduledBill:
                case NotificationType.UserScheduledBill:
                case NotificationType.ServicePaidBill:
                case NotificationType.ServicePaidBillPaymentPending:
                case NotificationType.UserPaidBill:
                case NotificationType.BankAutomaticBill:
                case NotificationType.AutoPayScheduledBill:
                case NotificationType.ReminderScheduledBill:
                    return true;

                default:
                    return false;
            }
        }
    }
}
