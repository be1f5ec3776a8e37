namespace Prism.Models
{
    using System;

    using Prism.Models.Core;

    /// <summary>
    ///     A bill payment, paid through the payment platform.
    /// </summary>
    public class BillPayment : Model, ICloneable<BillPayment>,IMergeable<BillPayment>
    {
        private string id;
        private PaymentStatus status;
        private decimal amountPaid;
        private decimal feesPaid;
        private DateTime paidDate;
        private string accountId;
        private string confirmationNumber;
        private bool virtualBankUsed;
        private string virtualBankRoutingNumber;
        private string virtualBankAccountNumber;
        private AccountSubtype virtualBankSubtype;
        private bool virtualCardUsed;
        private string virtualCardNumber;
        private AccountSubtype virtualCardSubtype;
        private CardType virtualCardType;
        private string receiptId;
        private string virtualBankText;
        private string virtualCardText;
        private string virtualBankHelpTopicId;
        private string virtualCardHelpTopicId;
        private BillPaidVia paidVia;

        public BillPayment()
        {
        }

        /// <summary>
        ///     Gets or sets an Id that uniquely identifies the payment.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    this.OnPropertyChanged(nameof(this.Id));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the status of the payment.
        /// </summary>
        public PaymentStatus Status
        {
            get
            {
                return this.status;
            }

            set
            {
                if (this.status != value)
                {
                    this.status = value;
                    this.OnPropertyChanged(nameof(this.Status));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the amount paid, excluding fees.
        /// </summary>
        public decimal AmountPaid
        {
            get
            {
                return this.amountPaid;
            }

            set
            {
                if (this.amountPaid != value)
                {
                    this.amountPaid = value;
                    this.OnPropertyChanged(nameof(this.AmountPaid));
                }
            }
        }

        /// <summary>
        ///     Gets the amount paid, including the fees.
        /// </summary>
        public decimal AmountPaidIncludingFees
        {
            // This total is computed on each read and has no setter. Changing AmountPaid or
            // FeesPaid raises a change only for that property, not for this one, so bindings to
            // this total are not notified.
            get
            {
                return this.amountPaid + this.feesPaid;
            }
        }

        /// <summary>
        ///     Gets or sets the fees paid for this payment.
        /// </summary>
        public decimal FeesPaid
        {
            get
            {
                return this.feesPaid;
            }

            set
            {
                if (this.feesPaid != value)
                {
                    this.feesPaid = value;
                    this.OnPropertyChanged(nameof(this.FeesPaid));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the date this payment was made.
        /// </summary>
        public DateTime PaidDate
        {
            get
            {
                return this.paidDate;
            }

            set
            {
                if (this.paidDate != value)
                {
                    this.paidDate = value;
                    this.OnPropertyChanged(nameof(this.PaidDate));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the account through which the customer paid.
        /// </summary>
        /// <remarks>
        ///     The account specified could be a Prism account and can also
        ///     be a non-Prism account.
        /// </remarks>
        public string AccountId
        {
            get
            {
                return this.accountId;
            }

            set
            {
                if (this.accountId != value)
                {
                    this.accountId = value;
                    this.OnPropertyChanged(nameof(this.AccountId));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the confirmation number generated for this payment.
        /// </summary>
        public string ConfirmationNumber
        {
            get
            {
                return this.confirmationNumber;
            }

            set
            {
                if (this.confirmationNumber != value)
                {
                    this.confirmationNumber = value;
                    this.OnPropertyChanged(nameof(this.ConfirmationNumber));
                }
            }
        }

        /// <summary>
        ///     Gets or sets whether a virtual bank account was used
        ///     to move funds around (i.e., as part of the payment).
        /// </summary>
        public bool VirtualBankUsed
        {
            get
            {
                return this.virtualBankUsed;
            }

            set
            {
                if (this.virtualBankUsed != value)
                {
                    this.virtualBankUsed = value;
                    this.OnPropertyChanged(nameof(this.VirtualBankUsed));
                }
            }
        }

        /// <summary>
        ///     Routing number of the virtual bank account, or null if no virtual
        ///     bank account was used.
        /// </summary>
        public string VirtualBankRoutingNumber
        {
            get
            {
                return this.virtualBankRoutingNumber;
            }

            set
            {
                if (this.virtualBankRoutingNumber != value)
                {
                    this.virtualBankRoutingNumber = value;
                    this.OnPropertyChanged(nameof(this.VirtualBankRoutingNumber));
                }
            }
        }

        /// <summary>
        ///     Returns the account number of the virtual bank account,
        ///     or null if no virtual bank account was used.
        /// </summary>
        public string VirtualBankAccountNumber
        {
            get
            {
                return this.virtualBankAccountNumber;
            }

            set
            {
                if (this.virtualBankAccountNumber != value)
                {
                    this.virtualBankAccountNumber = value;
                    this.OnPropertyChanged(nameof(this.VirtualBankAccountNumber));
                }
            }
        }

        /// <summary>
        ///     Returns the subtype (i.e., checking or savings) of the virtual bank account,
        ///     or Undefined if no virtual bank account was used.
        /// </summary>
        public AccountSubtype VirtualBankSubtype
        {
            get
            {
                return this.virtualBankSubtype;
            }

            set
            {
                if (this.virtualBankSubtype != value)
                {
                    this.virtualBankSubtype = value;
                    this.OnPropertyChanged(nameof(this.VirtualBankSubtype));
                }
            }
        }

        /// <summary>
        ///     Returns whether a virtual card was used to deposit funds and pay the bill,
        ///     or false if no virtual card was used.
        /// </summary>
        public bool VirtualCardUsed
        {
            get
            {
                return this.virtualCardUsed;
            }

            set
            {
                if (this.virtualCardUsed != value)
                {
                    this.virtualCardUsed = value;
                    this.OnPropertyChanged(nameof(this.VirtualCardUsed));
                }
            }
        }

        /// <summary>
        ///     Returns the virtual card number (Pan) that was used to pay the bill, or null
        ///     if no virtual card number was used.
        /// </summary>
        public string VirtualCardNumber
        {
            get
            {
                return this.virtualCardNumber;
            }

            set
            {
                if (this.virtualCardNumber != value)
                {
                    this.virtualCardNumber = value;
                    this.OnPropertyChanged(nameof(this.VirtualCardNumber));
                }
            }
        }

        /// <summary>
        ///     Returns the virtual card subtype (i.e., credit or debit) that was used to pay the bill,
        ///     or undefined if no virtual card number was used.
        /// </summary>
        public AccountSubtype VirtualCardSubtype
        {
            get
            {
                return this.virtualCardSubtype;
            }

            set
            {
                if (this.virtualCardSubtype != value)
                {
                    this.virtualCardSubtype = value;
                    this.OnPropertyChanged(nameof(this.VirtualCardSubtype));
                }
            }
        }

        /// <summary>
        ///     Returns the network of the virtual card (Visa, MasterCard, ...) that was used to pay
        ///     the bill, or None if no virtual card was used.
        /// </summary>
        public CardType VirtualCardType
        {
            get
            {
                return this.virtualCardType;
            }

            set
            {
                if (this.virtualCardType != value)
                {
                    this.virtualCardType = value;
                    this.OnPropertyChanged(nameof(this.VirtualCardType));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the id of the receipt that was uploaded to Prism for this bill payment.
        /// </summary>
        /// <seealso cref="Receipt" />
        /// <seealso cref="ReceiptType" />
        public string ReceiptId
        {
            get
            {
                return this.receiptId;
            }

            set
            {
                if (this.receiptId != value)
                {
                    this.receiptId = value;
                    this.OnPropertyChanged(nameof(this.ReceiptId));
                }
            }
        }

        /// <summary>
        ///     Returns an optional text message that can be displayed to the customer
        ///     suggesting he mark or flag the virtual bank account to indicate the
        ///     bank has questionable data about them, and should expect automated risk
        ///     management monitoring and/or holds.
        /// </summary>
        /// <remarks>
        ///     The platform displays a human-readable message suggesting the customer mark
        ///     or flag the account. That message and any details can be optionally supplied
        ///     two ways.  The first, can be one or two human-readable string messages
        ///     returned from this property and the <see cref="VirtualCardText" /> property
        ///     or by specifying a help topic Id. 
        /// </remarks>
        public string VirtualBankText
        {
            get
            {
                return this.virtualBankText;
            }

            set
            {
                if (this.virtualBankText != value)
                {
                    this.virtualBankText = value;
                    this.OnPropertyChanged(nameof(this.VirtualBankText));
                }
            }
        }

        /// <summary>
        ///     Returns an optional text message that can be displayed to the customer
        ///     suggesting he mark or flag the virtual card to indicate the
        ///     bank has questionable data about them, and should expect automated risk
        ///     management monitoring and/or holds.
        /// </summary>
        /// <remarks>
        ///     The platform displays a human-readable message suggesting the customer mark
        ///     or flag the virtual card. That message and any details can be optionally supplied
        ///     two ways.  The first, can be one or two human-readable string messages
        ///     returned from this property and the <see cref="VirtualBankText" /> property
        ///     or by specifying a help topic Id. 
        /// </remarks>
        public string VirtualCardText
        {
            get
            {
                return this.virtualCardText;
            }

            set
            {
                if (this.virtualCardText != value)
                {
                    this.virtualCardText = value;
                    this.OnPropertyChanged(nameof(this.VirtualCardText));
                }
            }
        }

        /// <summary>
        ///     Returns an optional help topic id that can be used to display more helpful
        ///     information about the virtual bank account to the customer
        ///     suggesting they mark or flag the page.
        /// </summary>
        /// <remarks>
        //      This value is only returned if <see cref="VirtualBankText" /> is null.
        /// </remarks>
        public string VirtualBankHelpTopicId
        {
            get
            {
                return this.virtualBankHelpTopicId;
            }

            set
            {
                if (this.virtualBankHelpTopicId != value)
                {
                    this.virtualBankHelpTopicId = value;
                    this.OnPropertyChanged(nameof(this.VirtualBankHelpTopicId));
                }
            }
        }

        /// <summary>
        ///     Returns an optional help topic id that can be used to display more helpful
        ///     information about the virtual card to the customer
        ///     suggesting they mark or flag the page.
        /// </summary>
        /// <remarks>
        //      This value is only returned if <see cref="VirtualCardText" /> is null.
        /// </remarks>
        public string VirtualCardHelpTopicId
        {
            get
            {
                return this.virtualCardHelpTopicId;
            }

            set
            {
                if (this.virtualCardHelpTopicId != value)
                {
                    this.virtualCardHelpTopicId = value;
                    this.OnPropertyChanged(nameof(this.VirtualCardHelpTopicId));
                }
            }
        }

        public BillPaidVia PaidVia
        {
            get
            {
                return this.paidVia;
            }
            set
            {
                if(this.paidVia != value)
                {
                    this.paidVia = value;
                    this.OnPropertyChanged(nameof(this.PaidVia));
                }
            }
        }

        /// <summary>
        /// Copies every field through Merge. All fields are strings, values or enums, so the clone
        /// shares no mutable state with this payment.
        /// </summary>
        public BillPayment Clone()
        {
            var clone = new BillPayment();
            clone.Merge(this);
            return clone;
        }

        /// <summary>
        /// Overwrites every field with the other payment's values, including Id. Null values are
        /// copied as well, so Merge replaces the whole payment rather than filling in gaps.
        /// </summary>
        public bool Merge(BillPayment other)
        {
            // The tracker counts the property changes raised while it is open. Each setter raises
            // a change only when the value differs, so the result is true only if some field
            // actually changed.
            using (var tracker = this.GetTracker())
            {
                this.AccountId = other.AccountId;
                this.AmountPaid = other.AmountPaid;
                // This reads the private field directly, unlike the other lines, which read the
                // public properties; both give the same value.
                this.ConfirmationNumber = other.confirmationNumber;
                this.FeesPaid = other.FeesPaid;
                this.Id = other.Id;
                this.PaidDate = other.PaidDate;
                this.PaidVia = other.PaidVia;
                this.ReceiptId = other.ReceiptId;
                this.Status = other.Status;
                this.VirtualBankAccountNumber = other.VirtualBankAccountNumber;
                this.VirtualBankHelpTopicId = other.VirtualBankHelpTopicId;
                this.VirtualBankRoutingNumber = other.VirtualBankRoutingNumber;
                this.VirtualBankSubtype = other.VirtualBankSubtype;
                this.VirtualBankText = other.VirtualBankText;
                this.VirtualBankUsed = other.VirtualBankUsed;
                this.VirtualCardHelpTopicId = other.VirtualCardHelpTopicId;
                this.VirtualCardNumber = other.VirtualCardNumber;
                this.VirtualCardSubtype = other.VirtualCardSubtype;
                this.VirtualCardType = other.VirtualCardType;
                this.VirtualCardText = other.VirtualCardText;
                this.VirtualCardUsed = other.VirtualCardUsed;
                // Returning inside the using block still disposes the tracker before the method
                // ends.
                return tracker.ChangeCount > 0;
            }
        }
    }
}
