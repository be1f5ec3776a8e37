using System;
using Prism.Models.Core;

namespace Prism.Models
{
    /// <summary>
    /// Holds one user's settings. Every setter raises a property-changed notification only when the
    /// stored value actually differs, so assigning the same value is silent; Merge relies on this
    /// to count real changes.
    /// </summary>
    public class Settings : Model, IMergeable<Settings>, ICloneable<Settings>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Settings()
        {
            // Nothing
        }

        /// <summary>
        /// Date this setting was last accessed
        /// </summary>
        public DateTime Accessed
        {
            get { return accessed; }
            set
            {
                // DateTime values are compared by value, so reassigning the same timestamp is
                // silent. The comparison looks at ticks only, so two values that differ only in
                // Kind count as equal and no change is raised.
                if (accessed != value)
                {
                    accessed = value;
                    OnPropertyChanged(nameof(Accessed));
                }
            }
        }

        /// <summary>
        /// True if calendar synchronization feature is enabled
        /// </summary>
        public bool CalendarEnabled
        {
            get { return calendarEnabled; }
            set
            {
                if (calendarEnabled != value)
                {
                    calendarEnabled = value;
                    OnPropertyChanged(nameof(CalendarEnabled));
                }
            }
        }

        /// <summary>
        /// Date this setting was created
        /// </summary>
        public DateTime Created
        {
            get { return created; }
            set
            {
                if (created != value)
                {
                    created = value;
                    OnPropertyChanged(nameof(Created));
                }
            }
        }

        /// <summary>
        /// A registered email address for receiving enhanced notifications
        /// </summary>
        public string EmailAddress
        {
            get { return emailAddress; }
            set
            {
                // String comparison here is ordinal and case-sensitive. A change only in letter
                // case counts as a change, and so does moving between null and an empty string.
                if (emailAddress != value)
                {
                    emailAddress = value;
                    OnPropertyChanged(nameof(EmailAddress));
                }
            }
        }

        /// <summary>
        /// True if daily account digest email may be sent, otherwise false.
        /// </summary>
        public bool EmailDigestEnabled
        {
            get { return emailDigestEnabled; }
            set
            {
                if (emailDigestEnabled != value)
                {
                    emailDigestEnabled = value;
                    OnPropertyChanged(nameof(EmailDigestEnabled));
                }
            }
        }

        /// <summary>
        /// True if marketing email may be sent.
        /// </summary>
        public bool EmailMarketingEnabled
        {
            get { return emailMarketingEnabled; }
            set
            {
                if (emailMarketingEnabled != value)
                {
                    emailMarketingEnabled = value;
                    OnPropertyChanged(nameof(EmailMarketingEnabled));
                }
            }
        }

        /// <summary>
        /// True if email offers are allowed.
        /// </summary>
        public bool EmailOffersEnabled
        {
            get { return emailOffersEnabled; }
            set
            {
                if (emailOffersEnabled != value)
                {
                    emailOffersEnabled = value;
                    OnPropertyChanged(nameof(EmailOffersEnabled));
                }
            }
        }

        /// <summary>
        /// True if product news may be emailed.
        /// Valid only if email address is registered.
        /// </summary>
        public bool EmailProductNewsEnabled
        {
            // The summary says this is valid only for a registered address, but the setter does
            // not check EmailRegistered, so any combination can be stored.
            get { return emailProductNewsEnabled; }
            set
            {
                if (emailProductNewsEnabled != value)
                {
                    emailProductNewsEnabled = value;
                    OnPropertyChanged(nameof(EmailProductNewsEnabled));
                }
            }
        }

        /// <summary>
        /// True if email tips are allowed.
        /// </summary>
        public bool EmailTipsEnabled
        {
            get { return emailTipsEnabled; }
            set
            {
                if (emailTipsEnabled != value)
                {
                    emailTipsEnabled = value;
                    OnPropertyChanged(nameof(EmailTipsEnabled));
                }
            }
        }

        /// <summary>
        /// True if email bill notifications are allowed.
        /// </summary>
        public bool EmailBillsEnabled
        {
            get { return emailBillsEnabled; }
            set
            {
                if (emailBillsEnabled != value)
                {
                    emailBillsEnabled = value;
                    OnPropertyChanged(nameof(EmailBillsEnabled));
                }
            }
        }

