/*
 * Filtered view over a NotificationCollection that drops the listed bank notification types and,
 * unless showHidden is set, items marked Hidden. While an item is in the view, its PropertyChanged
 * event is subscribed. Entering, leaving, or changing Read, Seen or InboxDismissed raises change
 * notifications for UnreadCount and UnseenCount, so anything bound to those counts refreshes.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Prism.Models
{
    public class VisibleNotificationCollection : SortedFilteredObservableCollection<Notification>
    {
        public VisibleNotificationCollection(NotificationCollection collection)
            : this(collection, false)
        {
        }

        public VisibleNotificationCollection(NotificationCollection collection, bool showHidden)
            : base(collection, Filter(showHidden), new[] { "Hidden" })
        {
        }

        public int UnreadCount
        {
            // Recomputed by a full scan on each read; no totals are cached, so the change events
            // are the only signal that a count moved.
            get { return this.Where(item => !item.Read).Count(); }
        }

        public int UnseenCount
        {
            get { return this.Where(item => !item.Seen && !item.InboxDismissed).Count(); }
        }

        /// <summary>
        /// Only unseen items, or items whose Level is not Normal, qualify. The highest Level wins
        /// first, then unseen before seen, then the newest Created. A seen high-level item outranks
        /// an unseen Normal one. Returns null if nothing qualifies.
        /// </summary>
        public Notification GetTileNotification()
        {
            return this.Where(n => !n.Seen || n.Level != NotificationLevel.Normal)
                .OrderByDescending(n => n.Level)
                .ThenByDescending(n => !n.Seen)
                .ThenByDescending(n => n.Created)
                .FirstOrDefault();
        }

        public Notification GetById(string id)
        {
            return this.FirstOrDefault(b => b.Id == id);
        }

        /// <summary>
        /// The handler attached here is detached in OnItemRemoved, so an item that has left the
        /// view stops raising count changes for it.
        /// </summary>
        protected override void OnItemAdded(Notification item)
        {
            item.PropertyChanged += OnNotificationPropertyChanged;

            if (!item.Read)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("UnreadCount"));
            }

            if (!item.Seen || !item.InboxDismissed)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("UnseenCount"));
            }
        }

        protected override void OnItemRemoved(Notification item)
        {
            item.PropertyChanged -= OnNotificationPropertyChanged;

            if (!item.Read)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("UnreadCount"));
            }

            if (!item.Seen || !item.InboxDismissed)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("UnseenCount"));
            }
        }

        /// <summary>
        /// The five listed bank types are excluded even when showHidden is true. Every other type
        /// passes if showHidden is set or the item is not Hidden.
        /// </summary>
        private static Func<Notification, bool> Filter(bool showHidden)
        {
            return notification =>
            {
                switch (notification.Type)
                {
                    case NotificationType.BankOutboundWireCancelled:
                    case NotificationType.BankOutboundWireSubmitted:
                    case NotificationType.BankDeposit:
                    case NotificationType.BankWithdrawal:
                    case NotificationType.BankAutomaticBill:
                        return false;
                }

                return (showHidden) || (!notification.Hidden);
            };
        }

        /// <summary>
        /// Maps an item's changed property to the derived count it affects. Other property names
        /// are ignored.
        /// </summary>
        private void OnNotificationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Read":

                    OnPropertyChanged(new PropertyChangedEventArgs("UnreadCount"));
                    break;

                case "Seen":
                case "InboxDismissed":

                    OnPropertyChanged(new PropertyChangedEventArgs("UnseenCount"));
                    break;
            }
        }
    }
}
