/*
 * Models a notification: its type and level, display text and link, read, seen, dismissed and
 * hidden flags, and the devices that received it. It also holds optional details about bills,
 * paydays, receipts, a service's sync state and a topic. Every setter stores a value and raises a
 * property change only when the new value differs under that type's own equality. Notifications
 * sort newest first by Created and are equal by Id alone. Merge copies all forty properties from
 * another notification inside a tracker scope and reports whether the tracker counted a change,
 * and Clone is Merge into a fresh instance.
 */
using System;

namespace Prism.Models
{
    public class Notification : Core.Model, IComparable<Notification>, IEquatable<Notification>, IMergeable<Notification>, ICloneable<Notification>
    {
        NotificationType type;
        NotificationLevel level;
        string id;
        string recordId;
        string logoId;
        string title;
        string subtitle;
        string content;
        string uri;
        DateTime created;
        DateTime updated;
        bool read;
        bool seen;
        bool dismissed;
        bool inboxDismissed;
        bool hidden;
        /// <summary>
        /// Held by reference, so a notification and its clone share one array; see the
        /// ReceivedDeviceIds setter for how changes are detected.
        /// </summary>
        string[] receivedDeviceIds;
        string key;
        /// <summary>
        /// Nullable amounts keep "no amount" apart from zero: going from null to 0 counts as a
        /// change.
        /// </summary>
        decimal? billAmountDue;
        decimal? billMinimumDue;
        /// <summary>
        /// Non-nullable, so an unset due or scheduled date reads as DateTime.MinValue, whereas the
        /// planned, payday and service sync dates read as null.
        /// </summary>
        DateTime billDueDate;
        decimal? billAmountPaid;
        DateTime billScheduledDate;
        decimal? billPlannedAmount;
        DateTime? billPlannedDate;
        BillerCategory category;
        string billId;
        string serviceId;
        DateTime? paydayDate;
        decimal? paydayAmount;
        string caseId;
        string receiptId;
        string receiptFollowUpId;
        BillReceiptAbortedReason receiptAbortedReason;
        SyncStatus syncStatus;
        SyncExtendedStatus syncExtendedStatus;
        DateTime? serviceSynced;
        /// <summary>
        /// Plain int that reads 0 when unset; the setter stores any value as given.
        /// </summary>
        int dayOfMonth;
        DateTime? serviceSyncing;
        string topicId;

        /// <summary>
        /// Leaves every field at its default: null strings, arrays and nullables, false flags, zero
        /// DayOfMonth, DateTime.MinValue for the non-nullable dates and the zero value of each
        /// enum.
        /// </summary>
        public Notification()
        {

        }

        public NotificationType Type {
            get { return type; }
            set { if (type != value) { type = value; OnPropertyChanged(nameof(Type)); } }
        }

        public NotificationLevel Level {
            get { return level; }
            set { if (level != value) { level = value; OnPropertyChanged(nameof(Level)); } }
        }

        public string Id {
            get { return id; }
            set { if (id != value) { id = value; OnPropertyChanged(nameof(Id)); } }
        }

        public string RecordId {
            get { return recordId; }
            set { if (recordId != value) { recordId = value; OnPropertyChanged(nameof(RecordId)); } }
        }

        public string LogoId {
            get { return logoId; }
            set { if (logoId != value) { logoId = value; OnPropertyChanged(nameof(LogoId)); } }
        }

        public string Title {
            get { return title; }
            set { if (title != value) { title = value; OnPropertyChanged(nameof(Title)); } }
        }

        public string Subtitle {
            get { return subtitle; }
            set { if (subtitle != value) { subtitle = value; OnPropertyChanged(nameof(Subtitle)); } }
        }

        public string Content {
            get { return content; }
            set { if (content != value) { content = value; OnPropertyChanged(nameof(Content)); } }
        }

        public string Uri {
            get { return uri; }
            set { if (uri != value) { uri = value; OnPropertyChanged(nameof(Uri)); } }
        }

        public DateTime Created {
            get { return created; }
            set { if (created != value) { created = value; OnPropertyChanged(nameof(Created)); } }
        }

        public DateTime Updated {
            get { return updated; }
            set { if (updated != value) { updated = value; OnPropertyChanged(nameof(Updated)); } }
        }

        /// <summary>
        /// Read, Seen, Dismissed, InboxDismissed and Hidden are independent flags: no setter
        /// changes another, so any combination can be stored.
        /// </summary>
        public bool Read {
            get { return read; }
            set { if (read != value) { read = value; OnPropertyChanged(nameof(Read)); } }
        }

        public bool Seen {
            get { return seen; }
            set { if (seen != value) { seen = value; OnPropertyChanged(nameof(Seen)); } }
        }