        /// <summary>
        /// True if email application reminders are allowed.
        /// </summary>
        public bool EmailAppRemindersEnabled
        {
            get { return emailAppRemindersEnabled; }
            set
            {
                if (emailAppRemindersEnabled != value)
                {
                    emailAppRemindersEnabled = value;
                    OnPropertyChanged(nameof(EmailAppRemindersEnabled));
                }
            }
        }

        /// <summary>
        /// True if email biller notifications are allowed.
        /// </summary>
        public bool EmailBillerProblemsEnabled
        {
            get { return emailBillerProblemsEnabled; }
            set
            {
                if (emailBillerProblemsEnabled != value)
                {
                    emailBillerProblemsEnabled = value;
                    OnPropertyChanged(nameof(EmailBillerProblemsEnabled));
                }
            }
        }

        /// <summary>
        /// True if the email account has been registered.
        /// </summary>
        public bool EmailRegistered
        {
            get { return emailRegistered; }
            set
            {
                if (emailRegistered != value)
                {
                    emailRegistered = value;
                    OnPropertyChanged(nameof(EmailRegistered));
                }
            }
        }

        /// <summary>
        /// True if email information may be sent.
        /// </summary>
        public bool EmailInformationEnabled
        {
            // The property and its backing field use different names. Any rename has to keep the
            // nameof argument in step with the property name, or listeners will be notified under
            // the wrong name.
            get { return emailInformationalEnabled; }
            set
            {
                if (emailInformationalEnabled != value)
                {
                    emailInformationalEnabled = value;
                    OnPropertyChanged(nameof(EmailInformationEnabled));
                }
            }
        }

        /// <summary>
        /// True if the first run screen has been viewed
        /// </summary>
        public bool FirstRunViewed
        {
            get { return firstRunViewed; }
            set
            {
                if (firstRunViewed != value)
                {
                    firstRunViewed = value;
                    OnPropertyChanged(nameof(FirstRunViewed));
                }
            }
        }

