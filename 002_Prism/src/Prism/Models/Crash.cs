/*
 * Holds one crash report as a set of change-notifying properties. Each setter assigns and raises
 * PropertyChanged only when the new value differs. That lets Merge report whether copying from
 * another report changed anything. Clone builds an empty instance and merges the source into it,
 * so it copies exactly the fields that Merge lists.
 */
using Prism.Models.Core;
using System;

namespace Prism.Models
{
	public class Crash : Model, ICloneable<Crash>, IMergeable<Crash>
	{
		private string id;
		private string appVersion;
		private string deviceType;
		private string deviceProperties;
		private string message;
		private string stackTrace;
		private string logs;
		private DateTime occurred;
		private bool nonFatal;

		public Crash()
			: base()
		{
		}

		public string Id
		{
			get
			{
				return id;
			}

			set
			{
				// Skipping equal values keeps unchanged fields out of the tracker count that Merge
				// relies on. Every setter below follows the same pattern.
				if (id != value)
				{
					id = value;
					OnPropertyChanged(nameof(Id));
				}
			}
		}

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

		public string DeviceType
		{
			get
			{
				return deviceType;
			}

			set
			{
				if (deviceType != value)
				{
					deviceType = value;
					OnPropertyChanged(nameof(DeviceType));
				}
			}
		}

		public string DeviceProperties
		{
			get
			{
				return deviceProperties;
			}

			set
			{
				if (deviceProperties != value)
				{
					deviceProperties = value;
					OnPropertyChanged(nameof(DeviceProperties));
				}
			}
		}

		public string Message
		{
			get
			{
				return message;
			}

			set
			{
				if (message != value)
				{
					message = value;
					OnPropertyChanged(nameof(Message));
				}
			}
		}

		public string StackTrace
		{
			get
			{
				return stackTrace;
			}

			set
			{
				if (stackTrace != value)
				{
					stackTrace = value;
					OnPropertyChanged(nameof(StackTrace));
				}
			}
		}

		public string Logs
		{
			get
			{
				return logs;
			}

			set
			{
				if (logs != value)
				{
					logs = value;
					OnPropertyChanged(nameof(Logs));
				}
			}
		}

		public DateTime Occurred
		{
			get
			{
				return occurred;
			}

			set
			{
				if (occurred != value)
				{
					occurred = value;
					OnPropertyChanged(nameof(Occurred));
				}
			}
		}

		public bool NonFatal
		{
			get
			{
				return nonFatal;
			}

			set
			{
				if (nonFatal != value)
				{
					nonFatal = value;
					OnPropertyChanged(nameof(NonFatal));
				}
			}
		}

		public Crash Clone()
		{
			// The change flag that Merge returns is ignored here, since the clone only needs the
			// nine copied fields.
			var clone = new Crash();

			clone.Merge(this);

			return clone;
		}

		/// <summary>
		/// other must not be null, since its first property read would throw. Copies all nine
		/// fields inside a tracker and returns true when at least one setter saw a different value;
		/// for example, a difference in Message alone still yields true.
		/// </summary>
		public bool Merge(Crash other)
		{
			using (var tracker = GetTracker())
			{
				AppVersion = other.AppVersion;
				DeviceProperties = other.DeviceProperties;
				DeviceType = other.DeviceType;
				Id = other.Id;
				Logs = other.Logs;
				Message = other.Message;
				NonFatal = other.NonFatal;
				Occurred = other.Occurred;
				StackTrace = other.StackTrace;

				return tracker.ChangeCount > 0;
			}
		}
	}
}
