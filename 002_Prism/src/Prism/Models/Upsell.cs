using System;
using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Represents a link that temporarily appears below the menu.
	/// </summary>
	public class Upsell : Model, ICloneable<Upsell>, IMergeable<Upsell>
	{
		private bool available;
		/// <summary>
		/// The Created and Expiration values are stored as given. Nothing here compares them with
		/// the current time or with each other.
		/// </summary>
		private DateTime created;
		private string description;
		private bool dismissOnAction;
		private DateTime expiration;
		private string title;
		private string url;

		/// <summary>
		/// Gets or sets a value indicating whether the upsell is generally available.
		/// </summary>
		public bool Available
		{
			get => available;
			set
			{
				if (available != value)
				{
					available = value;
					OnPropertyChanged(nameof(Available));
				}
			}
		}

		/// <summary>
		/// Gets or sets the date the upsell was created.
		/// </summary>
		public DateTime Created
		{
			get => created;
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
		/// Gets or sets the upsell description that appears below the menu item.
		/// </summary>
		public string Description
		{
			get => description;
			set
			{
				if (description != value)
				{
					description = value;
					OnPropertyChanged(nameof(Description));
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the upsell should be considered dismissed once
		/// the item has been selected. Otherwise, the upsell is dismissed when clicked (X).
		/// </summary>
		public bool DismissOnAction
		{
			get => dismissOnAction;
			set
			{
				if (dismissOnAction != value)
				{
					dismissOnAction = value;
					OnPropertyChanged(nameof(DismissOnAction));
				}
			}
		}

		/// <summary>
		/// Gets or sets the date the upsell expires.
		/// </summary>
		public DateTime Expiration
		{
			get => expiration;
			set
			{
				if (expiration != value)
				{
					expiration = value;
					OnPropertyChanged(nameof(Expiration));
				}
			}
		}

		/// <summary>
		/// Gets or sets the upsell title that appears below the menu item.
		/// </summary>
		public string Title
		{
			get => title;
			set
			{
				if (title != value)
				{
					title = value;
					OnPropertyChanged(nameof(Title));
				}
			}
		}

		/// <summary>
		/// Gets or sets an optional URL to open upon action.
		/// If the string starts with "view/", then the specified view will be displayed.
		/// Otherwise, the OS will attempt to open the specified URL, which may include
		/// the http:// protocol, mailto link, or use a mobile short code.
		/// </summary>
		public string Url
		{
			get => url;
			set
			{
				if (url != value)
				{
					url = value;
					OnPropertyChanged(nameof(Url));
				}
			}
		}

		/// <summary>
		/// Clones the current instance.
		/// </summary>
		public Upsell Clone()
		{
			Upsell copy = new Upsell();
			// All fields are values or strings, so copying through Merge gives a full copy.
			copy.Merge(this);
			return copy;
		}

		/// <summary>
		/// Merges the specified upsell with this one.
		/// </summary>
		public bool Merge(Upsell other)
		{
			using (var tracker = GetTracker())
			{
				// This reads the backing field of the other instance directly. For this class it
				// gives the same value as its Available property.
				Available = other.available;
				Created = other.Created;
				Description = other.Description;
				DismissOnAction = other.DismissOnAction;
				Expiration = other.Expiration;
				Title = other.Title;
				Url = other.Url;
				// Reports whether Merge changed anything, so callers can skip work when the upsell
				// is unchanged. Throws if other is null.
				return tracker.ChangeCount > 0;
			}
		}
	}
}
