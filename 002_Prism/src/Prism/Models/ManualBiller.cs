/*
 * Models a biller entered by hand: names, account number, frequency, category, amount and due date
 * kept as text, mailing address, archive and delete flags, recurring rules and timestamps. Each
 * setter stores a value and raises a property change only when it differs from the current one.
 * The Name, Nickname and Category setters also raise a change for DisplayName. Sorting goes by
 * DisplayName and then Created, while equality goes by Id only, so order and identity use
 * different keys. Merge copies all twenty properties inside a tracker scope, and Clone is Merge
 * into a new instance.
 */
using System;
using Prism.Models.Resources;

namespace Prism.Models
{
    public class ManualBiller : Core.Model, IComparable<ManualBiller>, IEquatable<ManualBiller>, IMergeable<ManualBiller>,  ICloneable<ManualBiller>
    {
        string id;
        string name;
        string nickname;
        string number;
        string recordId;
        /// <summary>
        /// Nullable, so "no frequency" is distinct from every enum value; the lifted != in the
        /// setter counts null-to-value and value-to-null as changes.
        /// </summary>
        ManualBillerFrequency? frequency;
        BillerCategory category;
        /// <summary>
        /// Amount and due date are held as strings exactly as assigned; nothing in this class
        /// parses or formats them.
        /// </summary>
        string amountDue;
        string dueDate;
        string websiteUrl;
        string address1;
        string address2;
        string city;
        string state;
        string zipCode;
        bool isArchived;
        bool isDeleted;
        /// <summary>
        /// Held by reference: the setter compares references, so a new array with the same rules
        /// still raises a change, and Merge and Clone share the source's array instance.
        /// </summary>
        AutoPayRule[] recurringRules;
        DateTime created;
        DateTime updated;

        /// <summary>
        /// Leaves every field at its default: null strings, array and frequency, false flags,
        /// DateTime.MinValue dates and the zero value of Category.
        /// </summary>
        public ManualBiller()
        {

        }
        /// <summary>
        /// Fixed bound of one billion as a decimal; AmountDue is a string, so any comparison
        /// against this value needs the text converted first.
        /// </summary>
        public static decimal MaxAmount {
            get { return 1000000000; }
        }

        /// <summary>
        /// Fixed cap of 128 for nickname length, exposed for callers; the Nickname setter itself
        /// stores a string of any length.
        /// </summary>
        public static int MaxNicknameLength {
            get { return 128; }
        }

        public string Id {
            get { return id; }
            set { if (id != value) { id = value; OnPropertyChanged(nameof(Id)); } }
        }

        public string RecordId {
            get { return recordId; }
            set { if (recordId != value) { recordId = value; OnPropertyChanged(nameof(RecordId)); } }
        }


        public string Name {
            get { return name; }
            set { if (name != value) { name = value; OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(DisplayName)); } }
        }

        public string Nickname {
            get { return nickname; }
            set { if (nickname != value) { nickname = value; OnPropertyChanged(nameof(Nickname)); OnPropertyChanged(nameof(DisplayName)); } }
        }

        /// <summary>
        /// Nickname wins unless it is null, empty or whitespace; e.g. Nickname "  " with Name
        /// "Power Co" shows "Power Co". Setting Nickname, Name or Category raises a change for
        /// DisplayName.
        /// </summary>
        public string DisplayName {
            get { return !string.IsNullOrWhiteSpace(nickname) ? nickname : name; }
        }

        public string Number {
            get { return number; }
            set { if (number != value) { number = value; OnPropertyChanged(nameof(Number)); } }
        }

        public ManualBillerFrequency? Frequency {
            get { return frequency; }
            set { if (frequency != value) { frequency = value; OnPropertyChanged(nameof(Frequency)); } }
        }

        public BillerCategory Category {
            get { return category; }
            set { if (category != value) { category = value; OnPropertyChanged(nameof(Category)); OnPropertyChanged(nameof(DisplayName)); } }
        }

        public string AmountDue {
            get { return amountDue; }
            set { if (amountDue != value) { amountDue = value; OnPropertyChanged(nameof(AmountDue)); } }
        }

