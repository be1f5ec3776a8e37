/*
 * Keeps payments in a sorted observable list with lookup by Id, deep cloning, and merging by Id
 * and Updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class PaymentCollection : SortedObservableCollection<Payment>, ICloneable<PaymentCollection>
    {
        #region Constructors

        public PaymentCollection()
            : base()
        {
        }

        #endregion

        #region Find Methods

        public Payment GetById(string id)
        {
            return this.FirstOrDefault(b => b.Id == id);
        }

        #endregion

        #region Clone Methods

        public PaymentCollection Clone()
        {
            var clone = new PaymentCollection();
            foreach (var bill in this)
            {
                // Each payment is cloned, so the copy holds new instances rather than shared ones.
                clone.Add(bill.Clone());
            }

            return clone;
        }

        public bool Merge(ICollection<Payment> other)
        {
            // Passes the base Merge two comparisons, one ordering by Id and one by the Updated
            // timestamp.
            return this.Merge(other, (b1, b2) => b1.Id.CompareTo(b2.Id), (b1, b2) => b1.Updated.CompareTo(b2.Updated));
        }

        #endregion
    }
}
