/*
 * Represents one message with sender and agent identifiers, subject, content, an optional action
 * link with text and icon, status flags and timestamps. Setters store a value and raise a property
 * change only when it differs. IsContentValid is a static check of a candidate content string
 * against a non-empty rule and MaxContentLength, returning a reason from the Strings resources on
 * failure. Messages sort by Created, oldest first, but are equal by Id alone. Merge copies all
 * eighteen properties inside a tracker scope, and Clone is Merge into a fresh instance.
 */
using System;
using Prism.Models.Resources;

namespace Prism.Models
{
    public sealed class Message : Core.Model, IComparable<Message>, IEquatable<Message>, IMergeable<Message>,  ICloneable<Message>
    {
        string id;
        MessageType type;
        DateTime created;
        DateTime updated;
        string agentId;
        string senderId;
        string senderName;
        string subject;
        string content;
        bool deleted;
        bool hidden;
        bool read;
        bool automated;
        string actionUrl;
        string actionText;
        MessageActionIcon actionIcon;
        string diagnostics;
        bool rating;

        /// <summary>
        /// Leaves every field at its default: null strings, false flags, DateTime.MinValue
        /// timestamps and the zero value of each enum.
        /// </summary>
        public Message()
        {

        }

        /// <summary>
        /// Upper bound of 8000 used by IsContentValid, counted as string.Length counts, in UTF-16
        /// code units.
        /// </summary>
        public static int MaxContentLength {
            get { return 8000; }
        }

        public string Id {
            get { return id; }
            set { if (id != value) { id = value; OnPropertyChanged(nameof(Id)); } }
        }

        public MessageType Type {
            get { return type; }
            set { if (type != value) { type = value; OnPropertyChanged(nameof(Type)); } }
        }

        public string AgentId {
            get { return agentId; }
            set { if (agentId != value) { agentId = value; OnPropertyChanged(nameof(AgentId)); } }
        }

        public string SenderId {
            get { return senderId; }
            set { if (senderId != value) { senderId = value; OnPropertyChanged(nameof(SenderId)); } }
        }

        public string SenderName {
            get { return senderName; }
            set { if (senderName != value) { senderName = value; OnPropertyChanged(nameof(SenderName)); } }
        }

        public string Subject {
            get { return subject; }
            set { if (subject != value) { subject = value; OnPropertyChanged(nameof(Subject)); } }
        }

        public string Content {
            get { return content; }
            set { if (content != value) { content = value; OnPropertyChanged(nameof(Content)); } }
        }

        public string ActionUrl {
            get { return actionUrl; }
            set { if (actionUrl != value) { actionUrl = value; OnPropertyChanged(nameof(ActionUrl)); } }
        }

        public string ActionText {
            get { return actionText; }
            set { if (actionText != value) { actionText = value; OnPropertyChanged(nameof(ActionText)); } }
        }

        public MessageActionIcon ActionIcon {
            get { return actionIcon; }
            set { if (actionIcon != value) { actionIcon = value; OnPropertyChanged(nameof(ActionIcon)); } }
        }

        public DateTime Created {
            get { return created; }
            set { if (created != value) { created = value; OnPropertyChanged(nameof(Created)); } }
        }

        public DateTime Updated {
            get { return updated; }
            set { if (updated != value) { updated = value; OnPropertyChanged(nameof(Updated)); } }
        }

        public bool Deleted {
            get { return deleted; }
            set { if (deleted != value) { deleted = value; OnPropertyChanged(nameof(Deleted)); } }
        }

        public bool Hidden {
            get { return hidden; }
            set { if (hidden != value) { hidden = value; OnPropertyChanged(nameof(Hidden)); } }
        }

        /// <summary>
        /// MessageCollection watches this property by name, and its UnreadCount notification
        /// depends on this setter raising a change named Read.
        /// </summary>
        public bool Read {
            get { return read; }
            set { if (read != value) { read = value; OnPropertyChanged(nameof(Read)); } }
        }

        public bool Automated {
            get { return automated; }
            set { if (automated != value) { automated = value; OnPropertyChanged(nameof(Automated)); } }
        }

        public string Diagnostics {
            get { return diagnostics; }
            set { if (diagnostics != value) { diagnostics = value; OnPropertyChanged(nameof(Diagnostics)); } }
        }

        public bool Rating {
            get { return rating; }
            set { if (rating != value) { rating = value; OnPropertyChanged(nameof(Rating)); } }
        }

        public static bool IsContentValid(string content, out string message)
        {
            // Null is treated as empty, so null and "" both fail with MessageContentEmpty;
            // whitespace-only content has a nonzero length and passes this check.
            content = content ?? string.Empty;

            if (content.Length == 0) {
                message = Strings.MessageContentEmpty;
                return false;
            }

            // e.g. 8000 chars passes and 8001 fails with MessageContentTooLong; the empty check
            // runs first, so empty input never reaches this test.
            if (content.Length > MaxContentLength) {
                message = Strings.MessageContentTooLong;
                return false;
            }

            // As an out parameter, message must be assigned on every path; success leaves it null.
            message = null;
            return true;
        }

        public Message Clone()
        {
            var copy = new Message();
            // The copy starts with every property equal to the source's, set through the same
            // setters Merge uses.
            copy.Merge(this);
            return copy;
        }

        public bool Merge(Message update)
        {
            // Checked before the tracker opens, so a null update throws without touching any
            // property.
            if (update is null)
                throw new ArgumentNullException(nameof(update));

            // Each setter compares first, so properties that already match the update raise
            // nothing.
            using (var tracker = GetTracker()) {
                Id = update.Id;
                Type = update.Type;
                Subject = update.Subject;
                Content = update.Content;
                Created = update.Created;
                Deleted = update.Deleted;
                Hidden = update.Hidden;
                Updated = update.Updated;
                SenderId = update.SenderId;
                AgentId = update.AgentId;
                SenderName = update.SenderName;
                Read = update.Read;
                Automated = update.Automated;
                ActionUrl = update.ActionUrl;
                ActionText = update.ActionText;
                ActionIcon = update.ActionIcon;
                Diagnostics = update.Diagnostics;
                Rating = update.Rating;

                // Read inside the using block, before the tracker is disposed.
                return tracker.ChangeCount > 0;
            }
        }

        public int CompareTo(Message other)
        {
            if (other is null)
                return 1;

            // Ascending by Created, so older messages sort first; Notification uses the opposite
            // direction.
            return Created.CompareTo(other.Created);
        }

        public bool Equals(Message other)
        {
            if (other is null)
                return false;

            // string.Equals treats two null Ids as equal, so two messages without Ids count as the
            // same message.
            return string.Equals(Id, other.Id);
        }
    }
}
