/*
 * Keeps biller issues in a sorted observable collection, adding lookups and a merge with Name
 * ordering and its own change test.
 */
using System.Linq;

namespace Prism.Models
{
    public class BillerIssueCollection : SortedObservableCollection<BillerIssue>
    {
        public BillerIssueCollection() { }

        /// <summary>
        /// Linear scan returning the first issue whose Id matches, or null.
        /// </summary>
        public BillerIssue GetById(string id)
        {
            return this.FirstOrDefault(s => s.Id == id);
        }

        /// <summary>
        /// Only open issues match, so a record whose issues are all closed gives null.
        /// </summary>
        public BillerIssue GetByRecordId(string recordId)
        {
            return this.FirstOrDefault(s => s.RecordId == recordId && s.Status == BillerIssueStatus.Open);
        }
        public bool Merge(System.Collections.Generic.ICollection<BillerIssue> other)
        {
            return Merge(other, (s1, s2) => s1.Name.CompareTo(s2.Name), (s1, s2) =>
            {
                // Compares Updated first, then SubscriptionCount; equal times with counts 3 and 5
                // give a negative result, and only both equal gives 0.
                int rc = s1.Updated.CompareTo(s2.Updated);
                if (rc != 0)
                    return rc;
                rc = s1.SubscriptionCount.CompareTo(s2.SubscriptionCount);
                if (rc != 0)
                    return rc;
                // don't compare subscribed as these changes are client initiated
                return 0;
            });
        }
    }
}
