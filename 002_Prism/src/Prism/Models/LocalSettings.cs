/*
 * Holds a settings model of locally kept scalar values (flags, host strings, PIN data, a launch
 * count) and many last-refreshed timestamps, some single and some kept per key in string-keyed
 * dictionaries. Every scalar setter stores the value and raises OnPropertyChanged only when it
 * differs from the stored one. The Update*LastRefreshed methods compute a key for each item of a
 * collection and hand off to UpdateLastRefreshed, which stores or removes that key's timestamp.
 * Merge makes this instance match another one, replacing a dictionary's contents only when they
 * differ and copying scalars inside a change tracker, and reports whether anything changed. Clone
 * is built on Merge by merging into a fresh instance.
 */
using System;
using System.Collections.Generic;

using Prism.Models.Core;

namespace Prism.Models
{
    /// <summary>
    /// Implements IMergeable and ICloneable for its own type through Merge and Clone, and relies on
    /// OnPropertyChanged and GetTracker inherited from Model.
    /// </summary>
    public class LocalSettings
        : Model, IMergeable<LocalSettings>, ICloneable<LocalSettings>
    {
        /// <summary>
        /// Scalar fields start at their type defaults (false, null, 0, and DateTime.MinValue for
        /// each DateTime), so an untouched timestamp reads as MinValue until it is set or merged.
        /// </summary>
        private bool passwordResetInitiated;
        private string passwordResetUsername;
        private DateTime accountsLastRefreshed;
        private DateTime billersLastRefreshed;
        private DateTime manualBillersLastRefreshed;
        private DateTime paymentsLastRefreshed;
        private DateTime documentsLastRefreshed;
        private DateTime sessionLastRefreshed;
        private DateTime settingsLastRefreshed;
        private DateTime userSuggestionsLastRefreshed;
        private DateTime billerIssuesLastRefreshed;
        private DateTime helpTopicsLastRefreshed;
        private DateTime supportTreeLastRefreshed;
        private DateTime supportCasesLastRefreshed;
        private DateTime paydaysLastRefreshed;
        private DateTime receiptsLastRefreshed;
        private DateTime versionLastChecked;
        private DateTime versionLastSkipped;
        private DateTime notificationsLastRefreshed;
        private DateTime devicesLastRefreshed;
        private DateTime messagesLastRefreshed;
        private DateTime recordsLastRefreshed;
        private DateTime suggestedRecordsLastRefreshed;

        /// <summary>
        /// Per-key timestamp maps. Each is created once in the constructor and never reassigned;
        /// Merge and ResetCache change only their contents, so references handed out by the getters
        /// stay valid.
        /// </summary>
        private readonly Dictionary<string, DateTime> accountLastRefreshed;
        private readonly Dictionary<string, DateTime> billerLastRefreshed;
        private readonly Dictionary<string, DateTime> manualBillerLastRefreshed;
        private readonly Dictionary<string, DateTime> billerPaymentsLastRefreshed;
        private readonly Dictionary<string, DateTime> billerDocumentsLastRefreshed;
        private readonly Dictionary<string, DateTime> billerReceiptsLastRefreshed;
        private readonly Dictionary<string, DateTime> billerBillsLastRefreshed;
        private readonly Dictionary<string, DateTime> billerBillstubsLastRefreshed;
        private readonly Dictionary<string, DateTime> recordCategoryLastRefreshed;
        private readonly Dictionary<string, DateTime> billShardRangeLastRefreshed;
        private readonly Dictionary<string, DateTime> balanceShardRangeLastRefreshed;
        private readonly Dictionary<string, DateTime> billPaymentOptionsLastRefreshed;
        private readonly Dictionary<string, DateTime> userSuggestionLastRefreshed;
        private readonly Dictionary<string, DateTime> billerIssueLastRefreshed;
        private readonly Dictionary<string, DateTime> receiptLastRefreshed;
        private readonly Dictionary<string, DateTime> helpTopicLastRefreshed;
        private readonly Dictionary<string, DateTime> supportCaseLastRefreshed;
        private readonly Dictionary<string, DateTime> messageLastRefreshed;
        private readonly Dictionary<string, DateTime> paydayLastRefreshed;
        private readonly Dictionary<string, DateTime> notificationLastRefreshed;
        private readonly Dictionary<string, DateTime> deviceLastRefreshed;
        private readonly Dictionary<string, DateTime> recordLastRefreshed;

        /// <summary>
        /// Remaining scalar state; Merge copies each of these fields through its property setter.
        /// </summary>
        private int launches;
        private string appVersion;
        private bool integration;
        private string integrationHost;
        private string integrationFuseHost;
        private DateTime homeScreenMinimumDate;
        private DateTime homeScreenMaximumDate;
        private bool biometricsEnabled;
        private string pin;
        private int pinFailureCount;
        private DateTime pinLastEntered;
        private PinTimeout pinTimeout;
        private bool supportScreenshotDisabled;
        /// <summary>
        /// Nullable, unlike the other timestamps, so it starts as null rather than MinValue.
        /// </summary>
        private DateTime? lastCrashOccurred;
        private bool migrated;
        private DateTime upsellLastRefreshed;

        /// <summary>
        /// Creates an empty map for every keyed timestamp field, so no getter returns null and
        /// Merge, ResetCache and the update helpers can use the maps without null checks.
        /// </summary>
        public LocalSettings()
        {
            this.accountLastRefreshed = new Dictionary<string, DateTime>();
            this.billerLastRefreshed = new Dictionary<string, DateTime>();
            this.manualBillerLastRefreshed = new Dictionary<string, DateTime>();
            this.billerBillsLastRefreshed = new Dictionary<string, DateTime>();
            this.billerBillstubsLastRefreshed = new Dictionary<string, DateTime>();
            this.billerDocumentsLastRefreshed = new Dictionary<string, DateTime>();
            this.billerPaymentsLastRefreshed = new Dictionary<string, DateTime>();
            this.billerReceiptsLastRefreshed = new Dictionary<string, DateTime>();
            this.billPaymentOptionsLastRefreshed = new Dictionary<string, DateTime>();
            this.billShardRangeLastRefreshed = new Dictionary<string, DateTime>();
            this.balanceShardRangeLastRefreshed = new Dictionary<string, DateTime>();
            this.recordCategoryLastRefreshed = new Dictionary<string, DateTime>();
            this.userSuggestionLastRefreshed = new Dictionary<string, DateTime>();
            this.billerIssueLastRefreshed = new Dictionary<string, DateTime>();
            this.receiptLastRefreshed = new Dictionary<string, DateTime>();
            this.helpTopicLastRefreshed = new Dictionary<string, DateTime>();
            this.supportCaseLastRefreshed = new Dictionary<string, DateTime>();
            this.paydayLastRefreshed = new Dictionary<string, DateTime>();
            this.notificationLastRefreshed = new Dictionary<string, DateTime>();
            this.deviceLastRefreshed = new Dictionary<string, DateTime>();
            this.recordLastRefreshed = new Dictionary<string, DateTime>();
            this.messageLastRefreshed = new Dictionary<string, DateTime>();
        }

        /// <summary>
        /// Fixed at 5 and computed on each read; it has no backing field, so Merge, Clone and
        /// ResetCache never touch it, and nothing in this class compares PinFailureCount against
        /// it.
        /// </summary>
        public int MaxPinFailureCount
        {
            get { return 5; }
        }

        /// <summary>
        /// Setter pattern shared by every scalar property here: compare with the stored value and
        /// only on a difference assign and raise OnPropertyChanged, so assigning an equal value is
        /// a no-op with no notification.
        /// </summary>
        public bool PasswordResetInitiated
        {
            get { return this.passwordResetInitiated; }
            set
            {
                if (this.passwordResetInitiated != value)
                {
                    this.passwordResetInitiated = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// String != compares by value, so assigning an equal but distinct string instance does not
        /// notify, while null and an empty string count as different.
        /// </summary>
        public string PasswordResetUsername
        {
            get { return this.passwordResetUsername; }
            set
            {
                if (this.passwordResetUsername != value)
                {
                    this.passwordResetUsername = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// DateTime != compares ticks only, so a value with the same ticks but a different Kind
        /// does not notify and the stored Kind is kept. ResetCache sets this back to MinValue while
        /// clearing AccountLastRefreshed.
        /// </summary>
        public DateTime AccountsLastRefreshed
        {
            get { return this.accountsLastRefreshed; }
            set
            {
                if (this.accountsLastRefreshed != value)
                {
                    this.accountsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// ResetCache sets this back to MinValue together with clearing BillerLastRefreshed.
        /// </summary>
        public DateTime BillersLastRefreshed
        {
            get { return this.billersLastRefreshed; }
            set
            {
                if (this.billersLastRefreshed != value)
                {
                    this.billersLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime ManualBillersLastRefreshed
        {
            get { return this.manualBillersLastRefreshed; }
            set
            {
                if (this.manualBillersLastRefreshed != value)
                {
                    this.manualBillersLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime PaymentsLastRefreshed
        {
            get { return this.paymentsLastRefreshed; }
            set
            {
                if (this.paymentsLastRefreshed != value)
                {
                    this.paymentsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime DocumentsLastRefreshed
        {
            get { return this.documentsLastRefreshed; }
            set
            {
                if (this.documentsLastRefreshed != value)
                {
                    this.documentsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// One of the four timestamps ResetCache returns to MinValue, with SettingsLastRefreshed.
        /// </summary>
        public DateTime SessionLastRefreshed
        {
            get { return this.sessionLastRefreshed; }
            set
            {
                if (this.sessionLastRefreshed != value)
                {
                    this.sessionLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime SettingsLastRefreshed
        {
            get { return this.settingsLastRefreshed; }
            set
            {
                if (this.settingsLastRefreshed != value)
                {
                    this.settingsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime SupportTreeLastRefreshed
        {
            get { return this.supportTreeLastRefreshed; }
            set
            {
                if (this.supportTreeLastRefreshed != value)
                {
                    this.supportTreeLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime SupportCasesLastRefreshed
        {
            get { return this.supportCasesLastRefreshed; }
            set
            {
                if (this.supportCasesLastRefreshed != value)
                {
                    this.supportCasesLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime UserSuggestionsLastRefreshed
        {
            get { return this.userSuggestionsLastRefreshed; }
            set
            {
                if (this.userSuggestionsLastRefreshed != value)
                {
                    this.userSuggestionsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime BillerIssuesLastRefreshed
        {
            get { return this.billerIssuesLastRefreshed; }
            set
            {
                if (this.billerIssuesLastRefreshed != value)
                {
                    this.billerIssuesLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime ReceiptsLastRefreshed
        {
            get { return this.receiptsLastRefreshed; }
            set
            {
                if (this.receiptsLastRefreshed != value)
                {
                    this.receiptsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime HelpTopicsLastRefreshed
        {
            get { return this.helpTopicsLastRefreshed; }
            set
            {
                if (this.helpTopicsLastRefreshed != value)
                {
                    this.helpTopicsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime PaydaysLastRefreshed
        {
            get { return this.paydaysLastRefreshed; }
            set
            {
                if (this.paydaysLastRefreshed != value)
                {
                    this.paydaysLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime NotificationsLastRefreshed
        {
            get { return this.notificationsLastRefreshed; }
            set
            {
                if (this.notificationsLastRefreshed != value)
                {
                    this.notificationsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime DevicesLastRefreshed
        {
            get { return this.devicesLastRefreshed; }
            set
            {
                if (this.devicesLastRefreshed != value)
                {
                    this.devicesLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime MessagesLastRefreshed
        {
            get { return this.messagesLastRefreshed; }
            set
            {
                if (this.messagesLastRefreshed != value)
                {
                    this.messagesLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime RecordsLastRefreshed
        {
            get { return this.recordsLastRefreshed; }
            set
            {
                if (this.recordsLastRefreshed != value)
                {
                    this.recordsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime UpsellLastRefreshed
        {
            get { return this.upsellLastRefreshed; }
            set
            {
                if (this.upsellLastRefreshed != value)
                {
                    this.upsellLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Copied by Merge like the other timestamps; ResetCache leaves it unchanged.
        /// </summary>
        public DateTime SuggestedRecordsLastRefreshed
        {
            get { return this.suggestedRecordsLastRefreshed; }
            set
            {
                if (this.suggestedRecordsLastRefreshed != value)
                {
                    this.suggestedRecordsLastRefreshed = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns the live map, not a copy: callers can add or remove entries directly, and those
        /// edits raise no property notification from this model.
        /// </summary>
        public Dictionary<string, DateTime> RecordLastRefreshed
        {
            get { return this.recordLastRefreshed; }
        }

        public Dictionary<string, DateTime> AccountLastRefreshed
        {
            get { return this.accountLastRefreshed; }
        }

        public Dictionary<string, DateTime> BillerLastRefreshed
        {
            get { return this.billerLastRefreshed; }
        }

        public Dictionary<string, DateTime> ManualBillerLastRefreshed
        {
            get { return this.manualBillerLastRefreshed; }
        }

        /// <summary>
        /// Keys combine biller id and biller account id with an underscore; see
        /// UpdateBillerPaymentLastRefreshed.
        /// </summary>
        public Dictionary<string, DateTime> BillerPaymentsLastRefreshed
        {
            get { return this.billerPaymentsLastRefreshed; }
        }

        public Dictionary<string, DateTime> BillerDocumentsLastRefreshed
        {
            get { return this.billerDocumentsLastRefreshed; }
        }

        public Dictionary<string, DateTime> BillerReceiptsLastRefreshed
        {
            get { return this.billerReceiptsLastRefreshed; }
        }

        /// <summary>
        /// Keys are the biller id, or biller id, underscore and SubServiceId when a bill has one;
        /// see UpdateBillerBillLastRefreshed.
        /// </summary>
        public Dictionary<string, DateTime> BillerBillsLastRefreshed
        {
            get { return this.billerBillsLastRefreshed; }
        }

        public Dictionary<string, DateTime> BillerBillstubsLastRefreshed
        {
            get { return this.billerBillstubsLastRefreshed; }
        }

        public Dictionary<string, DateTime> BillPaymentOptionsLastRefreshed
        {
            get { return this.billPaymentOptionsLastRefreshed; }
        }

        /// <summary>
        /// Keyed by ShardRange.GetId of a range's year and month through
        /// UpdateShardRangeLastRefreshed.
        /// </summary>
        public Dictionary<string, DateTime> BillShardRangeLastRefreshed
        {
            get { return this.billShardRangeLastRefreshed; }
        }

        /// <summary>
        /// Keyed by BalanceShardRange.GetId of a range's type through
        /// UpdateBalanceShardRangeLastRefreshed.
        /// </summary>
        public Dictionary<string, DateTime> BalanceShardRangeLastRefreshed
        {
            get { return this.balanceShardRangeLastRefreshed; }
        }

        public Dictionary<string, DateTime> RecordCategoryLastRefreshed
        {
            get { return this.recordCategoryLastRefreshed; }
        }

        public Dictionary<string, DateTime> UserSuggestionLastRefreshed
        {
            get { return this.userSuggestionLastRefreshed; }
        }

        public Dictionary<string, DateTime> BillerIssueLastRefreshed
        {
            get { return this.billerIssueLastRefreshed; }
        }

        public Dictionary<string, DateTime> ReceiptLastRefreshed
        {
            get { return this.receiptLastRefreshed; }
        }

        public Dictionary<string, DateTime> HelpTopicLastRefreshed
        {
            get { return this.helpTopicLastRefreshed; }
        }

        public Dictionary<string, DateTime> SupportCaseLastRefreshed
        {
            get { return this.supportCaseLastRefreshed; }
        }

        public Dictionary<string, DateTime> MessageLastRefreshed
        {
            get { return this.messageLastRefreshed; }
        }

        public Dictionary<string, DateTime> PaydayLastRefreshed
        {
            get { return this.paydayLastRefreshed; }
        }

        public Dictionary<string, DateTime> NotificationLastRefreshed
        {
            get { return this.notificationLastRefreshed; }
        }

        public Dictionary<string, DateTime> DeviceLastRefreshed
        {
            get { return this.deviceLastRefreshed; }
        }

        /// <summary>
        /// The flag and the two host strings below are independent settings; nothing in this class
        /// requires a host when the flag is set.
        /// </summary>
        public bool Integration
        {
            get { return this.integration; }
            set
            {
                if (this.integration != value)
                {
                    this.integration = value;
                    OnPropertyChanged();
                }
            }
        }

        public string IntegrationHost
        {
            get { return this.integrationHost; }
            set
            {
                if (this.integrationHost != value)
                {
                    this.integrationHost = value;
                    OnPropertyChanged();
                }
            }
        }

        public string IntegrationFuseHost
        {
            get { return this.integrationFuseHost; }
            set
            {
                if (this.integrationFuseHost != value)
                {
                    this.integrationFuseHost = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime VersionLastChecked
        {
            get { return this.versionLastChecked; }
            set
            {
                if (this.versionLastChecked != value)
                {
                    this.versionLastChecked = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime VersionLastSkipped
        {
            get { return this.versionLastSkipped; }
            set
            {
                if (this.versionLastSkipped != value)
                {
                    this.versionLastSkipped = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Any int is accepted, and nothing in this class increments it, so counting launches is
        /// left to callers.
        /// </summary>
        public int Launches
        {
            get { return this.launches; }
            set
            {
                if (this.launches != value)
                {
                    this.launches = value;
                    OnPropertyChanged();
                }
            }
        }

        public string AppVersion
        {
            get { return this.appVersion; }
            set
            {
                if (this.appVersion != value)
                {
                    this.appVersion = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// No ordering is enforced between HomeScreenMinimumDate and HomeScreenMaximumDate; each
        /// setter takes any value on its own.
        /// </summary>
        public DateTime HomeScreenMinimumDate
        {
            get { return this.homeScreenMinimumDate; }
            set
            {
                if (this.homeScreenMinimumDate != value)
                {
                    this.homeScreenMinimumDate = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime HomeScreenMaximumDate
        {
            get { return this.homeScreenMaximumDate; }
            set
            {
                if (this.homeScreenMaximumDate != value)
                {
                    this.homeScreenMaximumDate = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool BiometricsEnabled
        {
            get { return this.biometricsEnabled; }
            set
            {
                if (this.biometricsEnabled != value)
                {
                    this.biometricsEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Stored as the string given; Merge and Clone copy it like any other field.
        /// </summary>
        public string Pin
        {
            get { return this.pin; }
            set
            {
                if (this.pin != value)
                {
                    this.pin = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Accepts any int, including values above MaxPinFailureCount or below zero; only the
        /// equality check decides whether a notification is raised.
        /// </summary>
        public int PinFailureCount
        {
            get { return this.pinFailureCount; }
            set
            {
                if (this.pinFailureCount != value)
                {
                    this.pinFailureCount = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime PinLastEntered
        {
            get { return this.pinLastEntered; }
            set
            {
                if (this.pinLastEntered != value)
                {
                    this.pinLastEntered = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Compared with !=, so whether a notification fires follows PinTimeout's own equality.
        /// </summary>
        public PinTimeout PinTimeout
        {
            get { return this.pinTimeout; }
            set
            {
                if (this.pinTimeout != value)
                {
                    this.pinTimeout = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SupportScreenshotDisabled
        {
            get { return this.supportScreenshotDisabled; }
            set
            {
                if (this.supportScreenshotDisabled != value)
                {
                    this.supportScreenshotDisabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nullable comparison: null to a value, a value to null, or one value to another each
        /// notify; null to null does not.
        /// </summary>
        public DateTime? LastCrashOccured
        {
            get { return this.lastCrashOccurred; }
            set
            {
                if (this.lastCrashOccurred != value)
                {
                    this.lastCrashOccurred = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Migrated
        {
            get { return this.migrated; }
            set
            {
                if (this.migrated != value)
                {
                    this.migrated = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds a fresh instance and merges this one into it. The new maps are empty, so any
        /// non-empty map here differs by count and is copied entry by entry into the clone's own
        /// dictionaries; scalars are copied through the setters. The bool returned by Merge is
        /// discarded.
        /// </summary>
        public LocalSettings Clone()
        {
            LocalSettings model = new LocalSettings();

            model.Merge(this);

            return model;
        }

		public void Reset()
		{

		}

        /// <summary>
        /// Returns only part of the state to unrefreshed: the accounts and billers timestamps go to
        /// MinValue with their per-key maps emptied, and the session and settings timestamps go to
        /// MinValue. All other timestamps and maps keep their values. The setters notify only for
        /// timestamps not already at MinValue; clearing the maps raises no notification.
        /// </summary>
        public void ResetCache()
        {
            this.AccountsLastRefreshed = DateTime.MinValue;
            this.AccountLastRefreshed.Clear();

            this.BillersLastRefreshed = DateTime.MinValue;
            this.BillerLastRefreshed.Clear();

            this.SessionLastRefreshed = DateTime.MinValue;
            this.SettingsLastRefreshed = DateTime.MinValue;
        }

        /// <summary>
        /// Makes this instance match update and reports whether anything changed. Keyed maps are
        /// compared and replaced first, outside the tracker; scalars are then assigned through
        /// their setters inside the tracker scope. Example: if only update.Launches differs, every
        /// map comparison returns false, the Launches setter stores the new value, and the
        /// tracker's count makes the result true.
        /// </summary>
        public bool Merge(LocalSettings update)
        {
            // A null update throws before any state is touched, so the failed call leaves this
            // instance as it was.
            if (update == null)
            {
                throw new ArgumentNullException("update");
            }

            // Each result is OR-ed in with |=, which does not short-circuit, so every map is still
            // merged after an earlier one already reported a difference.
            var differences = false;

            // Maps are replaced, not combined: keys present only in this instance are dropped, and
            // update's timestamps win even when they are older than the ones held here.
            differences |= this.Merge(this.AccountLastRefreshed, update.AccountLastRefreshed);
            differences |= this.Merge(this.BillerLastRefreshed, update.BillerLastRefreshed);
            differences |= this.Merge(this.RecordCategoryLastRefreshed, update.RecordCategoryLastRefreshed);
            differences |= this.Merge(this.UserSuggestionLastRefreshed, update.UserSuggestionLastRefreshed);
            differences |= this.Merge(this.BillerIssueLastRefreshed, update.BillerIssueLastRefreshed);
            differences |= this.Merge(this.ReceiptLastRefreshed, update.ReceiptLastRefreshed);
            differences |= this.Merge(this.HelpTopicLastRefreshed, update.HelpTopicLastRefreshed);
            differences |= this.Merge(this.PaydayLastRefreshed, update.PaydayLastRefreshed);
            differences |= this.Merge(this.NotificationLastRefreshed, update.NotificationLastRefreshed);
            differences |= this.Merge(this.DeviceLastRefreshed, update.DeviceLastRefreshed);
            differences |= this.Merge(this.ManualBillerLastRefreshed, update.ManualBillerLastRefreshed);
            differences |= this.Merge(this.RecordLastRefreshed, update.RecordLastRefreshed);
            differences |= this.Merge(this.MessageLastRefreshed, update.MessageLastRefreshed);
            differences |= this.Merge(this.SupportCaseLastRefreshed, update.SupportCaseLastRefreshed);

            differences |= this.Merge(this.BillerBillsLastRefreshed, update.BillerBillsLastRefreshed);
            differences |= this.Merge(this.BillerBillstubsLastRefreshed, update.BillerBillstubsLastRefreshed);
            differences |= this.Merge(this.BillerDocumentsLastRefreshed, update.BillerDocumentsLastRefreshed);
            differences |= this.Merge(this.BillerPaymentsLastRefreshed, update.BillerPaymentsLastRefreshed);
            differences |= this.Merge(this.BillerReceiptsLastRefreshed, update.BillerReceiptsLastRefreshed);
            differences |= this.Merge(this.BillShardRangeLastRefreshed, update.BillShardRangeLastRefreshed);
            differences |= this.Merge(this.BalanceShardRangeLastRefreshed, update.BalanceShardRangeLastRefreshed);

            // Scalar copies run inside the tracker returned by GetTracker, and the using block
            // disposes it only after ChangeCount has been read below.
            using (var changeTracker = this.GetTracker())
            {
                // Each assignment goes through the property setter, so only values that actually
                // differ are stored and notified.
                this.AppVersion = update.AppVersion;

                this.AccountsLastRefreshed = update.AccountsLastRefreshed;

                this.BillersLastRefreshed = update.BillersLastRefreshed;
                this.BiometricsEnabled = update.BiometricsEnabled;
                this.HomeScreenMinimumDate = update.HomeScreenMinimumDate;
                this.HomeScreenMaximumDate = update.HomeScreenMaximumDate;
                this.Integration = update.Integration;
                this.IntegrationFuseHost = update.IntegrationFuseHost;
                this.IntegrationHost = update.IntegrationHost;
                this.Launches = update.Launches;
                this.PasswordResetInitiated = update.PasswordResetInitiated;
                this.PasswordResetUsername = update.PasswordResetUsername;
                this.Pin = update.Pin;
                this.PinFailureCount = update.PinFailureCount;
                this.PinLastEntered = update.PinLastEntered;
                this.PinTimeout = update.PinTimeout;

                // Each line takes update's value as is, without comparing which timestamp is
                // later, so an older value in update overwrites a newer one here.
                this.SessionLastRefreshed = update.SessionLastRefreshed;
                this.SettingsLastRefreshed = update.SettingsLastRefreshed;
                this.SupportTreeLastRefreshed = update.SupportTreeLastRefreshed;
                this.SupportCasesLastRefreshed = update.SupportCasesLastRefreshed;
                this.UserSuggestionsLastRefreshed = update.UserSuggestionsLastRefreshed;
                this.BillerIssuesLastRefreshed = update.BillerIssuesLastRefreshed;
                this.PaydaysLastRefreshed = update.PaydaysLastRefreshed;
                this.ReceiptsLastRefreshed = update.ReceiptsLastRefreshed;
                this.PaymentsLastRefreshed = update.PaymentsLastRefreshed;
                this.DocumentsLastRefreshed = update.DocumentsLastRefreshed;
                this.HelpTopicsLastRefreshed = update.HelpTopicsLastRefreshed;
                this.VersionLastChecked = update.VersionLastChecked;
                this.VersionLastSkipped = update.VersionLastSkipped;
                this.NotificationsLastRefreshed = update.NotificationsLastRefreshed;
                this.DevicesLastRefreshed = update.DevicesLastRefreshed;
                this.SupportScreenshotDisabled = update.SupportScreenshotDisabled;
                this.LastCrashOccured = update.LastCrashOccured;
                this.ManualBillersLastRefreshed = update.ManualBillersLastRefreshed;
                this.RecordsLastRefreshed = update.RecordsLastRefreshed;
                this.SuggestedRecordsLastRefreshed = update.SuggestedRecordsLastRefreshed;
                this.MessagesLastRefreshed = update.MessagesLastRefreshed;
                this.Migrated = update.Migrated;
                this.UpsellLastRefreshed = update.UpsellLastRefreshed;

                // The count is read before the tracker is disposed; any count above zero makes the
                // result true even when no map differed.
                differences |= (changeTracker.ChangeCount > 0);
            }

            // True when any map was replaced or the tracker counted a change; false when both
            // instances already matched on everything this method compares.
            return differences;
        }

        /// <summary>
        /// Every listed account gets the same updated time under its Id; a null updated removes
        /// those Ids instead. A null or empty collection changes nothing.
        /// </summary>
        public void UpdateAccountLastRefreshed(IEnumerable<Account> accounts, DateTime? updated)
        {
            this.UpdateLastRefreshed(accounts, this.AccountLastRefreshed, a => a.Id, a => updated);
        }

        /// <summary>
        /// Same contract as UpdateAccountLastRefreshed, for billers keyed by Id.
        /// </summary>
        public void UpdateBillerLastRefreshed(IEnumerable<Biller> billers, DateTime? updated)
        {
            this.UpdateLastRefreshed(billers, this.BillerLastRefreshed, b => b.Id, b => updated);
        }

        /// <summary>
        /// Writes to the manual biller map, kept apart from BillerLastRefreshed though both are
        /// keyed by Id.
        /// </summary>
        public void UpdateManualBillerLastRefreshed(IEnumerable<ManualBiller> billers, DateTime? updated)
        {
            this.UpdateLastRefreshed(billers, this.ManualBillerLastRefreshed, b => b.Id, b => updated);
        }

        /// <summary>
        /// Key per bill is billerId alone when SubServiceId is null or empty, otherwise billerId,
        /// underscore, SubServiceId. Example: billerId B with bills whose SubServiceId is empty and
        /// S1 yields keys B and B_S1, both set to updated; bills sharing a key rewrite one entry
        /// with the same value.
        /// </summary>
        public void UpdateBillerBillLastRefreshed(IEnumerable<Bill> bills, string billerId, DateTime? updated)
        {
            this.UpdateLastRefreshed(bills, this.BillerBillsLastRefreshed, b => String.IsNullOrEmpty(b.SubServiceId) ? billerId : billerId + "_" + b.SubServiceId, b => updated);
        }

        /// <summary>
        /// Every billstub maps to the same billerId key, so the items matter only by being present:
        /// one or more billstubs write a single entry, and a null or empty collection writes none.
        /// </summary>
        public void UpdateBillerBillstubLastRefreshed(IEnumerable<Billstub> billstubs, string billerId, DateTime? updated)
        {
            this.UpdateLastRefreshed(billstubs, this.BillerBillstubsLastRefreshed, b => billerId, b => updated);
        }

        /// <summary>
        /// Same keying as bills: billerId, or billerId, underscore and SubServiceId for documents
        /// that carry a sub-service.
        /// </summary>
        public void UpdateBillerDocumentLastRefreshed(IEnumerable<Document> documents, string billerId, DateTime? updated)
        {
            this.UpdateLastRefreshed(documents, this.BillerDocumentsLastRefreshed, b => String.IsNullOrEmpty(b.SubServiceId) ? billerId : billerId + "_" + b.SubServiceId, b => updated);
        }

        /// <summary>
        /// The key ignores the payment itself and is billerId, underscore, billerAccountId; B and
        /// A1 give B_A1. Any non-empty collection writes or removes that single key, while an empty
        /// one leaves the map as it was.
        /// </summary>
        public void UpdateBillerPaymentLastRefreshed(IEnumerable<Payment> payments, string billerId, string billerAccountId, DateTime? updated)
        {
            this.UpdateLastRefreshed(payments, this.BillerPaymentsLastRefreshed, b => billerId + "_" + billerAccountId, b => updated);
        }

        /// <summary>
        /// Key per receipt uses the receipt's own BillerAccountId: billerId B with receipts for
        /// accounts A1 and A2 gives keys B_A1 and B_A2.
        /// </summary>
        public void UpdateBillerReceiptLastRefreshed(IEnumerable<Receipt> receipts, string billerId, DateTime? updated)
        {
            this.UpdateLastRefreshed(receipts, this.BillerReceiptsLastRefreshed, b => billerId + "_" + b.BillerAccountId, b => updated);
        }

        /// <summary>
        /// Takes Biller items but writes to UserSuggestionLastRefreshed by Id, separate from
        /// BillerLastRefreshed.
        /// </summary>
        public void UpdateUserSuggestionLastRefreshed(IEnumerable<Biller> suggestions, DateTime? updated)
        {
            this.UpdateLastRefreshed(suggestions, this.UserSuggestionLastRefreshed, s => s.Id, s => updated);
        }

        /// <summary>
        /// Key comes from ShardRange.GetId on each range's Year and Month, so ranges with the same
        /// pair share one entry.
        /// </summary>
        public void UpdateShardRangeLastRefreshed(IEnumerable<ShardRange> ranges, DateTime? updated)
        {
            this.UpdateLastRefreshed(ranges, this.BillShardRangeLastRefreshed, s => ShardRange.GetId(s.Year, s.Month), s => updated);
        }

        /// <summary>
        /// Key comes from BalanceShardRange.GetId on each range's Type, so ranges of the same type
        /// share one entry.
        /// </summary>
        public void UpdateBalanceShardRangeLastRefreshed(IEnumerable<BalanceShardRange> ranges, DateTime? updated)
        {
            this.UpdateLastRefreshed(ranges, this.BalanceShardRangeLastRefreshed, s => BalanceShardRange.GetId(s.Type), s => updated);
        }

        /// <summary>
        /// Id-keyed, with the same contract as UpdateAccountLastRefreshed.
        /// </summary>
        public void UpdateBillerIssueLastRefreshed(IEnumerable<BillerIssue> issues, DateTime? updated)
        {
            this.UpdateLastRefreshed(issues, this.BillerIssueLastRefreshed, s => s.Id, s => updated);
        }

        /// <summary>
        /// Id-keyed device map, same contract as the account update.
        /// </summary>
        public void UpdateDeviceLastRefreshed(IEnumerable<Device> devices, DateTime? updated)
        {
            this.UpdateLastRefreshed(devices, this.DeviceLastRefreshed, s => s.Id, s => updated);
        }

        /// <summary>
        /// Id-keyed record map; RecordsLastRefreshed, the single timestamp, is not changed here.
        /// </summary>
        public void UpdateRecordLastRefreshed(IEnumerable<Record> records, DateTime? updated)
        {
            this.UpdateLastRefreshed(records, this.RecordLastRefreshed, s => s.Id, s => updated);
        }

        /// <summary>
        /// Writes to ReceiptLastRefreshed by receipt Id, unlike UpdateBillerReceiptLastRefreshed,
        /// which keys by biller and account.
        /// </summary>
        public void UpdateReceiptLastRefreshed(IEnumerable<Receipt> receipts, DateTime? updated)
        {
            this.UpdateLastRefreshed(receipts, this.ReceiptLastRefreshed, s => s.Id, s => updated);
        }

        /// <summary>
        /// Id-keyed help topic map; HelpTopicsLastRefreshed is not changed here.
        /// </summary>
        public void UpdateHelpTopicLastRefreshed(IEnumerable<HelpTopic> topics, DateTime? updated)
        {
            this.UpdateLastRefreshed(topics, this.HelpTopicLastRefreshed, s => s.Id, s => updated);
        }

        /// <summary>
        /// Id-keyed support case map; SupportCasesLastRefreshed is not changed here.
        /// </summary>
        public void UpdateSupportCaseLastRefreshed(IEnumerable<SupportCase> cases, DateTime? updated)
        {
            this.UpdateLastRefreshed(cases, this.SupportCaseLastRefreshed, s => s.Id, s => updated);
        }

        /// <summary>
        /// Id-keyed payday map; PaydaysLastRefreshed is not changed here.
        /// </summary>
        public void UpdatePaydayLastRefreshed(IEnumerable<Payday> paydays, DateTime? updated)
        {
            this.UpdateLastRefreshed(paydays, this.PaydayLastRefreshed, s => s.Id, s => updated);
        }

        /// <summary>
        /// Id-keyed notification map; NotificationsLastRefreshed is not changed here.
        /// </summary>
        public void UpdateNotificationLastRefreshed(IEnumerable<Notification> notifications, DateTime? updated)
        {
            this.UpdateLastRefreshed(notifications, this.NotificationLastRefreshed, s => s.Id, s => updated);
        }

        /// <summary>
        /// Shared worker for all the Update*LastRefreshed methods: for each item it gets the key
        /// from callbackId and the time from callbackTimestamp, then stores or deletes that key.
        /// Items run in enumeration order, so when several map to one key the last one decides; the
        /// callers here pass the same time for every item.
        /// </summary>
        private void UpdateLastRefreshed<TItem>(IEnumerable<TItem> items,
            Dictionary<string, DateTime> timestamps, Func<TItem, string> callbackId,
            Func<TItem, DateTime?> callbackTimestamp)
        {
            // A null collection is treated like an empty one: no keys are touched.
            if (items != null)
            {
                foreach (var item in items)
                {
                    // A null key makes the dictionary throw ArgumentNullException on the write or
                    // remove, stopping the loop with earlier items already applied.
                    var id = callbackId(item);
                    var timestamp = callbackTimestamp(item);
                    if (timestamp != null)
                    {
                        // Indexer assignment inserts a new key or overwrites an existing one, so
                        // refreshing a key that is already present never throws.
                        timestamps[id] = timestamp.Value;
                    }
                    else
                    {
                        // A null timestamp deletes the key; Remove on an absent key just returns
                        // false, so items never recorded pass without error.
                        timestamps.Remove(id);
                    }
                }
            }
        }

        /// <summary>
        /// Makes dictionary1 an entry-for-entry copy of dictionary2 when they differ and returns
        /// whether they did. Example: {a: t1} against {a: t2} passes the count check, finds a's
        /// value differs, clears dictionary1 and adds a: t2, returning true. Identical maps return
        /// false and leave dictionary1 untouched.
        /// </summary>
        private bool Merge<TKey>(Dictionary<TKey, DateTime> dictionary1, Dictionary<TKey, DateTime> dictionary2)
        {
            // Different sizes already prove a difference, so both entry scans below are skipped.
            var differences = (dictionary1.Count != dictionary2.Count);

            if (!differences)
            {
                // Each dictionary2 key must exist in dictionary1 with an equal value; a missing
                // key or a different value ends the scan. DateTime equality compares ticks only,
                // so values differing just in Kind count as equal.
                foreach (var valuePair in dictionary2)
                {
                    DateTime dictionary1Value;
                    if (dictionary1.TryGetValue(valuePair.Key, out dictionary1Value))
                    {
                        if (valuePair.Value == dictionary1Value)
                        {
                            continue;
                        }
                    }

                    differences = true;
                    break;
                }
            }

            if (!differences)
            {
                // Repeats the check from dictionary1's side, and runs only when the first scan
                // found nothing.
                foreach (var valuePair in dictionary1)
                {
                    DateTime dictionary2Value;
                    if (dictionary2.TryGetValue(valuePair.Key, out dictionary2Value))
                    {
                        if (valuePair.Value == dictionary2Value)
                        {
                            continue;
                        }
                    }

                    differences = true;
                    break;
                }
            }

            if (differences)
            {
                // Clears and refills instead of reassigning, since the maps are readonly fields
                // and callers may hold these same instances. Add cannot meet a duplicate because
                // dictionary1 was just emptied and both maps in this class use the default
                // comparer.
                dictionary1.Clear();

                foreach (var valuePair in dictionary2)
                {
                    dictionary1.Add(valuePair.Key, valuePair.Value);
                }
            }

            return differences;
        }
    }
}