        public bool Dismissed {
            get { return dismissed; }
            set { if (dismissed != value) { dismissed = value; OnPropertyChanged(nameof(Dismissed)); } }
        }

        public bool InboxDismissed {
            get { return inboxDismissed; }
            set { if (inboxDismissed != value) { inboxDismissed = value; OnPropertyChanged(nameof(InboxDismissed)); } }
        }

        public bool Hidden {
            get { return hidden; }
            set { if (hidden != value) { hidden = value; OnPropertyChanged(nameof(Hidden)); } }
        }

        public string[] ReceivedDeviceIds {
            get { return receivedDeviceIds; }
            // Reference comparison: assigning a new array with the same ids still stores it and
            // raises a change, unlike Logo.Data, and changing the current array's elements in
            // place raises nothing.
            set { if (receivedDeviceIds != value) { receivedDeviceIds = value; OnPropertyChanged(nameof(ReceivedDeviceIds)); } }
        }

        public string Key {
            get { return key; }
            set { if (key != value) { key = value; OnPropertyChanged(nameof(Key)); } }
        }

        public decimal? BillAmountDue {
            get { return billAmountDue; }
            // decimal equality compares value and ignores scale, so assigning 1.00 over 1.0 is no
            // change: 1.0 stays stored and nothing is raised.
            set { if (billAmountDue != value) { billAmountDue = value; OnPropertyChanged(nameof(BillAmountDue)); } }
        }

        public decimal? BillMinimumDue {
            get { return billMinimumDue; }
            set { if (billMinimumDue != value) { billMinimumDue = value; OnPropertyChanged(nameof(BillMinimumDue)); } }
        }

        public DateTime BillDueDate {
            // DateTime equality compares ticks and ignores Kind, so the same tick count assigned
            // with a different Kind is treated as unchanged and the old Kind is kept.
            get { return billDueDate; }
            set { if (billDueDate != value) { billDueDate = value; OnPropertyChanged(nameof(BillDueDate)); } }
        }

        public decimal? BillAmountPaid {
            get { return billAmountPaid; }
            set { if (billAmountPaid != value) { billAmountPaid = value; OnPropertyChanged(nameof(BillAmountPaid)); } }
        }

        public DateTime BillScheduledDate {
            get { return billScheduledDate; }
            set { if (billScheduledDate != value) { billScheduledDate = value; OnPropertyChanged(nameof(BillScheduledDate)); } }
        }

        public DateTime? BillPlannedDate {
            get { return billPlannedDate; }
            // Lifted != on DateTime?: null-to-value and value-to-null are changes, and two values
            // compare by ticks as BillDueDate does.
            set { if (billPlannedDate != value) { billPlannedDate = value; OnPropertyChanged(nameof(BillPlannedDate)); } }
        }

        public decimal? BillPlannedAmount {
            get { return billPlannedAmount; }
            set { if (billPlannedAmount != value) { billPlannedAmount = value; OnPropertyChanged(nameof(BillPlannedAmount)); } }
        }

        public BillerCategory Category {
            get { return category; }
            set { if (category != value) { category = value; OnPropertyChanged(nameof(Category)); } }
        }

        public string BillId {
            get { return billId; }
            set { if (billId != value) { billId = value; OnPropertyChanged(nameof(BillId)); } }
        }

        public string ServiceId {
            get { return serviceId; }
            set { if (serviceId != value) { serviceId = value; OnPropertyChanged(nameof(ServiceId)); } }
        }

        public DateTime? PaydayDate {
            get { return paydayDate; }
            set { if (paydayDate != value) { paydayDate = value; OnPropertyChanged(nameof(PaydayDate)); } }
        }

        public decimal? PaydayAmount {
            get { return paydayAmount; }
            set { if (paydayAmount != value) { paydayAmount = value; OnPropertyChanged(nameof(PaydayAmount)); } }
        }

        public string CaseId {
            get { return caseId; }
            set { if (caseId != value) { caseId = value; OnPropertyChanged(nameof(CaseId)); } }
        }

        public string ReceiptId {
            get { return receiptId; }
            set { if (receiptId != value) { receiptId = value; OnPropertyChanged(nameof(ReceiptId)); } }
        }

        public string ReceiptFollowUpId {
            get { return receiptFollowUpId; }
            set { if (receiptFollowUpId != value) { receiptFollowUpId = value; OnPropertyChanged(nameof(ReceiptFollowUpId)); } }
        }

        public BillReceiptAbortedReason ReceiptAbortedReason {
            get { return receiptAbortedReason; }
            set { if (receiptAbortedReason != value) { receiptAbortedReason = value; OnPropertyChanged(nameof(ReceiptAbortedReason)); } }
        }

