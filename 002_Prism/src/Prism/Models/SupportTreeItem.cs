using System;
using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Represents an item in the support left column.
	/// </summary>
	public class SupportTreeItem : Model, IMergeable<SupportTreeItem>, ICloneable<SupportTreeItem>
	{
		#region Fields

		private string id;
		private SupportTreeItemType type;
		private string nextId;
		private string fallbackId;
		private string fallbackText;
		private string[] fallbackTags;
		/// <summary>
		/// Nullable so that "no priority given" is kept apart from any defined priority value.
		/// </summary>
		private SupportTreeItemPriority? fallbackPriority;
		private SupportTreeItemChoice[] choices;
		private string description;
		private string[] helpTopicIds;
		private string placeholderText;
		private string navigationUrl;
		private string navigationText;
		/// <summary>
		/// Final and Start are plain flags. Nothing in this class checks that exactly one start
		/// item exists.
		/// </summary>
		private bool final;
		private bool start;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the ID of the item.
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
		/// Gets or sets the type of item.
		/// </summary>
		public SupportTreeItemType Type
		{
			get => type;
			set
			{
				if (type != value)
				{
					type = value;
					OnPropertyChanged(nameof(Type));
				}
			}
		}

		/// <summary>
		/// Gets or sets the description of the item. For question and choice lists, includes problem will be substituted with
		/// the selected choice's ID. Includes links take the form [Help](topic/668), where 668 is the ID of the topic to
		/// support.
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
		/// Gets or sets the help topics related to the item. These are used on the support main page.
		/// </summary>
		public string[] HelpTopicIds
		{
			get => helpTopicIds;
			set
			{
				if (helpTopicIds != value)
				{
					helpTopicIds = value;
					OnPropertyChanged(nameof(HelpTopicIds));
				}
			}
		}

		/// <summary>
		/// Gets or sets the ID of the next item. This is used for questions and choice lists.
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
		/// Gets or sets the ID of the next item in case of failure.
		/// </summary>
		public string FallbackId
		{
			get => fallbackId;
			set
			{
				if (fallbackId != value)
				{
					fallbackId = value;
					OnPropertyChanged(nameof(FallbackId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the text that will be used to generate a message on failure.
		/// </summary>
		public string FallbackText
		{
			get => fallbackText;
			set
			{
				if (fallbackText != value)
				{
					fallbackText = value;
					OnPropertyChanged(nameof(FallbackText));
				}
			}
		}

		/// <summary>
		/// Gets or sets the tags that will be used to generate a message on failure.
		/// </summary>
		public string[] FallbackTags
		{
			get => fallbackTags;
			set
			{
				if (fallbackTags != value)
				{
					fallbackTags = value;
					OnPropertyChanged(nameof(FallbackTags));
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the priority level that will be used to generate a message on failure.
		/// </summary>
		public SupportTreeItemPriority? FallbackPriority
		{
			get => fallbackPriority;
			set
			{
				if (fallbackPriority != value)
				{
					fallbackPriority = value;
					OnPropertyChanged(nameof(FallbackPriority));
				}
			}
		}

		/// <summary>
		/// Gets or sets the items the items choices. This is used by multiple choice questions, choice lists, and option lists.
		/// </summary>
		public SupportTreeItemChoice[] Choices
		{
			get => choices;
			set
			{
				if (choices != value)
				{
					choices = value;
					OnPropertyChanged(nameof(Choices));
				}
			}
		}

		/// <summary>
		/// Gets or sets the text to display in the choice list dialog in lieu of the full message. This is used by
		/// multiple choice questions.
		/// </summary>
		public string PlaceholderText
		{
			get => placeholderText;
			set
			{
				if (placeholderText != value)
				{
					placeholderText = value;
					OnPropertyChanged(nameof(PlaceholderText));
				}
			}
		}

		/// <summary>
		/// Gets or sets the text for the extra navigation button. This is used by configuration pages.
		/// </summary>
		public string NavigationText
		{
			get => navigationText;
			set
			{
				if (navigationText != value)
				{
					navigationText = value;
					OnPropertyChanged(nameof(NavigationText));
				}
			}
		}

		/// <summary>
		/// Gets or sets the URL for the extra navigation button. This is used by configuration pages.
		/// </summary>
		public string NavigationUrl
		{
			get => navigationUrl;
			set
			{
				if (navigationUrl != value)
				{
					navigationUrl = value;
					OnPropertyChanged(nameof(NavigationUrl));
				}
			}
		}

		/// <summary>
		/// Gets or sets whether this is a final item and the support center should be closed after being reached.
		/// </summary>
		public bool Final
		{
			get => final;
			set
			{
				if (final != value)
				{
					final = value;
					OnPropertyChanged(nameof(Final));
				}
			}
		}

		/// <summary>
		/// Gets or sets whether this is an entry point into the tree, not referenced by any other items. The full app
		/// requires exactly one such item.
		/// </summary>
		public bool Start
		{
			get => start;
			set
			{
				if (start != value)
				{
					start = value;
					OnPropertyChanged(nameof(Start));
				}
			}
		}

		#endregion

		#region ICloneable<SupportTreeItem> Members

		/// <summary>
		/// Creates a deep copy of the object.
		/// </summary>
		public SupportTreeItem Clone()
		{
			SupportTreeItem copy = new SupportTreeItem();
			copy.Merge(this);
			// Merge shares array references with the source. Choices hold objects and are cloned
			// one by one, while the tag and topic arrays hold strings and only need a new array.
			copy.Choices = ArrayUtility.Clone(copy.Choices);
			// Without these three reassignments, editing an array in the copy would also change
			// the original item.
			copy.FallbackTags = ArrayUtility.ClonePrimitive(copy.FallbackTags);
			copy.HelpTopicIds = ArrayUtility.ClonePrimitive(copy.HelpTopicIds);
			return copy;
		}

		#endregion

		#region IMergeable<SupportTreeItem> Members

		/// <summary>
		/// Merges the specified item with this one.
		/// </summary>
		public bool Merge(SupportTreeItem other)
		{
			using (var tracker = GetTracker())
			{
				// Every property is overwritten, including with null, so Merge replaces this
				// item's contents rather than filling gaps. Arrays are shared by reference at this
				// point.
				Choices = other.Choices;
				Description = other.Description;
				FallbackId = other.FallbackId;
				FallbackPriority = other.FallbackPriority;
				FallbackTags = other.FallbackTags;
				FallbackText = other.FallbackText;
				Final = other.Final;
				HelpTopicIds = other.HelpTopicIds;
				Id = other.Id;
				NavigationText = other.NavigationText;
				NavigationUrl = other.NavigationUrl;
				NextId = other.NextId;
				PlaceholderText = other.PlaceholderText;
				Start = other.Start;
				Type = other.Type;

				// True when any setter saw a different value. Array properties count as changed
				// only when the reference differs, not the contents.
				return tracker.ChangeCount > 0;
			}
		}

		#endregion
	}
}
