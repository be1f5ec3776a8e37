using System;
using System.Linq;
using Prism.Models.Core;

namespace Prism.Models
{
	/// <summary>
	/// Represents the entire customer support tree hierarchy.
	/// </summary>
	public class SupportTree : Model, IMergeable<SupportTree>, ICloneable<SupportTree>
	{
		#region Fields

		private string id;
		private SupportTreeType type;
		private SupportTreeItem[] items;
		private DateTime created;
		private string authorId;
		private bool published;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the ID of the support tree.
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
		/// Gets or sets the type of the support tree.
		/// </summary>
		public SupportTreeType Type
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
		/// Gets or sets the items that make up the support tree.
		/// </summary>
		public SupportTreeItem[] Items
		{
			get => items;
			set
			{
				if (items != value)
				{
					items = value;
					OnPropertyChanged(nameof(Items));
				}
			}
		}

		/// <summary>
		/// Gets or sets the ID of the person who created the support tree.
		/// </summary>
		public string AuthorId
		{
			get => authorId;
			set
			{
				if (authorId != value)
				{
					authorId = value;
					OnPropertyChanged(nameof(AuthorId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the date the support tree was created.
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
		/// Gets or sets whether the support tree is published.
		/// </summary>
		public bool Published
		{
			get => published;
			set
			{
				if (published != value)
				{
					published = value;
					OnPropertyChanged(nameof(Published));
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Attempts to retrieve a support tree item by its ID.
		/// </summary>
		public SupportTreeItem GetById(string id)
		{
			// Returns null when no item has the ID. If several items share an ID, the first in
			// array order wins. Throws if Items is null.
			return items.FirstOrDefault(i => i.Id == id);
		}

		/// <summary>
		/// Attempts to retrieve the first item.
		/// </summary>
		public SupportTreeItem GetFirstItem()
		{
			// Picks the first item marked Start, or null if none is marked. Only the first is
			// returned when more than one is marked.
			return items.FirstOrDefault(i => i.Start);
		}

		#endregion

		#region ICloneable<SupportTree> Members

		/// <summary>
		/// Creates a deep copy of the object.
		/// </summary>
		public SupportTree Clone()
		{
			SupportTree copy = new SupportTree();
			copy.Merge(this);
			// Merge copies the array reference, so without this step the copy and the source would
			// share one Items array and its elements.
			copy.Items = ArrayUtility.Clone(copy.Items);
			return copy;
		}

		#endregion

		#region IMergeable<SupportTree> Members

		/// <summary>
		/// Merges the specified tree with this one.
		/// </summary>
		public bool Merge(SupportTree tree)
		{
			// Changes are counted by the tracker while it is in scope, so the return value is true
			// only if at least one property actually changed.
			using (var tracker = GetTracker())
			{
				AuthorId = tree.AuthorId;
				Created = tree.Created;
				Id = tree.Id;
				Type = tree.Type;
				// This assigns the other tree's array by reference; Merge on its own makes a
				// shallow copy, and Clone replaces the array afterwards.
				Items = tree.Items;
				Published = tree.Published;

				return tracker.ChangeCount > 0;
			}
		}

		#endregion
	}
}
