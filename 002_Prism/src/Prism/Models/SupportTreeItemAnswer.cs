using Prism.Models.Core;
using Prism.Models.Resources;

namespace Prism.Models
{
	/// <summary>
	/// Represents an answer in a multiple choice question.
	/// </summary>
	public class SupportTreeItemAnswer : Model
	{
		#region Fields

		/// <summary>
		/// Each ID field can be set independently. This model does not tie any of them to the
		/// question type.
		/// </summary>
		private string accountId;
		private string balanceId;
		private string billId;
		private string billerId;
		private string paydayId;
		private string serviceId;
		private string reminderId;
		private string suggestionId;
		private string subServiceId;
		private string receiptId;
		private string choice;
		private string id;
		private string text;

		#endregion

		#region Static Properties

		/// <summary>
		/// Gets the maximum text length allowed.
		/// </summary>
		public static int MaxTextLength => 1000;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the account ID.
		/// </summary>
		public string AccountId
		{
			get => accountId;
			set
			{
				if (accountId != value)
				{
					accountId = value;
					OnPropertyChanged(nameof(AccountId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the balance ID. If set, paying off the balance in full will upgrade the answer to complete success. This
		/// is only applicable to SpendingPlan_ConsolidationDate conversations.
		/// </summary>
		public string BalanceId
		{
			get => balanceId;
			set
			{
				if (balanceId != value)
				{
					balanceId = value;
					OnPropertyChanged(nameof(BalanceId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the bill ID.
		/// </summary>
		public string BillId
		{
			get => billId;
			set
			{
				if (billId != value)
				{
					billId = value;
					OnPropertyChanged(nameof(BillId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the biller ID.
		/// </summary>
		public string BillerId
		{
			get => billerId;
			set
			{
				if (billerId != value)
				{
					billerId = value;
					OnPropertyChanged(nameof(BillerId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the service ID.
		/// </summary>
		public string ServiceId
		{
			get => serviceId;
			set
			{
				if (serviceId != value)
				{
					serviceId = value;
					OnPropertyChanged(nameof(ServiceId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the reminder ID.
		/// </summary>
		public string ReminderId
		{
			get => reminderId;
			set
			{
				if (reminderId != value)
				{
					reminderId = value;
					OnPropertyChanged(nameof(ReminderId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the suggestion ID.
		/// </summary>
		public string SuggestionId
		{
			get => suggestionId;
			set
			{
				if (suggestionId != value)
				{
					suggestionId = value;
					OnPropertyChanged(nameof(SuggestionId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the sub service ID.
		/// </summary>
		public string SubServiceId
		{
			get => subServiceId;
			set
			{
				if (subServiceId != value)
				{
					subServiceId = value;
					OnPropertyChanged(nameof(SubServiceId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the payday ID.
		/// </summary>
		public string PaydayId
		{
			get => paydayId;
			set
			{
				if (paydayId != value)
				{
					paydayId = value;
					OnPropertyChanged(nameof(PaydayId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the receipt ID.
		/// </summary>
		public string ReceiptId
		{
			get => receiptId;
			set
			{
				if (receiptId != value)
				{
					receiptId = value;
					OnPropertyChanged(nameof(ReceiptId));
				}
			}
		}

		/// <summary>
		/// Gets or sets the chosen option.
		/// </summary>
		public string Choice
		{
			get => choice;
			set
			{
				if (choice != value)
				{
					choice = value;
					OnPropertyChanged(nameof(Choice));
				}
			}
		}

		/// <summary>
		/// Gets or sets the ID of the question being answered.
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
		/// Gets or sets the answer.
		/// </summary>
		public string Text
		{
			get => text;
			set
			{
				if (text != value)
				{
					text = value;
					OnPropertyChanged(nameof(Text));
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Validates the specified option.
		/// </summary>
		public static bool IsChoiceValid(string choice, out string message)
		{
			// Null and "" are both rejected with the empty message. A string made only of spaces
			// passes.
			if (string.IsNullOrEmpty(choice))
			{
				message = Strings.MessageContentEmpty;
				return false;
			}
			// The limit is inclusive: 1000 characters is accepted and 1001 is rejected.
			if (choice.Length > MaxTextLength)
			{
				message = Strings.MessageContentTooLong;
				return false;
			}
			// The message is set to null on success so the out parameter is always assigned.
			message = null;
			return true;
		}

		/// <summary>
		/// Validates the specified text.
		/// </summary>
		public static bool IsTextValid(string text, out string message)
		{
			// Works the same way as IsChoiceValid: empty is checked first, then the length against
			// MaxTextLength. A null text therefore never reaches the Length call.
			if (string.IsNullOrEmpty(text))
			{
				message = Strings.MessageContentEmpty;
				return false;
			}

			// The length counts UTF-16 code units, so characters outside the basic plane use two
			// of the 1000.
			if (text.Length > MaxTextLength)
			{
				message = Strings.MessageContentTooLong;
				return false;
			}

			message = null;
			return true;
		}

		#endregion
	}
}
