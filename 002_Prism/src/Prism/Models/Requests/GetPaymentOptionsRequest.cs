/*
 * Identifies a service, bill and payment by string ids when asking for payment options.
 */
namespace Prism.Models.Requests
{
    public class GetPaymentOptionsRequest
    {
        public string ServiceId { get; set; }
        public string BillId { get; set; }
        public string PaymentId { get; set; }
    }
}
