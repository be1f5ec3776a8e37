/*
 * Holds the payment options for one biller account, identified by BillerId and BillerAccountId,
 * plus a collection that upserts them by that pair. Merge copies another instance's properties in
 * two tracked groups. Changes to accounts, amounts, dates and fees count as option changes and
 * raise OptionsChanged, while identifiers and calculated strings count only toward Merge's return
 * value. Clone builds a fresh instance through Merge. FusePaymentOptionsCollection.Add merges
 * incoming options into any existing entry with the same pair and appends the rest.
 */
using Prism.Models.Core;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Models
{
    public class FusePaymentOptions : Model, IMergeable<FusePaymentOptions>,
        ICloneable<FusePaymentOptions>
    {
        #region Fields
        private string billerId;
        private string billerAccountId;

        private SupportedPaymentAccounts supportedAccounts;
        private SupportedPaymentAmounts supportedAmounts;
        private SupportedPaymentDates supportedDates;

        /// <summary>
        /// The setter compares arrays by reference, so assigning a different array holding the same
        /// fees still counts as a change.
        /// </summary>
        private Fee[] fees;
        private string calculatedFees;
        private string calculatedTotal;
        #endregion

        #region Events
        /// <summary>
        /// Raised only from Merge, and only when a property in the first tracked group changed.
        /// </summary>
        public event EventHandler OptionsChanged;
        #endregion

        #region Properties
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
        public string BillerAccountId
        {
            get => billerAccountId;
            set
            {
                if (billerAccountId != value)
                {
                    billerAccountId = value;
                    OnPropertyChanged(nameof(BillerAccountId));
                }
            }
        }

        public SupportedPaymentAccounts SupportedAccounts
        {
            get => supportedAccounts;
            set
            {
                if (supportedAccounts != value)
                {
                    supportedAccounts = value;
                    OnPropertyChanged(nameof(SupportedAccounts));
                }
            }
        }
        public SupportedPaymentAmounts SupportedAmounts
        {
            get => supportedAmounts;
            set
            {
                if (supportedAmounts != value)
                {
                    supportedAmounts = value;
                    OnPropertyChanged(nameof(SupportedAmounts));
                }
            }
        }
        public SupportedPaymentDates SupportedDates
        {
            get => supportedDates;
            set
            {
                if (supportedDates != value)
                {
                    supportedDates = value;
                    OnPropertyChanged(nameof(SupportedDates));
                }
            }
        }

        public Fee[] Fees
        {
            get => fees;
            set
            {
                if (fees != value)
                {
                    fees = value;
                    OnPropertyChanged(nameof(Fees));
                }
            }
        }
        public string CalculatedFees
        {
            get => calculatedFees;
            set
            {
                if (calculatedFees != value)
                {
                    calculatedFees = value;
                    OnPropertyChanged(nameof(CalculatedFees));
                }
            }
        }
        public string CalculatedTotal
        {
            get => calculatedTotal;
            set
            {
                if (calculatedTotal != value)
                {
                    calculatedTotal = value;
                    OnPropertyChanged(nameof(CalculatedTotal));
                }
            }
        }
        #endregion

        #region IClonable
        public FusePaymentOptions Clone()
        {
            var options = new FusePaymentOptions();
            // Because Merge assigns the array directly, the clone shares the same Fees array with
            // the source.
            options.Merge(this);
            return options;
        }
        #endregion

        #region IMerging
        public bool Merge(FusePaymentOptions options)
        {
            var change = false;
            var optionsChange = false;

            // Update fundamental properties.
            using (var tracker = GetTracker())
            {
                SupportedAccounts = options.SupportedAccounts;
                SupportedAmounts = options.SupportedAmounts;
                SupportedDates = options.SupportedDates;
                Fees = options.Fees;

                // Sampled inside the first block so that changes to identifiers or calculated
                // strings in the second block never raise OptionsChanged.
                optionsChange = tracker.ChangeCount > 0;
                change |= tracker.ChangeCount > 0;
            }

            // Update non-fundamental properties.
            using (var tracker = GetTracker())
            {
                BillerId = options.BillerId;
                BillerAccountId = options.BillerAccountId;
                CalculatedFees = options.CalculatedFees;
                CalculatedTotal = options.CalculatedTotal;

                change |= tracker.ChangeCount > 0;
            }

            // Fires at most once per Merge and only after every property has been updated, so
            // handlers see the fully merged state.
            if (optionsChange)
                OptionsChanged?.Invoke(this, EventArgs.Empty);
            return change;
        }
        #endregion
    }

    public class FusePaymentOptionsCollection : ObservableCollection<FusePaymentOptions>
    {
        public FusePaymentOptionsCollection()
        {
        }

        public FusePaymentOptions GetById(string billerId, string billerAccountId)
        {
            // Returns the first entry matching both identifiers, or null. Null identifiers match
            // entries whose identifiers are also null.
            return this.FirstOrDefault(o => o.BillerId == billerId && o.BillerAccountId == billerAccountId);
        }

        /// <summary>
        /// An incoming item whose pair already exists is merged into the existing entry and then
        /// discarded, so references held to existing entries stay valid. Items are checked only
        /// against the collection as it was before the call, so two incoming items with the same
        /// pair are both appended.
        /// </summary>
        public void Add(IEnumerable<FusePaymentOptions> options)
        {
            var added = new List<FusePaymentOptions>();
            foreach (var current in options)
            {
                var existing = GetById(current.BillerId, current.BillerAccountId);
                if (existing != null)
                {
                    existing.Merge(current);
                    continue;
                }
                added.Add(current);
            }
            this.AddRange(added);
        }
    }
}
