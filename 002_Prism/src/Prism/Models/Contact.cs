/*
 * Models one contact entry as a value string plus a ContactType, with setters that raise change
 * notifications. Ordering and equality look only at Type, so two contacts of the same type compare
 * equal whatever their values. Clone copies through Merge, which reports whether anything changed.
 */
using Prism.Models.Core;
using System;

namespace Prism.Models
{
	public class Contact : Model, IComparable<Contact>, IEquatable<Contact>, IMergeable<Contact>, ICloneable<Contact>
	{
		private const string HttpScheme = "http:";
		private const string HttpsScheme = "https:";
		private const string TelScheme = "tel:";
		private const string MailtoScheme = "mailto:";
		private string value;
		private ContactType type;

		public Contact()
			: base()
		{
		}

		public string DisplayValue
		{
			// Strips a tel: prefix and formats the rest as a phone number, or strips mailto: so
			// that mailto:x gives x, and returns anything else unchanged. Value must be set first,
			// because a null value throws here.
			get
			{
				if (value.StartsWith(TelScheme))
				{
					return PhoneNumber.ToDisplay(value.Substring(TelScheme.Length));
				}
				else if (value.StartsWith(MailtoScheme))
				{
					return value.Substring(MailtoScheme.Length);
				}
				else
				{
					return value;
				}
			}
		}

		public string Value
		{
			get
			{
				return value;
			}

			set
			{
				if (this.value != value)
				{
					this.value = value;
					OnPropertyChanged(nameof(Value));
					// DisplayValue is derived from Value, so its listeners must hear of the change
					// too.
					OnPropertyChanged(nameof(DisplayValue));
				}
			}
		}

		public ContactType Type
		{
			get
			{
				return type;
			}

			set
			{
				if (type != value)
				{
					type = value;
					OnPropertyChanged(nameof(Type));
				}
			}
		}

		public bool Equals(Contact other)
		{
			if (other == null)
			{
				return false;
			}

			return Type.Equals(other.Type);
		}

		public int CompareTo(Contact other)
		{
			if (other == null)
			{
				return 1;
			}

			return Type.CompareTo(other.Type);
		}

		public Contact Clone()
		{
			var clone = new Contact();

			clone.Merge(this);

			return clone;
		}

		/// <summary>
		/// The tracker counts property changes made while it is open; update must not be null.
		/// </summary>
		public bool Merge(Contact update)
		{
			using (var tracker = GetTracker())
			{
				Type = update.Type;
				Value = update.Value;

				return tracker.ChangeCount > 0;
			}
		}
	}
}
