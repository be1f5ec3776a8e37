/*
 * Holds the profile fields in private backing values behind properties that raise
 * OnPropertyChanged only when an assigned value differs from the stored one. Merge writes every
 * property from another Profile inside a tracker taken from GetTracker and derives its result from
 * the tracker's ChangeCount. The setter notifications and the merge result therefore come from the
 * same assignments.
 */
using System;
using Prism.Models.Core;

namespace Prism.Models
{
    /// <summary>
    /// The user's profile inside Settings; the same fields UpdateUserProfileRequest sends.
    /// </summary>
    public class Profile : Model, IMergeable<Profile>
    {
        /// <summary>
        /// Every backing field starts null, BirthYear included, so assigning null to any property
        /// of a new Profile raises no property change.
        /// </summary>
        private string address1;
        private string address2;
        private int? birthYear;
        private string city;
        private string name;
        private string preferredName;
        private string state;
        private string zipCode;
        private string emailAddress;

        public string Address1
        {
            get => address1;
            set
            {
                // String != compares ordinally and with case, so "Main St" to "main st" counts as
                // a change, while the same text again, or null over null, raises nothing.
                if (address1 != value)
                {
                    address1 = value;
                    OnPropertyChanged(nameof(Address1));
                }
            }
        }

        public string Address2
        {
            get => address2;
            set
            {
                if (address2 != value)
                {
                    address2 = value;
                    OnPropertyChanged(nameof(Address2));
                }
            }
        }

        public int? BirthYear
        {
            get => birthYear;
            set
            {
                // This is a lifted comparison on int?: null to null is no change, but null to 1990
                // or 1990 to null is one.
                if (birthYear != value)
                {
                    birthYear = value;
                    OnPropertyChanged(nameof(BirthYear));
                }
            }
        }

        public string City
        {
            get => city;
            set
            {
                if (city != value)
                {
                    city = value;
                    OnPropertyChanged(nameof(City));
                }
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string PreferredName
        {
            get => preferredName;
            set
            {
                if (preferredName != value)
                {
                    preferredName = value;
                    OnPropertyChanged(nameof(PreferredName));
                }
            }
        }

        public string State
        {
            get => state;
            set
            {
                if (state != value)
                {
                    state = value;
                    OnPropertyChanged(nameof(State));
                }
            }
        }

        public string ZipCode
        {
            get => zipCode;
            set
            {
                if (zipCode != value)
                {
                    zipCode = value;
                    OnPropertyChanged(nameof(ZipCode));
                }
            }
        }

        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                if (emailAddress != value)
                {
                    emailAddress = value;
                    OnPropertyChanged(nameof(EmailAddress));
                }
            }
        }

        /// <summary>
        /// Copies every field from the update, nulls included; true when any field changed.
        /// </summary>
        public bool Merge(Profile update)
        {
            // Checked before the tracker is taken, so a null update throws before any property is
            // touched.
            if (update == null)
            {
                throw new ArgumentNullException(nameof(update));
            }

            using (var tracker = GetTracker())
            {
                // Each assignment goes through its setter, so only differing fields raise a
                // change; a null in the update clears the stored value rather than being skipped.
                Address1 = update.Address1;
                Address2 = update.Address2;
                BirthYear = update.BirthYear;
                City = update.City;
                Name = update.Name;
                PreferredName = update.PreferredName;
                State = update.State;
                ZipCode = update.ZipCode;
                EmailAddress = update.EmailAddress;

                // Read inside the using block, before the tracker is disposed.
                return tracker.ChangeCount > 0;
            }
        }
    }
}
