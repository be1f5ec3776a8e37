namespace Prism.Models
{
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Linq;
    
    /// <summary>
    /// Option sets for each bill, found by matching both biller id and bill id.
    /// </summary>
    public class BillPaymentOptionsCollection : ObservableCollection<BillPaymentOptions>
    {
        public BillPaymentOptionsCollection()
        {
        }

        public BillPaymentOptions GetById(string billerId, string billId)
        {
            // This is a linear search. A match requires both ids to be equal, and two null ids
            // count as equal.
            return this.FirstOrDefault(o => o.BillerId == billerId && o.BillId == billId);
        }

        /// <summary>
        /// Adds the list of options. If an item existing with the same biller and bill id
        /// it will be updated with the new info.
        /// </summary>
        /// <param name="options"></param>
        public void Add(IEnumerable<BillPaymentOptions> options)
        {
            // New items are collected first and added together after the loop, so the collection
            // is not changed while existing items are being merged.
            var newOptions = new List<BillPaymentOptions>();
            foreach (var option in options)
            {
                // Only items already in the collection are searched, so two new entries with the
                // same ids in one call are both added.
                var exists = this.GetById(option.BillerId, option.BillId);
                if (exists != null)
                {
                    exists.Merge(option);
                }
                else
                {
                    newOptions.Add(option);
                }
            }

            // AddRange is not a member of ObservableCollection, so it must be defined outside the
            // shown code.
            this.AddRange(newOptions);
        }
    }
}