        /// <summary>
        /// True if the picker on the first run screen has been viewed
        /// </summary>
        public bool FirstRunPickerViewed
        {
            get { return firstRunPickerViewed; }
            set
            {
                if (firstRunPickerViewed != value)
                {
                    firstRunPickerViewed = value;
                    OnPropertyChanged(nameof(FirstRunPickerViewed));
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of home screen view to show.
        /// </summary>
        public HomeScreenView HomeScreenView
        {
            get { return homeScreenView; }
            set
            {
                // Left unset, this holds the enum's default value.
                if (homeScreenView != value)
                {
                    homeScreenView = value;
                    OnPropertyChanged(nameof(HomeScreenView));
                }
            }
        }

        /// <summary>
        /// True if the user has been verified
        /// </summary>
        public bool IsVerified
        {
            get { return isVerified; }
            set
            {
                if (isVerified != value)
                {
                    isVerified = value;
                    OnPropertyChanged(nameof(IsVerified));
                }
            }
        }

        /// <summary>
        /// Gets a maximum verification code length.
        /// </summary>
        public static int MaxVerificationCodeLength
        {
            // This is a fixed limit shared by all instances. It is static, so Merge and Clone
            // never copy it and it raises no notifications.
            get { return 5; }
        }

        /// <summary>
        /// True if notifications are enabled
        /// </summary>
        public bool NotificationsEnabled
        {
            // No setter here links this master flag to the individual notification flags, so
            // turning it off leaves them as they are.
            get { return notificationsEnabled; }
            set
            {
                if (notificationsEnabled != value)
                {
                    notificationsEnabled = value;
                    OnPropertyChanged(nameof(NotificationsEnabled));
                }
            }
        }

        /// <summary>
        /// True if enhanced marketing notifications are enabled
        /// </summary>
        public bool NotificationsMarketingEnabled
        {
            get { return notificationsMarketingEnabled; }
            set
            {
                if (notificationsMarketingEnabled != value)
                {
                    notificationsMarketingEnabled = value;
                    OnPropertyChanged(nameof(NotificationsMarketingEnabled));
                }
            }
        }

        /// <summary>
        /// True if enhanced product news notifications are enabled
        /// </summary>
        public bool NotificationsProductNewsEnabled
        {
            get { return notificationsProductNewsEnabled; }
            set
            {
                if (notificationsProductNewsEnabled != value)
                {
                    notificationsProductNewsEnabled = value;
                    OnPropertyChanged(nameof(NotificationsProductNewsEnabled));
                }
            }
        }

        /// <summary>
        /// True if enhanced "Current Offers" newsletter notifications are enabled.
        /// </summary>
        public bool NotificationsOffersEnabled
        {
            get { return notificationsOffersEnabled; }
            set
            {
                if (notificationsOffersEnabled != value)
                {
                    notificationsOffersEnabled = value;
                    OnPropertyChanged(nameof(NotificationsOffersEnabled));
                }
            }
        }

        /// <summary>
        /// True if enhanced Tips notifications are enabled
        /// </summary>
        public bool NotificationsTipsEnabled
        {
            get { return notificationsTipsEnabled; }
            set
            {
                if (notificationsTipsEnabled != value)
                {
                    notificationsTipsEnabled = value;
                    OnPropertyChanged(nameof(NotificationsTipsEnabled));
                }
            }
        }

        /// <summary>
        /// True if enhanced transaction notifications are enabled.
        /// </summary>
        public bool NotificationsTransactionsEnabled
        {
            get { return notificationsTransactionsEnabled; }
            set
            {
                if (notificationsTransactionsEnabled != value)
                {
                    notificationsTransactionsEnabled = value;
                    OnPropertyChanged(nameof(NotificationsTransactionsEnabled));
                }
            }
        }

        /// <summary>
        /// True if enhanced notifications about payment confirmations are enabled
        /// </summary>
        public bool NotificationsPaymentConfirmationsEnabled
        {
            get { return notificationsPaymentConfirmationsEnabled; }
            set
            {
                if (notificationsPaymentConfirmationsEnabled != value)
                {
                    notificationsPaymentConfirmationsEnabled = value;
                    OnPropertyChanged(nameof(NotificationsPaymentConfirmationsEnabled));
                }
            }
        }

        /// <summary>
        /// True if enhanced bill indicator notifications are enabled
        /// </summary>
        public bool NotificationsBillsEnabled
        {
            get { return notificationsBillsEnabled; }
            set
            {
                if (notificationsBillsEnabled != value)
                {
                    notificationsBillsEnabled = value;
                    OnPropertyChanged(nameof(NotificationsBillsEnabled));
                }
            }
        }

        /// <summary>
        /// True if potential quick pay payees are available
        /// </summary>
        public bool PayAnytimeAvailable
        {
            get { return payAnytimeAvailable; }
            set
            {
                if (payAnytimeAvailable != value)
                {
                    payAnytimeAvailable = value;
                    OnPropertyChanged(nameof(PayAnytimeAvailable));
                }
            }
        }

        /// <summary>
        /// True if first run "Pay a Bill" has been viewed
        /// </summary>
        public bool PayBillViewed
        {
            get { return payBillViewed; }
            set
            {
                if (payBillViewed != value)
                {
                    payBillViewed = value;
                    OnPropertyChanged(nameof(PayBillViewed));
                }
            }
        }

        /// <summary>
        /// True if biometrics are enabled
        /// </summary>
        public bool PaymentBiometricsRequired
        {
            get { return paymentBiometricsRequired; }
            set
            {
                if (paymentBiometricsRequired != value)
                {
                    paymentBiometricsRequired = value;
                    OnPropertyChanged(nameof(PaymentBiometricsRequired));
                }
            }
        }

        /// <summary>
        /// The date/time of when the privacy policy was last accepted
        /// </summary>
        public DateTime? PrivacyAccepted
        {
            // Null means the privacy policy has never been accepted. Setting a value back to null
            // counts as a change and is reported.
            get { return privacyAccepted; }
            set
            {
                if (privacyAccepted != value)
                {
                    privacyAccepted = value;
                    OnPropertyChanged(nameof(PrivacyAccepted));
                }
            }
        }

        /// <summary>
        /// The timestamp (in UTC) for when the user dismissed the nudge to review the app, if at all
        /// </summary>
        public DateTime? ReviewDismissed
        {
            // This stays null until the review nudge has been dismissed. The lifted comparison
            // treats null and a set time as different, so clearing it raises a notification.
            get { return reviewDismissed; }
            set
            {
                if (reviewDismissed != value)
                {
                    reviewDismissed = value;
                    OnPropertyChanged(nameof(ReviewDismissed));
                }
            }
        }

        /// <summary>
        /// The number of times the user has manually dismissed the nudge to review the app.
        /// </summary>
        public int ReviewDismissCount
        {
            // The count is stored as given, with no lower or upper bound enforced, so callers keep
            // it non-negative and increment it themselves.
            get { return reviewDismissCount; }
            set
            {
                if (reviewDismissCount != value)
                {
                    reviewDismissCount = value;
                    OnPropertyChanged(nameof(ReviewDismissCount));
                }
            }
        }

        /// <summary>
        /// The profile data
        /// </summary>
        public Profile Profile
        {
            // The profile is created lazily on first read, so callers and Merge never see null
            // even when nothing has been assigned. Assigning null is stored as-is, but the next
            // read replaces it with a new, empty profile.
            get
            {
                // This creation raises no change notification, so reading Profile inside an open
                // tracker does not add to its count.
                if (profile == null)
                {
                    profile = new Profile();
                }

                return profile;
            }
            set
            {
                // Profiles are compared by reference, not by content. Assigning a different
                // instance with the same data still raises a change, and changing data inside the
                // same instance raises none here.
                if (!ReferenceEquals(profile, value))
                {
                    profile = value;
                    OnPropertyChanged(nameof(Profile));
                }
            }
        }

        /// <summary>
        /// The branding theme
        /// </summary>
        public Theme Theme
        {
            get { return theme; }
            set
            {
                // Theme is compared with !=, so how equal themes are detected depends on how that
                // type defines equality.
                if (theme != value)
                {
                    theme = value;
                    OnPropertyChanged(nameof(Theme));
                }
            }
        }

        /// <summary>
        /// The date/time of when the terms of service were last accepted
        /// </summary>
        public DateTime? TermsAccepted
        {
            // Null means the terms have never been accepted. As with PrivacyAccepted, Merge copies
            // null across and so can clear an acceptance held here.
            get { return termsAccepted; }
            set
            {
                if (termsAccepted != value)
                {
                    termsAccepted = value;
                    OnPropertyChanged(nameof(TermsAccepted));
                }
            }
        }

        /// <summary>
        /// The date/time of when the upsell nudge has been dismissed
        /// </summary>
        public DateTime? UpsellDismissed
        {
            get { return upsellDismissed; }
            set
            {
                if (upsellDismissed != value)
                {
                    upsellDismissed = value;
                    OnPropertyChanged(nameof(UpsellDismissed));
                }
            }
        }

        /// <summary>
        /// User name
        /// </summary>
        public string Username
        {
            get { return username; }
            set
            {
                // The comparison is case-sensitive, so a username that differs only in letter case
                // still raises a change.
                if (username != value)
                {
                    username = value;
                    OnPropertyChanged(nameof(Username));
                }
            }
        }

        /// <summary>
        /// New user name (has not yet been verified/updated)
        /// </summary>
        public string UsernamePending
        {
            get { return usernamePending; }
            set
            {
                if (usernamePending != value)
                {
                    usernamePending = value;
                    OnPropertyChanged(nameof(UsernamePending));
                }
            }
        }

        /// <summary>
        /// Date of the last possible update
        /// </summary>
        public DateTime Updated
        {
            get { return updated; }
            set
            {
                if (updated != value)
                {
                    updated = value;
                    OnPropertyChanged(nameof(Updated));
                }
            }
        }

        /// <summary>
        /// The virtual payment enrollment status.
        /// </summary>
        public VirtualPaymentEnrollmentStatus VirtualPaymentEnrollmentStatus
        {
            get { return virtualPaymentEnrollmentStatus; }
            set
            {
                // The enrollment status is stored exactly as set, and no check here ties it to the
                // other flags.
                if (virtualPaymentEnrollmentStatus != value)
                {
                    virtualPaymentEnrollmentStatus = value;
                    OnPropertyChanged(nameof(VirtualPaymentEnrollmentStatus));
                }
            }
        }

        /// <summary>
        /// Zip code
        /// </summary>
        public string ZipCode
        {
            get { return zipCode; }
            set
            {
                // The zip code is stored as given, with no format or length checks applied.
                if (zipCode != value)
                {
                    zipCode = value;
                    OnPropertyChanged(nameof(ZipCode));
                }
            }
        }

        #region ICloneable<Settings> methods

        /// <summary>
        /// Clones the current instance and returns the clone.
        /// </summary>
        public Settings Clone()
        {
            // The clone starts as a fresh instance and takes every value through Merge. Each field
            // on the clone therefore ends up equal to this one, and Profile is merged into the
            // clone's own new profile instead of the reference being shared. A new field left out
            // of Merge will also be missing from clones.
            var clone = new Settings();
            // The result of Merge is ignored here, because a fresh instance almost always differs
            // and the caller only wants the copy.
            clone.Merge(this);
            return clone;
        }

        #endregion ICloneable<Settings> methods

        #region IMergeable methods

        /// <summary>
        /// Merges the update into the current instance.
        /// </summary>
        /// <param name="update">The update.</param>
        /// <returns>True if change occurred</returns>
        /// <exception cref="ArgumentNullException">update</exception>
        public bool Merge(Settings update)
        {
            // A null update is rejected before anything is changed, so a failed call leaves this
            // instance untouched.
            if (update == null)
            {
                throw new ArgumentNullException(nameof(update));
            }

            var modified = false;

            // The profile is merged before the tracker is opened, so its changes are not counted
            // by the tracker; they are carried into the result through this flag instead. Reading
            // Profile on either side never yields null, because the getter creates an empty
            // profile on first access.
            if (Profile.Merge(update.Profile))
            {
                modified = true;
            }

            // The tracker counts property-changed notifications raised while it is open. Since
            // setters stay silent when the value is equal, the count reflects only the fields that
            // really changed. Any assignment placed after the using block would change state
            // without affecting the result.
            using (var tracker = GetTracker())
            {
                // Every field except Profile is copied as a plain assignment, so the update wins
                // outright, nulls included. A null EmailAddress or ZipCode in the update clears
                // the value here rather than being skipped.
                Accessed = update.Accessed;
                CalendarEnabled = update.CalendarEnabled;
                Created = update.Created;
                EmailAddress = update.EmailAddress;
                EmailDigestEnabled = update.EmailDigestEnabled;
                EmailMarketingEnabled = update.EmailMarketingEnabled;
                EmailOffersEnabled = update.EmailOffersEnabled;
                EmailProductNewsEnabled = update.EmailProductNewsEnabled;
                EmailTipsEnabled = update.EmailTipsEnabled;
                EmailBillsEnabled = update.EmailBillsEnabled;
                EmailAppRemindersEnabled = update.EmailAppRemindersEnabled;
                EmailBillerProblemsEnabled = update.EmailBillerProblemsEnabled;
                EmailRegistered = update.EmailRegistered;
                EmailInformationEnabled = update.EmailInformationEnabled;
                FirstRunPickerViewed = update.FirstRunPickerViewed;
                FirstRunViewed = update.FirstRunViewed;
                HomeScreenView = update.HomeScreenView;
                IsVerified = update.IsVerified;
                NotificationsEnabled = update.NotificationsEnabled;
                NotificationsMarketingEnabled = update.NotificationsMarketingEnabled;
                NotificationsProductNewsEnabled = update.NotificationsProductNewsEnabled;
                NotificationsOffersEnabled = update.NotificationsOffersEnabled;
                NotificationsTipsEnabled = update.NotificationsTipsEnabled;
                NotificationsTransactionsEnabled = update.NotificationsTransactionsEnabled;
                NotificationsPaymentConfirmationsEnabled = update.NotificationsPaymentConfirmationsEnabled;
                NotificationsBillsEnabled = update.NotificationsBillsEnabled;
                PayAnytimeAvailable = update.PayAnytimeAvailable;
                PayBillViewed = update.PayBillViewed;
                PaymentBiometricsRequired = update.PaymentBiometricsRequired;
                PrivacyAccepted = update.PrivacyAccepted;
                ReviewDismissed = update.ReviewDismissed;
                ReviewDismissCount = update.ReviewDismissCount;
                TermsAccepted = update.TermsAccepted;
                Theme = update.Theme;
                Updated = update.Updated;
                UpsellDismissed = update.UpsellDismissed;
                // Username and UsernamePending are copied independently, so a pending name in the
                // update replaces any pending name held here, even when the confirmed names match.
                Username = update.Username;
                UsernamePending = update.UsernamePending;
                VirtualPaymentEnrollmentStatus = update.VirtualPaymentEnrollmentStatus;
                ZipCode = update.ZipCode;

                // Combining with |= keeps a true result from the profile merge even when no scalar
                // field changed. For example, a profile change with zero tracked changes still
                // returns true, and zero changes on both sides returns false.
                modified |= tracker.ChangeCount > 0;
            }

            return modified;
        }

        #endregion IMergeable methods

        #region Member Variables

        /// <summary>
        /// Date setting was last accessed
        /// </summary>
        private DateTime accessed;

        /// <summary>
        /// True if calendar synchronization is enabled
        /// </summary>
        private bool calendarEnabled;

        /// <summary>
        /// Date setting was created
        /// </summary>
        private DateTime created;

        /// <summary>
        /// Email address (possibly registered)
        /// </summary>
        private string emailAddress;

        /// <summary>
        /// True if daily account digest email may be sent
        /// </summary>
        private bool emailDigestEnabled;

        /// <summary>
        /// True if informational email may be sent.
        /// </summary>
        private bool emailInformationalEnabled;

        /// <summary>
        /// True if marketing email may be sent
        /// </summary>
        private bool emailMarketingEnabled;

        /// <summary>
        /// True if offer email may be sent
        /// </summary>
        private bool emailOffersEnabled;

        /// <summary>
        /// True if product news may be emailed
        /// </summary>
        private bool emailProductNewsEnabled;

        /// <summary>
        /// True if tips may be emailed
        /// </summary>
        private bool emailTipsEnabled;

        /// <summary>
        /// True if bill notifications may be emailed.
        /// </summary>
        private bool emailBillsEnabled;

        /// <summary>
        /// True if application reminders may be emailed.
        /// </summary>
        private bool emailAppRemindersEnabled;

        /// <summary>
        /// True if biller notifications may be emailed.
        /// </summary>
        private bool emailBillerProblemsEnabled;

        /// <summary>
        /// True if email account has been registered
        /// </summary>
        private bool emailRegistered;

        /// <summary>
        /// True if first run has been viewed
        /// </summary>
        private bool firstRunViewed;

        /// <summary>
        /// True if the picker on the first run screen has been viewed
        /// </summary>
        private bool firstRunPickerViewed;

        /// <summary>
        /// The home screen view, unknown if not specified
        /// </summary>
        private HomeScreenView homeScreenView;

        /// <summary>
        /// True if user has been verified
        /// </summary>
        private bool isVerified;

        /// <summary>
        /// True if notifications are enabled
        /// </summary>
        private bool notificationsEnabled;

        /// <summary>
        /// True if enhanced marketing notifications are enabled
        /// </summary>
        private bool notificationsMarketingEnabled;

        /// <summary>
        /// True if product news notifications are enabled
        /// </summary>
        private bool notificationsProductNewsEnabled;

        /// <summary>
        /// True if "Current Offers" newsletter notifications are enabled
        /// </summary>
        private bool notificationsOffersEnabled;

        /// <summary>
        /// True if Tips notifications are enabled
        /// </summary>
        private bool notificationsTipsEnabled;

        /// <summary>
        /// True if transaction notifications are enabled
        /// </summary>
        private bool notificationsTransactionsEnabled;

        /// <summary>
        /// True if payment confirmation notifications are enabled
        /// </summary>
        private bool notificationsPaymentConfirmationsEnabled;

        /// <summary>
        /// True if bill indicator notifications are enabled
        /// </summary>
        private bool notificationsBillsEnabled;

        /// <summary>
        /// True if first run "Pay Anytime" is available
        /// </summary>
        private bool payAnytimeAvailable;

        /// <summary>
        /// True if first run "Pay a Bill" has been viewed
        /// </summary>
        private bool payBillViewed;

        /// <summary>
        /// True if biometrics confirmation is required before making payments
        /// </summary>
        private bool paymentBiometricsRequired;

        /// <summary>
        /// The date/time of when the privacy policy was last accepted
        /// </summary>
        private DateTime? privacyAccepted;

        /// <summary>
        /// The profile
        /// </summary>
        private Profile profile;

        /// <summary>
        /// The date/time of when the terms of service were last accepted
        /// </summary>
        private DateTime? termsAccepted;

        /// <summary>
        /// The date/time of when the user dismissed the nudge to review the app, if at all
        /// </summary>
        private DateTime? reviewDismissed;

        /// <summary>
        /// The number of times the user has dismissed the nudge to review the app.
        /// </summary>
        private int reviewDismissCount;

        /// <summary>
        /// The branding theme
        /// </summary>
        private Theme theme;

        /// <summary>
        /// Date setting was last updated
        /// </summary>
        private DateTime updated;

        /// <summary>
        /// The date/time when an upsell nudge has been dismissed
        /// </summary>
        private DateTime? upsellDismissed;

        /// <summary>
        /// User name
        /// </summary>
        private string username;

        /// <summary>
        /// User name pending
        /// </summary>
        private string usernamePending;

        /// <summary>
        /// The virtual payment enrollment status.
        /// </summary>
        private VirtualPaymentEnrollmentStatus virtualPaymentEnrollmentStatus;

        /// <summary>
        /// Zip code
        /// </summary>
        private string zipCode;

        #endregion Member Variables
    }
}