        /// <summary>
        /// SyncStatus and SyncExtendedStatus are separate properties, so setting both raises one
        /// notification for each that really changed.
        /// </summary>
        public SyncStatus SyncStatus {
            get { return syncStatus; }
            set { if (syncStatus != value) { syncStatus = value; OnPropertyChanged(nameof(SyncStatus)); } }
        }

        public SyncExtendedStatus SyncExtendedStatus {
            get { return syncExtendedStatus; }
            set { if (syncExtendedStatus != value) { syncExtendedStatus = value; OnPropertyChanged(nameof(SyncExtendedStatus)); } }
        }

        /// <summary>
        /// Null means no time is recorded; setting ServiceSynced leaves ServiceSyncing untouched,
        /// and the reverse also holds.
        /// </summary>
        public DateTime? ServiceSynced {
            get { return serviceSynced; }
            set { if (serviceSynced != value) { serviceSynced = value; OnPropertyChanged(nameof(ServiceSynced)); } }
        }

        public int DayOfMonth {
            get { return dayOfMonth; }
            set { if (dayOfMonth != value) { dayOfMonth = value; OnPropertyChanged(nameof(DayOfMonth)); } }
        }

        public DateTime? ServiceSyncing {
            get { return serviceSyncing; }
            set { if (serviceSyncing != value) { serviceSyncing = value; OnPropertyChanged(nameof(ServiceSyncing)); } }
        }

        public string TopicId {
            get { return topicId; }
            set { if (topicId != value) { topicId = value; OnPropertyChanged(nameof(TopicId)); } }
        }

        public int CompareTo(Notification other)
        {
            if (other is null)
                return 1;

            // The negation gives newest first: when this Created is later, Created.CompareTo is
            // positive and the negated result places this notification ahead. Equal Created values
            // return 0, with no fallback key.
            return -Created.CompareTo(other.Created);
        }

        public bool Equals(Notification other)
        {
            if (other is null)
                return false;

            // string.Equals treats two null Ids as equal, so two notifications without Ids count
            // as the same one.
            return string.Equals(Id, other.Id);
        }

        public Notification Clone()
        {
            var copy = new Notification();
            // Clone is a Merge into a blank notification, so the copy shares the source's
            // ReceivedDeviceIds array.
            copy.Merge(this);
            return copy;
        }

        public bool Merge(Notification update)
        {
            // Checked before the tracker opens, so a null update throws without touching any
            // property.
            if (update is null)
                throw new ArgumentNullException(nameof(update));

            // Setters run in the order listed, and each compares with the current value first, so
            // properties that already match the update raise no change.
            using (var tracker = GetTracker()) {
                Type = update.Type;
                Level = update.Level;
                Id = update.Id;
                RecordId = update.RecordId;
                LogoId = update.LogoId;
                Title = update.Title;
                Subtitle = update.Subtitle;
                Content = update.Content;
                Uri = update.Uri;
                Created = update.Created;
                Updated = update.Updated;
                Key = update.Key;
                BillAmountDue = update.BillAmountDue;
                BillMinimumDue = update.BillMinimumDue;
                BillDueDate = update.BillDueDate;
                BillAmountPaid = update.BillAmountPaid;
                BillScheduledDate = update.BillScheduledDate;
                BillPlannedAmount = update.BillPlannedAmount;
                BillPlannedDate = update.BillPlannedDate;
                PaydayDate = update.PaydayDate;
                PaydayAmount = update.PaydayAmount;
                Read = update.Read;
                Seen = update.Seen;
                Dismissed = update.Dismissed;
                InboxDismissed = update.InboxDismissed;
                // Copies the reference, so after a merge both notifications point to the same
                // device-id array.
                ReceivedDeviceIds = update.ReceivedDeviceIds;
                Hidden = update.Hidden;
                Category = update.Category;
                CaseId = update.CaseId;
                ReceiptId = update.ReceiptId;
                ReceiptFollowUpId = update.ReceiptFollowUpId;
                ReceiptAbortedReason = update.ReceiptAbortedReason;
                SyncStatus = update.SyncStatus;
                SyncExtendedStatus = update.SyncExtendedStatus;
                BillId = update.BillId;
                ServiceId = update.ServiceId;
                TopicId = update.TopicId;
                ServiceSynced = update.ServiceSynced;
                ServiceSyncing = update.ServiceSyncing;
                DayOfMonth = update.DayOfMonth;

                // Read inside the using block, before the tracker is disposed, so the count covers
                // all forty assignments.
                return tracker.ChangeCount > 0;
            }
        }
    }
}
