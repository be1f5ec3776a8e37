/*
 * Holds notifications in a sorted observable collection and adds lookup by Id, a deep copy and a
 * merge. Merge drops null entries and passes the base Merge one comparer on Id and one on Updated,
 * returning the base result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class NotificationCollection : SortedObservableCollection<Notification>, ICloneable<NotificationCollection>
    {
        public NotificationCollection() : base()
        {
        }

        /// <summary>
        /// Scans in collection order and returns the first match, or null when no notification has
        /// this Id.
        /// </summary>
        public Notification GetById(string id)
        {
            return this.FirstOrDefault(n => n.Id == id);
        }

        /// <summary>
        /// Clones each notification rather than sharing it, so edits to the copy leave this
        /// collection's items untouched.
        /// </summary>
        public NotificationCollection Clone()
        {
            var clone = new NotificationCollection();

            foreach (var notification in this)
            {
                clone.Add(notification.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<Notification> other)
        {
            var notifications = other.Where(n => n != null);

            return this.Merge(notifications, (Notification n1, Notification n2) =>
            {
                // Calls CompareTo on n1.Id, so Id must be non-null on the first argument.
                return n1.Id.CompareTo(n2.Id);
            }, (Notification n1, Notification n2) =>
            {
                return n1.Updated.CompareTo(n2.Updated);
            });
        }
    }
}
