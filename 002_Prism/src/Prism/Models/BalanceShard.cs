/*
 * Models one balance shard as a bindable object: each property setter stores a new value and
 * raises PropertyChanged only when it differs. Merge copies every property from another shard, and
 * Clone is built on it. Shards order by DisplayName through CompareToIgnoreArticle and then by Id,
 * while equality uses Id alone. SyncThresholds is created on first read and merged in place.
 * GetBalanceAge passes it, with the Synced time, to the static Balance.GetBalanceAge.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
    /// <summary>
    /// Except for the lazy creation of SyncThresholds, each field is written only through its
    /// property setter, so every stored change raises PropertyChanged.
    /// </summary>
    public class BalanceShard : Model, IComparable<BalanceShard>, IEquatable<BalanceShard>, IMergeable<BalanceShard>, ICloneable<BalanceShard>
    {
        #region Properties
        
        private string id;
        public string Id
        {
            get { return this.id; }
            set
            {
                // Setters compare with != before storing, which for strings is ordinal value
                // equality. Assigning an equal but separate string instance therefore stores
                // nothing and raises no notification. The same guard is used by every property
                // below except SyncThresholds.
                if (this.id != value)
                {
                    this.id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }

        private string serviceId;
        public string ServiceId
        {
            get { return this.serviceId; }
            set
            {
                if (this.serviceId != value)
                {
                    this.serviceId = value;
                    this.OnPropertyChanged("ServiceId");
                }
            }
        }

        private string subServiceId;
        public string SubServiceId
        {
            get { return this.subServiceId; }
            set
            {
                if (this.subServiceId != value)
                {
                    this.subServiceId = value;
                    this.OnPropertyChanged("SubServiceId");
                }
            }
        }

        private string suggestionId;
        public string SuggestionId
        {
            get { return this.suggestionId; }
            set
            {
                if (this.suggestionId != value)
                {
                    this.suggestionId = value;
                    this.OnPropertyChanged("SuggestionId");
                }
            }
        }

        private string uri;
        public string Uri
        {
            get { return this.uri; }
            set
            {
                if (this.uri != value)
                {
                    this.uri = value;
                    this.OnPropertyChanged("Uri");
                }
            }
        }

        private string logoId;
        public string LogoId
        {
            get { return this.logoId; }
            set
            {
                if (this.logoId != value)
                {
                    this.logoId = value;
                    this.OnPropertyChanged("LogoId");
                }
            }
        }

        private string displayName;
        public string DisplayName
        {
            get { return this.displayName; }
            set
            {
                if (this.displayName != value)
                {
                    this.displayName = value;
                    this.OnPropertyChanged("DisplayName");
                }
            }
        }

        private string balanceName;
        public string BalanceName
        {
            get { return this.balanceName; }
            set
            {
                if (this.balanceName != value)
                {
                    this.balanceName = value;
                    this.OnPropertyChanged("BalanceName");
                }
            }
        }

        private string balanceNickname;
        public string BalanceNickname
        {
            get { return this.balanceNickname; }
            set
            {
                if (this.balanceNickname != value)
                {
                    this.balanceNickname = value;
                    this.OnPropertyChanged("BalanceNickname");
                }
            }
        }

        private bool balanceNameUnverified;
        public bool BalanceNameUnverified
        {
            get { return this.balanceNameUnverified; }
            set
            {
                if (this.balanceNameUnverified != value)
                {
                    this.balanceNameUnverified = value;
                    this.OnPropertyChanged("BalanceNameUnverified");
                }
            }
        }

        private string recordId; 
        public string RecordId
        {
            get { return this.recordId; }
            set
            {
                if (this.recordId != value)
                {
                    this.recordId = value;
                    this.OnPropertyChanged("RecordId");
                }
            }
        }

        /// <summary>
        /// BalanceType is separate from RangeType; the IsSuggestion extension groups its suggestion
        /// kinds.
        /// </summary>
        private BalanceType type;
        public BalanceType Type
        {
            get { return this.type; }
            set
            {
                if (this.type != value)
                {
                    this.type = value;
                    this.OnPropertyChanged("Type");
                }
            }
        }

        private bool hidden;
        public bool Hidden
        {
            get { return this.hidden; }
            set
            {
                if (this.hidden != value)
                {
                    this.hidden = value;
                    this.OnPropertyChanged("Hidden");
                }
            }
        }

        private bool primary;
        public bool Primary
        {
            get { return this.primary; }
            set
            {
                if (this.primary != value)
                {
                    this.primary = value;
                    this.OnPropertyChanged("Primary");
                }
            }
        }

        private DateTime created;
        public DateTime Created
        {
            get { return this.created; }
            set
            {
                // DateTime inequality compares ticks only, so a value that differs only in Kind
                // but has the same ticks raises no change.
                if (this.created != value)
                {
                    this.created = value;
                    this.OnPropertyChanged("Created");
                }
            }
        }

        private DateTime updated;
        public DateTime Updated
        {
            get { return this.updated; }
            set
            {
                if (this.updated != value)
                {
                    this.updated = value;
                    this.OnPropertyChanged("Updated");
                }
            }
        }

        /// <summary>
        /// Stays at default(DateTime), the minimum value, until a sync time is assigned;
        /// GetBalanceAge reads it as the last sync.
        /// </summary>
        private DateTime synced;
        public DateTime Synced
        {
            get { return this.synced; }
            set
            {
                if (this.synced != value)
                {
                    this.synced = value;
                    this.OnPropertyChanged("Synced");
                }
            }
        }

        /// <summary>
        /// Null means no sync is running, and any set time counts as one in progress for
        /// GetIsSyncInProgress. Nullable comparison treats null and a set time as different, so
        /// both transitions notify.
        /// </summary>
        private DateTime? syncInProgress;
        public DateTime? SyncInProgress
        {
            get { return this.syncInProgress; }
            set
            {
                if (this.syncInProgress != value)
                {
                    this.syncInProgress = value;
                    this.OnPropertyChanged("SyncInProgress");
                }
            }
        }

        private SyncStatusCode syncStatusCode;
        public SyncStatusCode SyncStatusCode
        {
            get { return this.syncStatusCode; }
            set
            {
                if (this.syncStatusCode != value)
                {
                    this.syncStatusCode = value;
                    this.OnPropertyChanged("SyncStatusCode");
                }
            }
        }

        private SyncStatus syncStatus;
        public SyncStatus SyncStatus
        {
            get { return this.syncStatus; }
            set
            {
                if (this.syncStatus != value)
                {
                    this.syncStatus = value;
                    this.OnPropertyChanged("SyncStatus");
                }
            }
        }

        private SyncThresholds syncThresholds;
        public SyncThresholds SyncThresholds
        {
            // Created on first read and stored without a notification. Callers, GetBalanceAge and
            // Merge therefore never get null here, even after null was assigned.
            get { return this.syncThresholds ?? (this.syncThresholds = new SyncThresholds()); }
            set
            {
                // Compared by reference, not by content: a different instance with equal values
                // still raises a change. Edits made by SyncThresholds.Merge do not pass through
                // this setter.
                if (!object.ReferenceEquals(this.syncThresholds, value))
                {
                    this.syncThresholds = value;
                    this.OnPropertyChanged("SyncThresholds");
                }
            }
        }

        private decimal? available;
        public decimal? Available
        {
            get { return this.available; }
            set
            {
                // Nullable comparison, as in Outstanding and Credit: going from null to 0 raises a
                // change, while 0m to 0.00m does not, since decimal equality ignores scale.
                if (this.available != value)
                {
                    this.available = value;
                    this.OnPropertyChanged("Available");
                }
            }
        }

        private decimal? outstanding;
        public decimal? Outstanding
        {
            get { return this.outstanding; }
            set
            {
                if (this.outstanding != value)
                {
                    this.outstanding = value;
                    this.OnPropertyChanged("Outstanding");
                }
            }
        }

        private decimal? credit;
        public decimal? Credit
        {
            get { return this.credit; }
            set
            {
                if (this.credit != value)
                {
                    this.credit = value;
                    this.OnPropertyChanged("Credit");
                }
            }
        }

        private string notice;
        public string Notice
        {
            get { return this.notice; }
            set
            {
                if (this.notice != value)
                {
                    this.notice = value;
                    this.OnPropertyChanged("Notice");
                }
            }
        }

        /// <summary>
        /// The range type this shard belongs to; BalanceShardRange pairs one such type with a shard
        /// collection.
        /// </summary>
        private BalanceShardRangeType rangeType;
        public BalanceShardRangeType RangeType
        {
            get { return this.rangeType; }
            set
            {
                if (this.rangeType != value)
                {
                    this.rangeType = value;
                    this.OnPropertyChanged("RangeType");
                }
            }
        }
        #endregion


        #region Local Properties

        /// <summary>
        /// True whenever SyncInProgress holds any time; only setting it back to null ends the
        /// in-progress state.
        /// </summary>
        public bool GetIsSyncInProgress()
        {
            return this.SyncInProgress.HasValue;
        }

        /// <summary>
        /// Reads SyncThresholds through the property, so Balance.GetBalanceAge always receives a
        /// thresholds object, even for a shard that never had one assigned.
        /// </summary>
        public BalanceAge GetBalanceAge()
        {
            return Balance.GetBalanceAge(this.SyncThresholds, this.Synced);
        }
        #endregion


        #region Comparison

        public int CompareTo(BalanceShard other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Names decide the order whenever they differ. The != test is ordinal, so names that
            // differ only in case go to CompareToIgnoreArticle rather than to the Id tie-break.
            if (this.DisplayName != other.DisplayName)
                return this.DisplayName.CompareToIgnoreArticle(other.DisplayName);

            // Equal names fall back to Id, which orders shards that share a name; a null Id on
            // this shard throws NullReferenceException here.
            return this.Id.CompareTo(other.Id);
        }

        public bool Equals(BalanceShard other)
        {
            if (other == null)
                return false;

            // Equality rests on Id alone, unlike CompareTo, which checks DisplayName first. The
            // static string.Equals treats two null Ids as equal instead of throwing.
            return string.Equals(this.Id, other.Id);
        }

        #endregion


        #region Copying

        public BalanceShard Clone()
        {
            var clone = new BalanceShard();
            // The copy is built by merging into a blank shard, so every property Merge assigns is
            // copied; the merge result is discarded.
            clone.Merge(this);
            return clone;
        }

        public bool Merge(BalanceShard update)
        {
            if (update == null)
                throw new ArgumentNullException("update");

            // Holds the result of the thresholds merge, which is kept apart and OR-ed with the
            // tracker's count below.
            var changed = false;

            // Thresholds are merged into the existing instance rather than replaced, so the
            // reference stays the same. Reading update.SyncThresholds also creates an empty
            // instance on update when it had none.
            if (this.SyncThresholds.Merge(update.SyncThresholds))
                changed = true;

            // Assignments run through the setters, so only differing values raise PropertyChanged.
            // ChangeCount is read before the tracker is disposed at the end of this block.
            using (var tracker = this.GetTracker())
            {
                // Id is copied too, so merging from a shard with another Id changes this shard's
                // identity for Equals and CompareTo.
                this.Id = update.Id;
                this.Type = update.Type;
                this.ServiceId = update.ServiceId;
                this.SubServiceId = update.SubServiceId;
                this.SuggestionId = update.SuggestionId;
                this.Uri = update.Uri;
                this.LogoId = update.LogoId;
                this.DisplayName = update.DisplayName;
                this.BalanceName = update.BalanceName;
                this.BalanceNickname = update.BalanceNickname;
                this.BalanceNameUnverified = update.BalanceNameUnverified;
                this.RangeType = update.RangeType;
                this.RecordId = update.RecordId;
                this.Hidden = update.Hidden;
                this.Primary = update.Primary;
                this.Created = update.Created;
                this.Updated = update.Updated;
                this.Synced = update.Synced;
                this.Notice = update.Notice;
                this.SyncInProgress = update.SyncInProgress;
                this.SyncStatusCode = update.SyncStatusCode;
                this.SyncStatus = update.SyncStatus;
                this.Available = update.Available;
                this.Outstanding = update.Outstanding;
                this.Credit = update.Credit;

                // The |= keeps a true from the thresholds merge even when no property here
                // differed.
                changed |= tracker.ChangeCount > 0;
            }

            return changed;
        }
        #endregion
    }
}
