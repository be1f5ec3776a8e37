/*
 * Data carrier implementing IResponse that holds one service reply. It carries full lists and
 * Added, Updated or Removed deltas for billers, bills, documents, payments, payees, receipts,
 * records and logos. Alongside these it holds payment account, amount and date limits, fees, an
 * error, and log or trace text. Every member is a plain auto-property with no checks, so any array
 * left unset stays null and readers must test for that.
 */
using System;

namespace Prism.Models
{
    public class FuseServiceResponse : IResponse
    {
        public FuseServiceResponse()
        {
        }

        public Biller[] Billers { get; set; }

        public Biller[] BillersAdded { get; set; }

        public Biller[] BillersUpdated { get; set; }

        public Biller[] BillersRemoved { get; set; }

        public Bill[] Bills { get; set; }

        public Bill[] BillsUpdated { get; set; }

        public Document[] Documents { get; set; }

        public Document[] DocumentsUpdated { get; set; }

        public Payment[] Payments { get; set; }

        public Payment[] PaymentsUpdated { get; set; }

        public ManualBiller[] Payees { get; set; }

        public ManualBiller[] PayeesAdded { get; set; }

        public ManualBiller[] PayeesUpdated { get; set; }

        public ManualBiller[] PayeesRemoved { get; set; }

        public Receipt[] Receipts { get; set; }

        public Receipt[] ReceiptsAdded { get; set; }

        public Receipt[] ReceiptsUpdated { get; set; }

        /// <summary>
        /// SuggestedRecords here is typed as Record, not as a separate suggestion type.
        /// </summary>
        public Record[] SuggestedRecords { get; set; }

        public RecordCategory[] RecordsCategoriesUpdated { get; set; }

        public Record[] RecordsUpdated { get; set; }

        public Logo[] LogosUpdated { get; set; }

        public Logo[] LargeLogosUpdated { get; set; }

        public ServiceError Error { get; set; }

        public string ServiceLogs { get; set; }

        public string ServiceLogsName { get; set; }

        public string ServiceTraceId { get; set; }

        public string ResourceUrl { get; set; }

        public DateTime? Expiration { get; set; }

        public byte[] EntityBody { get; set; }

        public SupportedPaymentAccounts SupportedAccounts { get; set; }

        public SupportedPaymentAmounts SupportedAmounts { get; set; }

        public SupportedPaymentDates SupportedDates { get; set; }

        public Fee[] Fees { get; set; }

        /// <summary>
        /// Calculated fees and totals are held as text, so any arithmetic on them needs parsing
        /// first.
        /// </summary>
        public string CalculatedFees { get; set; }

        public string CalculatedTotal { get; set; }
    }
}
