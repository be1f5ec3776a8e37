/*
 * Describes a biller entered by hand: record id, nickname, frequency, due date, category, number,
 * amount due, website and mailing address. Every member, including DueDate and AmountDue, is a
 * string, so no date or number parsing happens here.
 */
namespace Prism.Models.Requests
{
    public class AddManualBillerRequest
    {
        public string RecordId { get; set; }
        public string Nickname { get; set; }
        public string Frequency { get; set; }
        public string DueDate { get; set; }
        public string Category { get; set; }
        public string Number { get; set; }
        public string AmountDue { get; set; }
        public string WebsiteUrl { get; set; }

        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
    }
}
