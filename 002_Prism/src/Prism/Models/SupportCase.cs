/*
 * Holds a support case's id, status and message status, and each property raises OnPropertyChanged
 * only when the assigned value differs from the stored one.
 */
using Prism.Models.Core;

namespace Prism.Models
{
    /// <summary>
    /// One support case of the user, as the service lists it.
    /// </summary>
    public class SupportCase : Model
    {
        private string id;
        private SupportCaseStatus status;
        private SupportCaseMessageStatus messageStatus;

        public string Id
        {
            get => id;
            set
            {
                // This is an ordinal string comparison, so reassigning the same id raises nothing;
                // a new case starts with a null id.
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        public SupportCaseStatus Status
        {
            get => status;
            set
            {
                // Enum values compare by their underlying number, and a new case starts at the
                // enum's default value, zero.
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        public SupportCaseMessageStatus MessageStatus
        {
            get => messageStatus;
            set
            {
                if (messageStatus != value)
                {
                    messageStatus = value;
                    OnPropertyChanged(nameof(MessageStatus));
                }
            }
        }
    }
}