        public string DueDate {
            get { return dueDate; }
            set { if (dueDate != value) { dueDate = value; OnPropertyChanged(nameof(DueDate)); } }
        }

        public string WebsiteUrl {
            get { return websiteUrl; }
            set { if (websiteUrl != value) { websiteUrl = value; OnPropertyChanged(nameof(WebsiteUrl)); } }
        }

        public string Address1 {
            get { return address1; }
            set { if (address1 != value) { address1 = value; OnPropertyChanged(nameof(Address1)); } }
        }

        public string Address2 {
            get { return address2; }
            set { if (address2 != value) { address2 = value; OnPropertyChanged(nameof(Address2)); } }
        }

        public string City {
            get { return city; }
            set { if (city != value) { city = value; OnPropertyChanged(nameof(City)); } }
        }

        public string State {
            get { return state; }
            set { if (state != value) { state = value; OnPropertyChanged(nameof(State)); } }
        }

        public string ZipCode {
            get { return zipCode; }
            set { if (zipCode != value) { zipCode = value; OnPropertyChanged(nameof(ZipCode)); } }
        }

        public bool IsArchived {
            get { return isArchived; }
            set { if (isArchived != value) { isArchived = value; OnPropertyChanged(nameof(IsArchived)); } }
        }

        public bool IsDeleted {
            get { return isDeleted; }
            set { if (isDeleted != value) { isDeleted = value; OnPropertyChanged(nameof(IsDeleted)); } }
        }

        public AutoPayRule[] RecurringRules {
            get { return recurringRules; }
            set { if (recurringRules != value) { recurringRules = value; OnPropertyChanged(nameof(RecurringRules)); } }
        }

        public DateTime Created {
            get { return created; }
            set { if (created != value) { created = value; OnPropertyChanged(nameof(Created)); } }
        }

        public DateTime Updated {
            get { return updated; }
            set { if (updated != value) { updated = value; OnPropertyChanged(nameof(Updated)); } }
        }

        public int CompareTo(ManualBiller other)
        {
            if (other is null)
                return 1;

            // DisplayName must be non-null on this instance or this throws NullReferenceException,
            // e.g. for a biller with neither Nickname nor Name set.
            var result = DisplayName.CompareTo(other.DisplayName);
            if (result != 0)
                return result;

            // A tie on DisplayName falls back to creation time, earlier first: two billers both
            // shown as "Water" are ordered by Created.
            return Created.CompareTo(other.Created);
        }

        public bool Equals(ManualBiller other)
        {
            if (other is null)
                return false;

            // Identity is Id alone, so two billers that sort as equal can still be unequal, and
            // two equal billers can sort apart.
            return string.Equals(Id, other.Id);
        }

        public ManualBiller Clone()
        {
            var copy = new ManualBiller();
            // The copy shares reference-typed values with the source, notably the RecurringRules
            // array.
            copy.Merge(this);
            return copy;
        }

        public bool Merge(ManualBiller update)
        {
            // Checked before the tracker opens, so a null update throws without touching any
            // property.
            if (update is null)
                throw new ArgumentNullException(nameof(update));

            // Every assignment goes through its setter, and each setter compares first, so
            // properties that already match the update raise nothing.
            using (var tracker = GetTracker()) {
                Id = update.Id;
                Name = update.Name;
                Nickname = update.Nickname;
                RecordId = update.RecordId;
                Number = update.Number;
                Frequency = update.Frequency;
                Category = update.Category;
                AmountDue = update.AmountDue;
                DueDate = update.DueDate;
                WebsiteUrl = update.WebsiteUrl;
                Address1 = update.Address1;
                Address2 = update.Address2;
                City = update.City;
                State = update.State;
                ZipCode = update.ZipCode;
                IsArchived = update.IsArchived;
                IsDeleted = update.IsDeleted;
                RecurringRules = update.RecurringRules;
                Created = update.Created;
                Updated = update.Updated;

                // Read inside the using block, before the tracker is disposed, so the count covers
                // the twenty assignments above.
                return tracker.ChangeCount > 0;
            }
        }
    }
}
