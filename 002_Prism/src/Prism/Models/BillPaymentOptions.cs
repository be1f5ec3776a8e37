namespace Prism.Models
{
    using System;
    using System.Linq;

    using Prism.Models.Core;

    /// <summary>
    /// Defines options available when paying a bill.
    /// </summary>
    public class BillPaymentOptions: Model, IMergeable<BillPaymentOptions>, ICloneable<BillPaymentOptions>
    {
        private string billerId;
        private string billId;
        private bool filteredExternalAccounts;
        private bool filteredUnsupportedAccounts;
        private PaymentOption[] accountOptions;
        private PaymentOption[] billerOptions;
        private PaymentOption[] newOptions;
        private PaymentOption[] prismOptions;
        private decimal? highestPreviousAmountDue;
        private bool outOfBandPaymentsDisabled;
        private bool paperlessEnabled;
        private bool paperlessRequired;
        private bool virtualCardPaymentAllowed;

        public BillPaymentOptions()
        {
        }

        /// <summary>
        /// A string value received from the institution or biller that identifies the biller
        /// to which these options belong to.
        /// </summary>
        public string BillerId
        {
            get
            {
                return this.billerId;
            }

            set
            {
                if (this.billerId != value)
                {
                    this.billerId = value;
                    this.OnPropertyChanged(nameof(this.BillerId));
                }
            }
        }

        /// <summary>
        /// A string value that uniquely identifies a bill (e.g., an account number) 
        /// at the biller that is being paid.
        /// </summary>
        /// <remarks>
        /// It is possible for a biller to receive more than on payment for the same
        /// bill. Rather than just using a bill payment id value, the BillId property
        /// is datamodel-specific field so the user does not need to know what payment
        /// options they have when they come back to change what payment options they
        /// want to use.
        /// </remarks>
        public string BillId
        {
            get
            {
                return this.billId;
            }

            set
            {
                if(this.billId != value)
                {
                    this.billId = value;
                    this.OnPropertyChanged(nameof(this.BillId));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the options were filtered to only return accounts
        /// that are enrolled through Prism (internal)
        /// </summary>
        public bool FilteredExternalAccounts
        {
            get
            {
                return this.filteredExternalAccounts;
            }

            set
            {
                if (this.filteredExternalAccounts != value)
                {
                    this.filteredExternalAccounts = value;
                    this.OnPropertyChanged(nameof(this.FilteredExternalAccounts));
                }
            }
        }

        public bool FilteredUnsupportedAccounts
        {
            get
            {
                return this.filteredUnsupportedAccounts;
            }

            set
            {
                if (this.filteredUnsupportedAccounts != value)
                {
                    this.filteredUnsupportedAccounts = value;
                    this.OnPropertyChanged(nameof(this.FilteredUnsupportedAccounts));
                }
            }
        }

        /// <summary>
        /// Account payment options for Prism-enrolled customer accounts at the institution
        /// that may be available to the user and can be used to pay the biller.
        /// </summary>
        public PaymentOption[] AccountOptions
        {
            get
            {
                return this.accountOptions;
            }

            set
            {
                if (this.accountOptions != value)
                {
                    this.accountOptions = value;
                    this.OnPropertyChanged(nameof(this.AccountOptions));
                }
            }
        }

        /// <summary>
        /// Payment options offered by the biller that are supported
        /// with the given institution and consumer and can be used to pay
        /// the biller.
        /// </summary>
        /// <seealso cref="PaymentOption"/>
        /// <seealso cref="PaymentOptionType"/>
        /// <seealso cref="PaymentOptionStyle"/>
        public PaymentOption[] BillerOptions
        {
            get
            {
                return this.billerOptions;
            }

            set
            {
                if (this.billerOptions != value)
                {
                    this.billerOptions = value;
                    this.OnPropertyChanged(nameof(this.BillerOptions));
                }
            }
        }

        /// <summary>
        /// Payment options for new bank accounts and cards that are
        /// supported with the given institution and biller. The user
        /// would be able to pay with one of these new bank accounts or cards
        /// if offered.
        /// </summary>
        /// <seealso cref="PaymentOption"/>
        /// <seealso cref="PaymentOptionType"/>
        /// <seealso cref="PaymentOptionStyle"/>
        public PaymentOption[] NewOptions
        {
            get
            {
                return this.newOptions;
            }

            set
            {
                if (this.newOptions != value)
                {
                    this.newOptions = value;
                    this.OnPropertyChanged(nameof(this.NewOptions));
                }
            }
        }

        /// <summary>
        /// Payments options offered by Prism (external) that can be used to pay the biller. This list
        /// could be empty if Prism does not support or enable these payment options.
        /// </summary>
        /// <seealso cref="PaymentOption"/>
        /// <seealso cref="PaymentOptionType"/>
        /// <seealso cref="PaymentOptionStyle"/>
        public PaymentOption[] PrismOptions
        {
            get
            {
                return this.prismOptions;
            }

            set
            {
                if (this.prismOptions != value)
                {
                    this.prismOptions = value;
                    this.OnPropertyChanged(nameof(this.PrismOptions));
                }
            }
        }

        /// <summary>
        /// Gets or sets the highest previous unpaid amount on the invoice.
        /// </summary>
        public decimal? HighestPreviousAmountDue
        {
            get
            {
                return this.highestPreviousAmountDue;
            }
            set
            {
                if(this.highestPreviousAmountDue != value)
                {
                    this.highestPreviousAmountDue = value;
                    this.OnPropertyChanged(nameof(this.HighestPreviousAmountDue));
                }
            }
        }

        /// <summary>
        /// Gets or sets a Boolean value that determines whether the out-of-band payment
        /// option is disabled, along with out-of-band payment options.
        /// </summary>
        public bool OutOfBandPaymentsDisabled
        {
            get
            {
                return this.outOfBandPaymentsDisabled;
            }

            set
            {
                if (this.outOfBandPaymentsDisabled != value)
                {
                    this.outOfBandPaymentsDisabled = value;
                    this.OnPropertyChanged(nameof(this.OutOfBandPaymentsDisabled));
                }
            }
        }

        public bool PaperlessEnabled
        {
            get
            {
                return this.paperlessEnabled;
            }

            set
            {
                if (this.paperlessEnabled != value)
                {
                    this.paperlessEnabled = value;
                    this.OnPropertyChanged(nameof(this.PaperlessEnabled));
                }
            }
        }

        public bool PaperlessRequired
        {
            get
            {
                return this.paperlessRequired;
            }

            set
            {
                if (this.paperlessRequired != value)
                {
                    this.paperlessRequired = value;
                    this.OnPropertyChanged(nameof(this.PaperlessRequired));
                }
            }
        }

        public bool VirtualCardPaymentAllowed
        {
            get
            {
                return this.virtualCardPaymentAllowed;
            }

            set
            {
                if (this.virtualCardPaymentAllowed != value)
                {
                    this.virtualCardPaymentAllowed = value;
                    this.OnPropertyChanged(nameof(this.VirtualCardPaymentAllowed));
                }
            }
        }

        public event EventHandler OptionsChanged;

        /// <summary>
        /// Merge copies the array references, so the copies below give the clone its own arrays.
        /// </summary>
        public BillPaymentOptions Clone()
        {
            var clone = new BillPaymentOptions();
            clone.Merge(this);
            // ArrayUtility.Clone replaces the shared arrays with copies. NewOptions is not copied
            // here, so the clone and the source still share that array.
            clone.AccountOptions = ArrayUtility.Clone(clone.AccountOptions);
            clone.BillerOptions = ArrayUtility.Clone(clone.BillerOptions);
            clone.PrismOptions = ArrayUtility.Clone(clone.PrismOptions);
            return clone;
        }

        /// <summary>
        /// Changes are counted in two groups. Only the first group, the payment choices and flags,
        /// raises OptionsChanged; the identity and filter fields change only the returned result.
        /// </summary>
        public bool Merge(BillPaymentOptions options)
        {
            var changed = false;
            var optionsChanged = false;

            using (var tracker = this.GetTracker())
            {
                // The arrays are compared by reference, so a new array with equal contents still
                // counts as a change.
                this.AccountOptions = options.AccountOptions;
                this.BillerOptions = options.BillerOptions;
                this.NewOptions = options.NewOptions;
                this.PrismOptions = options.PrismOptions;
                this.OutOfBandPaymentsDisabled = options.OutOfBandPaymentsDisabled;
                this.HighestPreviousAmountDue = options.HighestPreviousAmountDue;
                this.PaperlessEnabled = options.PaperlessEnabled;
                this.PaperlessRequired = options.PaperlessRequired;
                this.VirtualCardPaymentAllowed = options.VirtualCardPaymentAllowed;

                // This is read before the tracker is disposed, so it counts only the changes in
                // this first group.
                optionsChanged = tracker.ChangeCount > 0;
                changed |= tracker.ChangeCount > 0;
            }

            using (var tracker = this.GetTracker())
            {
                this.BillerId = options.BillerId;
                this.BillId = options.BillId;
                this.FilteredExternalAccounts = options.FilteredExternalAccounts;
                // This reads the private field directly instead of the property; both give the
                // same value.
                this.FilteredUnsupportedAccounts = options.filteredUnsupportedAccounts;
                
                changed |= tracker.ChangeCount > 0;
            }

            // Raised after both trackers are closed, so handlers see the fully merged state.
            if (optionsChanged)
            {
                OptionsChanged?.Invoke(this, EventArgs.Empty);
            }

            return changed;
        }
    }
}
