using System;
using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Holds a topic where the user can learn how to use a specific feature of the service.
	/// </summary>
	public sealed class HelpTopic
		: Model, IComparable<HelpTopic>, IEquatable<HelpTopic>, IMergeable<HelpTopic>
	{
		private string id;
		private HelpTopicType type;
		private string title;
		private string subject;
		private string summary;
		private string content;
		private string category;
		/// <summary>
		/// Order is a string, so it sorts as text rather than as a number: "10" comes before "9"
		/// unless the values are zero-padded.
		/// </summary>
		private string order;
		private DateTime created;
		private DateTime updated;
		private bool detailed;
		private bool published;
		private string imageLink;
		private HelpTopicAudience audience;


		public HelpTopic() : base()
		{
		}


		/// <summary>
		/// A string that uniquely identifies the help topic.
		/// </summary>
		public string Id
		{
			get { return this.id; }
			set
			{
				// A change notification is raised only when the value actually differs, so
				// assigning the current value again stays silent.
				if (this.id != value)
				{
					this.id = value;
					this.OnPropertyChanged("Id");
				}
			}
		}

		/// <summary>
		/// A specific type of help topic.
		/// </summary>
		public HelpTopicType Type
		{
			get { return this.type; }
			set
			{
				if (this.type != value)
				{
					this.type = value;
					this.OnPropertyChanged("Type");
				}
			}
		}

		/// <summary>
		/// A string that helps identify the help topic.
		/// </summary>
		public string Title
		{
			get { return this.title; }
			set
			{
				if (this.title != value)
				{
					this.title = value;
					this.OnPropertyChanged("Title");
				}
			}
		}

		/// <summary>
		/// A string that helps identify the help topic.
		/// </summary>
		public string Subject
		{
			get { return this.subject; }
			set
			{
				if (this.subject != value)
				{
					this.subject = value;
					this.OnPropertyChanged("Subject");
				}
			}
		}
	
		/// <summary>
		/// A string that holds a summary of the help topic.
		/// </summary>
		public string Summary
		{
			get { return this.summary; }
			set
			{
				if (this.summary != value)
				{
					this.summary = value;
					this.OnPropertyChanged("Summary");
				}
			}
		}
	
		/// <summary>
		/// A string that holds the detailed content of the help topic.
		/// </summary>
		public string Content
		{
			get { return this.content; }
			set
			{
				if (this.content != value)
				{
					this.content = value;
					this.OnPropertyChanged("Content");
				}
			}
		}
	
		/// <summary>
		/// A category the help topic is assigned to. This is a more generic version of Type, but is a free-form string.
		/// </summary>
		public string Category
		{
			get { return this.category; }
			set
			{
				if (this.category != value)
				{
					this.category = value;
					this.OnPropertyChanged("Category");
				}
			}
		}

		/// <summary>
		/// A value indicating the order the help topic should be displayed in lists.
		/// </summary>
		public string Order
		{
			get { return this.order; }
			set
			{
				if (this.order != value)
				{
					this.order = value;
					this.OnPropertyChanged("Order");
				}
			}
		}

		/// <summary>
		/// The date/time the help topic was created.
		/// </summary>
		public DateTime Created
		{
			get { return this.created; }
			set
			{
				if (this.created != value)
				{
					this.created = value;
					this.OnPropertyChanged("Created");
				}
			}
		}

		/// <summary>
		/// The date/time the help topic was last updated.
		/// </summary>
		public DateTime Updated
		{
			get { return this.updated; }
			set
			{
				if (this.updated != value)
				{
					this.updated = value;
					this.OnPropertyChanged("Updated");
				}
			}
		}

		/// <summary>
		/// Whether or not the help topic has detailed content.
		/// </summary>
		public bool Detailed
		{
			get { return this.detailed; }
			set
			{
				if (this.detailed != value)
				{
					this.detailed = value;
					this.OnPropertyChanged("Detailed");
				}
			}
		}
	
		/// <summary>
		/// Whether or not the help topic is published and visible to users.
		/// </summary>
		public bool Published
		{
			get { return this.published; }
			set
			{
				if (this.published != value)
				{
					this.published = value;
					this.OnPropertyChanged("Published");
				}
			}
		}

		/// <summary>
		/// A value indicating which audiences a help topic is visible to.
		/// </summary>
		public HelpTopicAudience Audience
		{
			get { return this.audience; }
			set
			{
				if (this.audience != value)
				{
					this.audience = value;
					this.OnPropertyChanged("Audience");
				}
			}
		}

		/// <summary>
		/// A string that represents a link to an image for an article.
		/// </summary>
		public string ImageLink
		{
			get { return this.imageLink; }
			set
			{
				if (this.imageLink != value)
				{
					this.imageLink = value;
					this.OnPropertyChanged("ImageLink");
				}
			}
		}

		/// <summary>
		/// Sorts by Type first. Within CommonQuestions it then sorts by Category, then by Order,
		/// and finally by Subject with articles ignored. A null other sorts before this topic.
		/// </summary>
		public int CompareTo(HelpTopic other)
		{
			if (other == null)
				return +1;

			if (this.Type != other.Type)
				return this.Type.CompareTo(other.Type);

			// Category takes part only for CommonQuestions, so for other types topics of different
			// categories are ordered by Order alone. When the categories differ, this.Category
			// must be non-null.
			if (this.Type == HelpTopicType.CommonQuestions && this.Category != other.Category)
				return this.Category.CompareTo(other.Category);

			// When the orders differ, this.Order must be non-null.
			if (this.Order != other.Order)
				return this.Order.CompareTo(other.Order);

			return StringExtensions.CompareToIgnoreArticle(this.Subject, other.Subject);
		}

		/// <summary>
		/// Identity is the Id alone, so two topics with the same Id but different text count as
		/// equal.
		/// </summary>
		public bool Equals(HelpTopic other)
		{
			if (other == null)
				return false;			
			return (string.Equals(this.Id, other.Id));
		}

		/// <summary>
		/// Copies every field from update and reports whether any of them changed. Setters that
		/// receive an equal value raise nothing, so a merge with identical data returns false.
		/// </summary>
		public bool Merge(HelpTopic update)
		{
			if (update == null)
				throw new ArgumentNullException("update");
		
			using (var changes = this.GetTracker())
			{
				this.Id = update.Id;
				this.Title = update.title;
				this.Type = update.Type;
				this.Subject = update.Subject;
				this.Created = update.Created;
				this.Updated = update.Updated;
				this.Summary = update.Summary;
				this.Category = update.Category;
				this.Published = update.Published;
				this.Audience = update.Audience;
				this.Order = update.Order;
				this.ImageLink = update.ImageLink;
			
				// Content is taken only from a detailed update, so merging a summary-only update
				// keeps the content already held.
				if (update.Detailed)
					this.Content = update.Content;
			
				// Detailed can be set by a merge but never cleared by one.
				this.Detailed = this.Detailed || update.Detailed;
			
				// The return sits inside the using block, so the count is read before the tracker
				// is disposed.
				return (changes.ChangeCount > 0);
			}
		}

		public HelpTopic Clone()
		{
			// A fresh topic starts with Detailed false, so the clone gets Content only when this
			// topic is detailed.
			HelpTopic clone = new HelpTopic();
			clone.Merge(this);
			return clone;
		}
	}
}
