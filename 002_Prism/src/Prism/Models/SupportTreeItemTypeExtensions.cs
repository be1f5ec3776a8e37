namespace Prism.Models
{
	/// <summary>
	/// Represents the type of a support tree item.
	/// </summary>
	public static class SupportTreeItemTypeExtensions
	{
		#region Methods

		/// <summary>
		/// Gets whether the specified type represents a picker.
		/// </summary>
		public static bool IsPicker(this SupportTreeItemType type)
		{
			// Any type not listed here, including values added to the enum later, counts as not a
			// picker until it is added to this list.
			switch (type)
			{
				case SupportTreeItemType.PickAccount:
				case SupportTreeItemType.PickBalance:
				case SupportTreeItemType.PickBiller:
				case SupportTreeItemType.PickBill:
				case SupportTreeItemType.PickPayday:
				case SupportTreeItemType.PickService:
				case SupportTreeItemType.PickReceipt:
					return true;
				default:
					return false;
			}
		}

		#endregion
	}
}
