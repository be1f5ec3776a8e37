using Prism.Models.Core;
using System;

namespace Prism.Models
{
	public class Device : Model, IComparable<Device>, IEquatable<Device>, IMergeable<Device>, ICloneable<Device>
	{
		private string id;
		private string name;
		private string type;
		private string version;
		private string appVersion;
		private string uniqueId;
		private DateTime created;
		private DateTime accessed;
		private DateTime updated;
		private bool notificationsEnabled;
		private bool deleted;
		private string timeZone;
		private bool development;
		private bool debugging;
		private DateTime? notificationsPromptDismissed;
		private bool notificationsPromptNeeded;
		/// <summary>
		/// The field is public, so writes to it skip the change notification the property raises.
		/// </summary>
		public string advertisingId;
		private DateTime? inlineReviewDismissed;
		private string properties;
		private DateTime? propertiesLastUpdated;

		public Device()
			: base()
		{
		}

		/// <summary>
		///	Id is the database id.
		/// </summary>
		public string Id
		{
			get
			{
				return id;
			}

			set
			{
				if (id != value)
				{
					id = value;
					OnPropertyChanged(nameof(Id));
				}
			}
		}

		/// <summary>
		///	DisplayName is the name used to show this device.
		/// </summary>
		public string DisplayName
		{
			get
			{
				// An empty or null name falls back to the device type.
				if (!string.IsNullOrEmpty(name))
				{
					return name;
				}
				else
				{
					return type;
				}
			}
		}

