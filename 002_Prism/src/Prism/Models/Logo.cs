/*
 * Holds one logo's identifier, raw image bytes and last-update time, and raises a property change
 * only when an assigned value really differs. Ordering and equality both use Id alone, so two
 * logos with different bytes but the same Id are equal. Merge copies every property from another
 * logo inside a tracker scope and reports whether the tracker counted a change. Clone builds on
 * Merge and then swaps the byte array for the result of ArrayUtility.ClonePrimitive.
 */
using System;
using Prism.Models.Resources;

namespace Prism.Models
{
    public class Logo : Core.Model, IComparable<Logo>, IEquatable<Logo>, IMergeable<Logo>, ICloneable<Logo>
    {
        string id;
        byte[] data;
        DateTime updated;

        public Logo()
        {

        }

        public string Id {
            get { return id; }
            set { if (id != value) { id = value; OnPropertyChanged(nameof(Id)); } }
        }

        public byte[] Data {
            get { return data; }
            // Contents decide a change, not references: assigning a new array with the same bytes
            // keeps the old array and raises nothing.
            set { if (!AreEqual(data, value)) { data = value; OnPropertyChanged(nameof(Data)); } }
        }

        public DateTime Updated {
            get { return updated; }
            set { if (updated != value) { updated = value; OnPropertyChanged(nameof(Updated)); } }
        }

        public int CompareTo(Logo other)
        {
            if (other is null)
                return 1;

            // Id must be non-null on this instance, or this throws NullReferenceException;
            // string.CompareTo orders culture-sensitively.
            return Id.CompareTo(other.Id);
        }

        public bool Equals(Logo other)
        {
            if (other is null)
                return false;

            return string.Equals(Id, other.Id);
        }

        public Logo Clone()
        {
            var copy = new Logo();
            copy.Merge(this);
            // Written to the field rather than through Data, so replacing the array that Merge
            // copied raises no change notification.
            copy.data = ArrayUtility.ClonePrimitive<byte>(copy.Data);
            return copy;
        }

        public bool Merge(Logo update)
        {
            if (update is null)
                throw new ArgumentNullException(nameof(update));

            using (var tracker = GetTracker()) {
                Id = update.Id;
                Data = update.Data;
                Updated = update.Updated;

                return tracker.ChangeCount > 0;
            }
        }

        static bool AreEqual(byte[] logo1, byte[] logo2)
        {
            // Same array, or both null, is equal without scanning; e.g. {1,2} and {1,3} pass the
            // length test and fail at index 1.
            if (logo1 == logo2)
                return true;
            if (logo1 == null)
                return false;
            if (logo2 == null)
                return false;
            if (logo1.Length != logo2.Length)
                return false;

            for (int i = 0, len = logo1.Length; i < len; i++) {
                if (logo1[i] != logo2[i])
                    return false;
            }

            return true;
        }
    }
}
