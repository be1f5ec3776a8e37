using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Models.Core;

namespace Prism.Models
{
    /// <summary>
    /// A biller. Equality and hash code both use Id alone, so Id must be set before a record is
    /// compared or put in a hash-based collection. Apart from the two lists, the properties are
    /// plain auto-properties that raise no change notification.
    /// </summary>
    public sealed class Record : Model, ICloneable<Record>, IComparable<Record>, IEquatable<Record>, IMergeable<Record>
    {
        #region Properties
        /// <summary>
        /// Record ID which maps to a unique biller
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Enum for record biller types
        /// </summary>
        public RecordType Type { get; set; }

        /// <summary>
        /// Use updated dates to determine if accounts should be updated after last login
        /// </summary>
        public DateTime Updated { get; set; }

        /// <summary>
        /// The last known date the system managed to blindly sync an account, or null it synched successfully.
        /// </summary>
        public DateTime? DateSyncingEnabled { get; set; }

        /// <summary>
        /// The last known data the system managed to blindly sync an account with OTP credentials, or null if it synched successfully.
        /// </summary>
        public DateTime? DateOtpIntegrationEnabled { get; set; }

        /// <summary>
        /// Biller name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Biller description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Maps record to website
        /// </summary>
        public string TargetId { get; set; }

        /// <summary>
        /// Record status enum
        /// </summary>
        public RecordStatus Status { get; set; }

        /// <summary>
        /// Record secondary status enum
        /// </summary>
        public RecordStatus2 Status2 { get; set; }

        /// <summary>
        /// Record tertiary status enum
        /// </summary>
        public RecordStatus3 Status3 { get; set; }

        /// <summary>
        /// Record quaternary status enum
        /// </summary>
        public RecordStatus4 Status4 { get; set; }

        /// <summary>
        /// Record quinternary status enum
        /// </summary>
        public RecordStatus5 Status5 { get; set; }

        /// <summary>
        /// Record primary category enum
        /// </summary>
        public RecordCategories Categories { get; set; }

        /// <summary>
        /// Record secondary category enum
        /// </summary>
        public RecordCategories2 Categories2 { get; set; }

        /// <summary>
        /// Biller website URL
        /// </summary>
        public string WebsiteUrl { get; set; }

        /// <summary>
        /// Biller client service phone number
        /// </summary>
        public string PhoneUrl { get; set; }

        /// <summary>
        /// Biller client service email address
        /// </summary>
        public string EmailUrl { get; set; }

        /// <summary>
        /// Biller website login URL
        /// </summary>
        public string LoginUrl { get; set; }

        /// <summary>
        /// Biller website reset password URL
        /// </summary>
        public string ResetPasswordUrl { get; set; }

        /// <summary>
        /// Biller website create account URL
        /// </summary>
        public string CreateAccountUrl { get; set; }

        /// <summary>
        /// One Time Payment URL
        /// </summary>
        public string OneTimePaymentEntryPointUrl { get; set; }
        
        /// <summary>
        /// Biller extracted accent color
        /// </summary>
        public string AccentColor { get; set; }

        /// <summary>
        /// Biller extracted main color
        /// </summary>
        public string PrimaryColor { get; set; }

        /// <summary>
        /// Biller contact info
        /// </summary>
        public Contact Contact { get; set; }

        private List<Proof> proofs;

        /// <summary>
        /// Account credential requirements for syncing a Biller
        /// </summary>
        public List<Proof> Proofs
        {
            // Created on first read, so Proofs is never null when read; assigning null just makes
            // the next read create a new empty list.
            get { return proofs ?? (proofs = new List<Proof>()); }
            set { proofs = value; }
        }

        private List<string> regions;

        /// <summary>
        /// List of regions
        /// </summary>
        public List<string> Regions
        {
            // Same lazy creation as Proofs: never null when read.
            get { return regions ?? (regions = new List<string>()); }
            set { regions = value; }
        }

        #endregion Properties

        #region Constructors

        // ReSharper disable once UnusedMember.Global
        public Record()
        {
        }

        #endregion Constructors

        #region Clone/Merge

        /// <summary>
        /// Each proof is cloned and Regions is copied into a new list, so changing either on the
        /// clone leaves this record alone. Contact is the same instance in both records.
        /// </summary>
        public Record Clone() =>
          new Record
          {
              Categories = Categories,
              Categories2 = Categories2,
              CreateAccountUrl = CreateAccountUrl,
              Description = Description,
              Id = Id,
              LoginUrl = LoginUrl,
              EmailUrl = EmailUrl,
              PhoneUrl = PhoneUrl,
              Name = Name,
              Proofs = new List<Proof>(Proofs.Select(p => p.Clone())),
              Regions = new List<string>(Regions),
              ResetPasswordUrl = ResetPasswordUrl,
              OneTimePaymentEntryPointUrl = OneTimePaymentEntryPointUrl,
              Status = Status,
              Status2 = Status2,
              Status3 = Status3,
              Status4 = Status4,
              Status5 = Status5,
              TargetId = TargetId,
              Type = Type,
              Updated = Updated,
              DateSyncingEnabled = DateSyncingEnabled,
              DateOtpIntegrationEnabled = DateOtpIntegrationEnabled,
              WebsiteUrl = WebsiteUrl,
              AccentColor = AccentColor,
              PrimaryColor = PrimaryColor,
              Contact = this.Contact,
          };

        public string GetSortableName() => Name.IgnoreArticle();

        public bool Equals(Record other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(Id, other.Id);
        }

        /// <summary>
        /// Orders by Name through CompareToIgnoreArticle, and falls back to Id only when the two
        /// names are identical strings. A null other sorts before every record.
        /// </summary>
        public int CompareTo(Record other)
        {
            if (other == null)
            {
                return 1;
            }

            if (Name != other.Name)
            {
                return Name.CompareToIgnoreArticle(other.Name);
            }
            return Id.CompareTo(other.Id);
        }

        public override int GetHashCode()
        {
            // Matches Equals, which also uses only Id.
            return Id.GetHashCode();
        }

        /// <summary>
        /// Follows the same copying rules as Clone: fresh lists for Proofs and Regions and a shared
        /// Contact. Proofs and Regions become new list instances on every merge, even when their
        /// contents match.
        /// </summary>
        public bool Merge(Record other)
        {
            using (var tracker = GetTracker())
            {
                Categories = other.Categories;
                Categories2 = other.Categories2;
                CreateAccountUrl = other.CreateAccountUrl;
                Description = other.Description;
                Id = other.Id;
                LoginUrl = other.LoginUrl;
                Name = other.Name;
                Proofs = new List<Proof>(other.Proofs.Select(p => p.Clone()));
                Regions = new List<string>(other.Regions);
                ResetPasswordUrl = other.ResetPasswordUrl;
                OneTimePaymentEntryPointUrl = other.OneTimePaymentEntryPointUrl;
                Status = other.Status;
                Status2 = other.Status2;
                Status3 = other.Status3;
                Status4 = other.Status4;
                Status5 = other.Status5;
                TargetId = other.TargetId;
                Type = other.Type;
                Updated = other.Updated;
                DateSyncingEnabled = other.DateSyncingEnabled;
                DateOtpIntegrationEnabled = other.DateOtpIntegrationEnabled;
                WebsiteUrl = other.WebsiteUrl;
                EmailUrl = other.EmailUrl;
                PhoneUrl = other.PhoneUrl;
                AccentColor = other.AccentColor;
                PrimaryColor = other.PrimaryColor;
                Contact = other.Contact;

                return tracker.ChangeCount > 0;
            }
        }

        #endregion Clone/Merge
    }
}
