/*
 * Data carrier implementing IResponse for a general service reply. It carries full lists and
 * Added, Removed or Updated deltas for accounts, billers, support cases, devices, paydays,
 * notifications and messages. It also holds session, settings, help, update and upsell data, along
 * with invalidation flags and log or trace fields. All members are plain auto-properties, so unset
 * arrays and objects stay null.
 */
using System;

namespace Prism.Models
{
    public class ServiceResponse : IResponse
    {
        public ServiceResponse()
        {
        }

        public string ServiceLogs { get; set; }
        
        public string ServiceLogsName { get; set; }

        public string ServiceTraceId { get; set; }
        
        public bool LogsRequested { get; set; }

        public Account[] Accounts { get; set; }

        public Account[] AccountsAdded { get; set; }

        public Account[] AccountsRemoved { get; set; }

        public Account[] AccountsUpdated { get; set; }

        public Biller[] BillersUpdated { get; set; }

        public BillerIssue[] BillerIssues { get; set; }

        public BillerIssue[] BillerIssuesUpdated { get; set; }

        /// <summary>
        /// Flags default to false, so a reply that omits them reads as not invalidated.
        /// </summary>
        public bool ShardsInvalidated { get; set; }

        public ShardRange[] ShardRanges { get; set; }

        public bool BillPaymentOptionsInvalidated { get; set; }

        public BillPaymentOptions[] BillPaymentOptionsAdded { get; set; }

        public BalanceShardRange[] BalanceShardRanges { get; set; }

        public bool BalanceShardsInvalidated { get; set; }

        public bool CacheInvalidated { get; set; }

        public HelpTopic[] HelpTopics { get; set; }

        public HelpTopic[] HelpTopicsUpdated { get; set; }

        /// <summary>
        /// A single Session object rather than an array; null when the reply carries none.
        /// </summary>
        public Session Session { get; set; }

        public Settings Settings { get; set; }

        public SupportCase[] SupportCases { get; set; }

        public SupportCase[] SupportCasesAdded { get; set; }

        public SupportCase[] SupportCasesRemoved { get; set; }

        public SupportCase[] SupportCasesUpdated { get; set; }

        public SupportTree SupportTree { get; set; }

        public Device[] Devices { get; set; }

        public Device[] DevicesAdded { get; set; }

        public Device[] DevicesRemoved { get; set; }

        public Device[] DevicesUpdated { get; set; }

        public ServiceError Error { get; set; }

        public string ResourceUrl { get; set; }

        /// <summary>
        /// Nullable, so a missing expiration is null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? Expiration { get; set; }

        public Biller[] Billers { get; set; }

        public Biller[] BillersRemoved { get; set; }

        public Biller[] BillersAdded { get; set; }

        public Bill[] Bills { get; set; }

        public Bill[] BillsUpdated { get; set; }

        public Billstub[] Billstubs { get; set; }

        public Billstub[] BillstubsUpdated { get; set; }

        /// <summary>
        /// Receipts here are BillReceipt, a different type from the Receipt arrays on
        /// FuseServiceResponse.
        /// </summary>
        public BillReceipt[] ReceiptsUpdated { get; set; }

        public Update Update { get; set; }

        public Payday[] Paydays { get; set; }

        public Payday[] PaydaysAdded { get; set; }

        public Payday[] PaydaysRemoved { get; set; }

        public Payday[] PaydaysUpdated { get; set; }

        public Notification[] Notifications { get; set; }

        public Notification[] NotificationsAdded { get; set; }

        public Notification[] NotificationsRemoved { get; set; }

        public Notification[] NotificationsUpdated { get; set; }

        public Message[] Messages { get; set; }

        public Message[] MessagesAdded { get; set; }

        public Message[] MessagesRemoved { get; set; }

        public Message[] MessagesUpdated { get; set; }

        /// <summary>
        /// Suggested records use the SuggestedRecord type here, while RecordsUpdated carries full
        /// Record objects.
        /// </summary>
        public SuggestedRecord[] SuggestedRecords { get; set; }

        /// <summary>
        /// RecordCategories is the full set and RecordsCategoriesUpdated the changed ones,
        /// mirroring the other list-and-delta pairs.
        /// </summary>
        public RecordCategory[] RecordCategories { get; set; }

        public RecordCategory[] RecordsCategoriesUpdated { get; set; }

        public Record[] RecordsUpdated { get; set; }

        public Upsell Upsell { get; set; }
    }
}
