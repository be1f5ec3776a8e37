/*
 * Sorted, observable list of messages that keeps a live unread count. It listens to each message's
 * PropertyChanged while the message is in the list. It re-announces UnreadCount when a Read value
 * changes or when an unread message enters or leaves.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class MessageCollection : SortedObservableCollection<Message>
    {
        public MessageCollection() : base()
        {

        }

        public int UnreadCount {
            // Recounted by a full scan on every read; the notifications only tell listeners to
            // read it again.
            get { return this.Where(m => !m.Read).Count(); }
        }

        public Message GetById(string id)
        {
            return this.FirstOrDefault(m => m.Id == id);
        }

        public MessageCollection Clone()
        {
            var clone = new MessageCollection();

            foreach (var item in this) {
                clone.Add(item.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<Message> other)
        {
            return Merge(other,
                (m1, m2) => m1.Id.CompareTo(m2.Id),
                (m1, m2) => m1.Updated.CompareTo(m2.Updated)
            );
        }


        protected override void OnItemAdded(Message item)
        {
            base.OnItemAdded(item);

            // The matching unsubscribe in OnItemRemoved keeps a removed message's Read changes
            // from still raising UnreadCount here.
            item.PropertyChanged += OnMessagePropertyChanged;

            // Adding a message already marked read leaves the count as it was, so nothing is
            // raised.
            if (!item.Read) {
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UnreadCount)));
            }
        }

        protected override void OnItemRemoved(Message item)
        {
            base.OnItemRemoved(item);

            item.PropertyChanged -= OnMessagePropertyChanged;

            if (!item.Read) {
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UnreadCount)));
            }
        }

        void OnMessagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Read matters here; changes to any other property of a message are ignored.
            if (e.PropertyName == nameof(Message.Read)) {
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UnreadCount)));
            }
        }
    }
}