		/// <summary>
		///	Name stores the user specified name for this device.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}

			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged(nameof(Name));
					// DisplayName depends on Name, so bindings to it are refreshed as well.
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		/// <summary>
		///	Type is the device type (i.e., "iPhone4,1"). This is a system defined name.
		/// </summary>
		public string Type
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
					// DisplayName falls back to Type, so it changes too.
					OnPropertyChanged(nameof(DisplayName));
				}
			}
		}

		/// <summary>
		///	Version stores the device OS version.
		/// </summary>
		public string Version
		{
			get
			{
				return version;
			}

			set
			{
				if (version != value)
				{
					version = value;
					OnPropertyChanged(nameof(Version));
				}
			}
		}

		/// <summary>
		///	AppVersion stores the version of the app being run on the device.
		/// </summary>
		public string AppVersion
		{
			get
			{
				return appVersion;
			}

			set
			{
				if (appVersion != value)
				{
					appVersion = value;
					OnPropertyChanged(nameof(AppVersion));
				}
			}
		}

		/// <summary>
		///	UniqueId stores the device specific UDID.
		/// </summary>
		public string UniqueId
		{
			get
			{
				return uniqueId;
			}

			set
			{
				if (uniqueId != value)
				{
					uniqueId = value;
					OnPropertyChanged(nameof(UniqueId));
				}
			}
		}

		/// <summary>
		///	Created stores the first time the device provided information to the server.
		/// </summary>
		public DateTime Created
		{
			get
			{
				return created;
			}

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
		///	Accessed stores the last time the device provided information to the server.
		/// </summary>
		public DateTime Accessed
		{
			get
			{
				return accessed;
			}

			set
			{
				if (accessed != value)
				{
					accessed = value;
					OnPropertyChanged(nameof(Accessed));
				}
			}
		}

		/// <summary>
		///	Updated stores the last time the device was syncronized with the server.
		/// </summary>
		public DateTime Updated
		{
			get
			{
				return updated;
			}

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
		///	NotificationsEnabled stores whether the device has notifications enabled.
		/// </summary>
		public bool NotificationsEnabled
		{
			get
			{
				return notificationsEnabled;
			}

			set
			{
				if (notificationsEnabled != value)
				{
					notificationsEnabled = value;
					OnPropertyChanged(nameof(NotificationsEnabled));
				}
			}
		}

		public string TimeZone
		{
			get
			{
				return timeZone;
			}

			set
			{
				if (timeZone != value)
				{
					timeZone = value;
					OnPropertyChanged(nameof(TimeZone));
				}
			}
		}

		public bool Development
		{
			get
			{
				return development;
			}

			set
			{
				if (development != value)
				{
					development = value;
					OnPropertyChanged(nameof(Development));
				}
			}
		}

		public bool Debugging
		{
			get
			{
				return debugging;
			}

			set
			{
				if (debugging != value)
				{
					debugging = value;
					OnPropertyChanged(nameof(Debugging));
				}
			}
		}

		/// <summary>
		///	Deleted whether this device has been deleted, if it has it is hidden from the user.
		/// </summary>
		public bool Deleted
		{
			get
			{
				return deleted;
			}

			set
			{
				if (deleted != value)
				{
					deleted = value;
					OnPropertyChanged(nameof(Deleted));
				}
			}
		}

		/// <summary>
		///	NotificationsPromptDismissed stores the time at which the notification
		///	registration prompt was dismissed on this device.
		/// </summary>
		public DateTime? NotificationsPromptDismissed
		{
			get
			{
				return notificationsPromptDismissed;
			}

			set
			{
				if (notificationsPromptDismissed != value)
				{
					notificationsPromptDismissed = value;
					OnPropertyChanged(nameof(NotificationsPromptDismissed));
				}
			}
		}

		/// <summary>
		///	NotificationsPromptNeeded whether the project should prompt for notifications
		///	registration on this device.
		/// </summary>
		public bool NotificationsPromptNeeded
		{
			get
			{
				return notificationsPromptNeeded;
			}

			set
			{
				if (notificationsPromptNeeded != value)
				{
					notificationsPromptNeeded = value;
					OnPropertyChanged(nameof(NotificationsPromptNeeded));
				}
			}
		}

		public string AdvertisingId
		{
			get
			{
				return advertisingId;
			}

			set
			{
				if (advertisingId != value)
				{
					advertisingId = value;
					OnPropertyChanged(nameof(AdvertisingId));
				}
			}
		}

		public DateTime? InlineReviewDismissed
		{
			get
			{
				return inlineReviewDismissed;
			}

			set
			{
				if (inlineReviewDismissed != value)
				{
					inlineReviewDismissed = value;
					OnPropertyChanged(nameof(InlineReviewDismissed));
				}
			}
		}

		public string Properties
		{
			get
			{
				return properties;
			}

			set
			{
				if (properties != value)
				{
					properties = value;
					OnPropertyChanged(nameof(Properties));
				}
			}
		}

		public DateTime? PropertiesLastUpdated
		{
			get
			{
				return propertiesLastUpdated;
			}

			set
			{
				if (propertiesLastUpdated != value)
				{
					propertiesLastUpdated = value;
					OnPropertyChanged(nameof(PropertiesLastUpdated));
				}
			}
		}

		public Device Clone()
		{
			var clone = new Device();

			clone.Merge(this);

			return clone;
		}

		/// <summary>
		/// Copies every property from update. Returns true if the tracker counted any change, so a
		/// clone of an equal device reports false.
		/// </summary>
		public bool Merge(Device update)
		{
			if (update == null)
			{
				throw new ArgumentNullException(nameof(update));
			}

			using (var tracker = GetTracker())
			{
				Id = update.Id;
				Name = update.Name;
				Type = update.Type;
				Version = update.Version;
				Created = update.Created;
				Accessed = update.Accessed;
				Updated = update.Updated;
				AppVersion = update.AppVersion;
				NotificationsEnabled = update.NotificationsEnabled;
				NotificationsPromptDismissed = update.NotificationsPromptDismissed;
				NotificationsPromptNeeded = update.NotificationsPromptNeeded;
				Deleted = update.Deleted;
				UniqueId = update.UniqueId;
				TimeZone = update.TimeZone;
				Development = update.Development;
				Debugging = update.Debugging;
				AdvertisingId = update.AdvertisingId;
				InlineReviewDismissed = update.InlineReviewDismissed;
				Properties = update.Properties;
				PropertiesLastUpdated = update.PropertiesLastUpdated;

				return tracker.ChangeCount > 0;
			}
		}

		/// <summary>
		/// Devices that are not deleted sort first; within each group the most recently accessed
		/// comes first, hence the negated comparison.
		/// </summary>
		public int CompareTo(Device other)
		{
			if (other == null)
			{
				return 1;
			}

			if (Deleted != other.Deleted)
			{
				if (!Deleted)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}

			return -Accessed.CompareTo(other.Accessed);
		}

		public bool Equals(Device other)
		{
			if (other == null)
			{
				return false;
			}

			// Equality is by Id only, unlike CompareTo, which orders by
			// state and access time.
			return string.Equals(Id, other.Id);
		}
	}
}
