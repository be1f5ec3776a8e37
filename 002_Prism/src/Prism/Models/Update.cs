using System;
using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Represents an update to the application.
	/// </summary>
	public class Update : Model, ICloneable<Update>, IMergeable<Update>
	{
		private string appVersion;
		private string details;
		private bool required;
		/// <summary>
		/// These dates act as the terms and privacy versions, so equality is exact to the tick.
		/// </summary>
		private DateTime termsVersion;
		private string termsDetails;
		private DateTime privacyVersion;
		private string privacyDetails;

		/// <summary>
		/// Gets or sets the app version.
		/// </summary>
		public string AppVersion
		{
			get => appVersion;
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
		/// Gets or sets the update details, as HTML.
		/// </summary>
		public string Details
		{
			get => details;
			set
			{
				if (details != value)
				{
					details = value;
					OnPropertyChanged(nameof(Details));
				}
			}
		}

		/// <summary>
		/// Gets or sets whether it is required.
		/// </summary>
		public bool Required
		{
			get => required;
			set
			{
				if (required != value)
				{
					required = value;
					OnPropertyChanged(nameof(Required));
				}
			}
		}

		/// <summary>
		/// Gets or sets the date the terms version was last updated.
		/// </summary>
		public DateTime TermsVersion
		{
			get => termsVersion;
			set
			{
				if (termsVersion != value)
				{
					termsVersion = value;
					OnPropertyChanged(nameof(TermsVersion));
				}
			}
		}

		/// <summary>
		/// Gets or sets the terms sublabel in standard or simple English.
		/// </summary>
		public string TermsDetails
		{
			get => termsDetails;
			set
			{
				if (termsDetails != value)
				{
					termsDetails = value;
					OnPropertyChanged(nameof(TermsDetails));
				}
			}
		}

		/// <summary>
		/// Gets or sets the date the privacy version was last updated.
		/// </summary>
		public DateTime PrivacyVersion
		{
			get => privacyVersion;
			set
			{
				if (privacyVersion != value)
				{
					privacyVersion = value;
					OnPropertyChanged(nameof(PrivacyVersion));
				}
			}
		}

		/// <summary>
		/// Gets or sets the privacy sublabel in standard or simple English.
		/// </summary>
		public string PrivacyDetails
		{
			get => privacyDetails;
			set
			{
				if (privacyDetails != value)
				{
					privacyDetails = value;
					OnPropertyChanged(nameof(PrivacyDetails));
				}
			}
		}

		/// <summary>
		/// Clones the current instance.
		/// </summary>
		public Update Clone()
		{
			Update copy = new Update();
			// Every member is a string, a bool or a DateTime, so Merge alone already gives an
			// independent copy.
			copy.Merge(this);
			return copy;
		}

		/// <summary>
		/// Merges the specified update with this one.
		/// </summary>
		/// <param name="other">The other update.</param>
		public bool Merge(Update other)
		{
			// Throws if other is null. True only when at least one field changed.
			using (var tracker = GetTracker())
			{
				AppVersion = other.AppVersion;
				Details = other.Details;
				PrivacyDetails = other.PrivacyDetails;
				PrivacyVersion = other.PrivacyVersion;
				Required = other.Required;
				TermsDetails = other.TermsDetails;
				TermsVersion = other.TermsVersion;
				return tracker.ChangeCount > 0;
			}			
		}
	}
}
