using System.Text.RegularExpressions;
using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Represents an item choice.
	/// </summary>
	public class SupportTreeItemChoice : Model, IMergeable<SupportTreeItemChoice>, ICloneable<SupportTreeItemChoice>
	{
		#region Fields

		private string id;
		private string description;
		private string[] tags;
		private SupportTreeItemPriority? priority;
		private string nextId;
		private string condition;
		private string appVersion;

		#endregion
		#region Static Constants

		/// <summary>
		/// Represents the compiled regex object for app version values.
		/// </summary>
		public static readonly Regex AppVersionRegex = RegexUtility.Create(@"^(<|==|!=|>=)([\d+\.]+)$");

		/// <summary>
		/// Represents the compiled regex object for conditions.
		/// </summary>
		public static readonly Regex ConditionRegex = RegexUtility.Create(@"^(.*?)(==|!=)(.*?)$");

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the ID of the choice. Must be unique for all item choices in the same tree. Must also obey
		/// the same naming conventions as language tags (alphanumeric and underscores starting with an underscore).
		/// Message keys generated from this string will look like Service_FinanceLate_Cancel.
		/// </summary>
		public string Id
		{
			get => id;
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
		/// Gets or sets the description of the choice. Used for the borrower's provisional balance display in
		/// SpendingPlan_ConsolidationDate questions.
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
		/// Gets or sets the tags that are sent to Birdsong when answers to a question on a specific level are logged.
		/// </summary>
		public string[] Tags
		{
			get => tags;
			set
			{
				if (tags != value)
				{
					tags = value;
					OnPropertyChanged(nameof(Tags));
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the priority that is sent to Birdsong when answers to a question on a specific level are logged.
		/// </summary>
		public SupportTreeItemPriority? Priority
		{
			get => priority;
			set
			{
				if (priority != value)
				{
					priority = value;
					OnPropertyChanged(nameof(Priority));
				}
			}
		}

		/// <summary>
		/// Gets or sets the ID of next item.
		/// </summary>
		public string NextId
		{
			get => nextId;
			set
			{
				if (nextId != value)
				{
					nextId = value;
					OnPropertyChanged(nameof(NextId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the condition that must be met, if any, for this choice to show up in the list.
		/// </summary>
		public string Condition
		{
			get => condition;
			set
			{
				if (condition != value)
				{
					condition = value;
					OnPropertyChanged(nameof(Condition));
				}
			}
		}

		/// <summary>
		/// Gets or sets the app version condition, if any, for this choice to show up in the list.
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

		#endregion

		#region ICloneable<SupportTreeItemChoice> Members

		/// <summary>
		/// Creates a deep copy of the object.
		/// </summary>
		public SupportTreeItemChoice Clone()
		{
			SupportTreeItemChoice copy = new SupportTreeItemChoice();
			copy.Merge(this);
			// Tags is a string array, so a new array is enough. Merge alone would leave it shared
			// with the source.
			copy.Tags = ArrayUtility.ClonePrimitive(copy.Tags);
			return copy;
		}

		#endregion

		#region IMergeable<SupportTreeItemChoice> Members

		/// <summary>
		/// Merges the specified choice with this one.
		/// </summary>
		public bool Merge(SupportTreeItemChoice other)
		{
			using (var tracker = GetTracker())
			{
				// Overwrites every property from the other choice, including nulls. Throws if the
				// other choice is null.
				AppVersion = other.AppVersion;
				Condition = other.Condition;
				Description = other.Description;
				Id = other.Id;
				NextId = other.NextId;
				Priority = other.Priority;
				Tags = other.Tags;

				return tracker.ChangeCount > 0;
			}
		}

		#endregion
	}
}
