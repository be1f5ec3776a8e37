/*
 * Keeps document lists per string key, where a key is either a biller id or a biller id joined to
 * an account id with "_". GetById reads both lists for one account and returns them combined.
 * Merge and Update both fold another instance into this one. Merge hands each matching list to
 * DocumentCollection.Merge. Update instead works document by document through OnAddOrUpdate.
 */
using Prism.Models.Core;
using System.Collections.Generic;

namespace Prism.Models
{
    public class BillerDocumentCollection : Model, ICloneable<BillerDocumentCollection>
    {
        /// <summary>
        /// Created lazily by the Collections getter, so code in this class reads through the
        /// property rather than the field.
        /// </summary>
        private Dictionary<string, DocumentCollection> collections;

        public BillerDocumentCollection()
        {
        }

        public Dictionary<string, DocumentCollection> Collections
        {
            get
            {
                // Creating the dictionary here does not raise a property change; only the setter
                // does.
                if (this.collections == null)
                {
                    this.collections = new Dictionary<string, DocumentCollection>();
                }
                return this.collections;
            }
            set
            {
                if (this.collections != value)
                {
                    this.collections = value;
                    this.OnPropertyChanged(nameof(this.Collections));
                }
            }
        }

        /// <summary>
        /// Builds the key from both ids, for example billerId "b1" and billerAccountId "a2" give
        /// "b1_a2". An empty list is stored for each key that is missing, so a read also adds
        /// entries to the dictionary.
        /// </summary>
        public DocumentCollection GetById(string billerId, string billerAccountId)
        {
            var key = billerId + "_" + billerAccountId;
            if (!this.Collections.ContainsKey(key))
            {
                this.Collections[key] = new DocumentCollection();
            }

            if (!this.Collections.ContainsKey(billerId))
            {
                this.Collections[billerId] = new DocumentCollection();
            }

            // Returns a fresh list holding the account-specific documents first, then the
            // biller-wide ones. Adding to the result changes neither stored list.
            var result = new DocumentCollection();
            result.AddRange(this.Collections[key]);
            result.AddRange(this.Collections[billerId]);
            return result;
        }

        public BillerDocumentCollection Clone()
        {
            // Each per-key DocumentCollection is copied into a new list, so the clone does not
            // share its per-key collections with this instance.
            var result = new BillerDocumentCollection();
            foreach (var item in this.Collections)
            {
                var copy = new DocumentCollection();
                copy.AddRange(item.Value);
                result.Collections[item.Key] = copy;
            }
            return result;
        }

        /// <summary>Merge another collection into this one.</summary>
        public bool Merge(BillerDocumentCollection other)
        {
            bool result = false;

            foreach (var item in other.Collections)
            {
                if (this.Collections.ContainsKey(item.Key))
                {
                    if (this.Collections[item.Key].Merge(item.Value))
                    {
                        result = true;
                    }
                }
                else
                {
                    // The other instance's DocumentCollection is stored itself, not copied, so
                    // this object and other then share that list.
                    this.Collections[item.Key] = item.Value;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>Update this collection with another one.</summary>
        public bool Update(BillerDocumentCollection other)
        {
            bool result = false;

            foreach (var item in other.Collections)
            {
                if (this.Collections.ContainsKey(item.Key))
                {
                    // Using |= keeps the result true once any key reports a change.
                    result |= this.OnAddOrUpdate(this.Collections[item.Key], item.Value);
                }
                else
                {
                    this.Collections[item.Key] = item.Value;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds each imported document whose Id is not found in origin. A document that is found is
        /// merged into the local copy. Returns true if anything was added or merged.
        /// </summary>
        private bool OnAddOrUpdate(DocumentCollection origin, DocumentCollection other)
        {
            bool result = false;
            foreach (var importDocument in other)
            {
                var localDocument = origin.GetById(importDocument.Id);
                if (localDocument == null)
                {
                    origin.Add(importDocument);
                    result = true;
                }
                else
                {
                    // The comparison is taken before Merge, because Merge may change
                    // localDocument, and comparing afterwards could then give a different result.
                    var cmp = localDocument.CompareTo(importDocument);

                    if (localDocument.Merge(importDocument))
                    {
                        // When the two documents compared unequal before the merge, the merged
                        // document is removed and added again, so Add places it afresh with its
                        // updated values.
                        if (cmp != 0)
                        {
                            origin.Remove(localDocument);
                            origin.Add(localDocument);
                        }
                        result = true;
                    }
                }
            }
            return result;
        }
    }
}
