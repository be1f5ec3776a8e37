/*
 * Classifies card and bank payment types. It tells whether a type is a debit or prepaid card
 * variant, which brand or bank subtype it belongs to, and what its funding and account type are.
 * It also finds the base card type behind a debit or prepaid variant. Each method is a pure switch
 * over the enum with no shared state, and the card brands covered are Visa, MasterCard, Discover
 * and American Express.
 */
using System;

namespace Prism.Models
{
    public static class RecordPaymentAccountTypeExtensions
    {
        /// <summary>
        /// True only for the four brand-specific debit variants; plain card, prepaid and bank types
        /// give false.
        /// </summary>
        public static bool IsDebit(this RecordPaymentType paymentType)
        {
            switch (paymentType)
            {
                case RecordPaymentType.DiscoverDebit:
                case RecordPaymentType.MasterCardDebit:
                case RecordPaymentType.VisaDebit:
                case RecordPaymentType.AmericanExpressDebit:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only for the four prepaid variants, mirroring IsDebit.
        /// </summary>
        public static bool IsPrepaid(this RecordPaymentType paymentType)
        {
            switch (paymentType)
            {
                case RecordPaymentType.DiscoverPrepaid:
                case RecordPaymentType.MasterCardPrepaid:
                case RecordPaymentType.VisaPrepaid:
                case RecordPaymentType.AmericanExpressPrepaid:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Collapses each brand's plain, debit and prepaid variants to one subtype, e.g.
        /// MasterCardDebit gives MasterCard. Checking and Savings map to their own subtypes, and
        /// any other value maps to None.
        /// </summary>
        public static AccountSubtype GetAccountSubtype(this RecordPaymentType paymentType)
        {
            switch (paymentType)
            {
                case RecordPaymentType.Visa:
                case RecordPaymentType.VisaDebit:
                case RecordPaymentType.VisaPrepaid:
                    return AccountSubtype.Visa;
                case RecordPaymentType.MasterCard:
                case RecordPaymentType.MasterCardDebit:
                case RecordPaymentType.MasterCardPrepaid:
                    return AccountSubtype.MasterCard;
                case RecordPaymentType.Discover:
                case RecordPaymentType.DiscoverDebit:
                case RecordPaymentType.DiscoverPrepaid:
                    return AccountSubtype.Discover;
                case RecordPaymentType.AmericanExpress:
                case RecordPaymentType.AmericanExpressDebit:
                case RecordPaymentType.AmericanExpressPrepaid:
                    return AccountSubtype.AmericanExpress;
                case RecordPaymentType.Checking:
                    return AccountSubtype.Checking;
                case RecordPaymentType.Savings:
                    return AccountSubtype.Savings;
                default:
                    return AccountSubtype.None;
            }
        }

        /// <summary>
        /// Debit and prepaid variants report their funding, plain brand types count as Credit, and
        /// bank types give None. Any unlisted value gives Unknown, so None and Unknown mean
        /// different things.
        /// </summary>
        public static AccountFundingType GetAccountFundingType(this RecordPaymentType paymentType)
        {
            switch (paymentType)
            {
                case RecordPaymentType.DiscoverDebit:
                case RecordPaymentType.MasterCardDebit:
                case RecordPaymentType.VisaDebit:
                case RecordPaymentType.AmericanExpressDebit:
                    return AccountFundingType.Debit;
                case RecordPaymentType.DiscoverPrepaid:
                case RecordPaymentType.MasterCardPrepaid:
                case RecordPaymentType.VisaPrepaid:
                case RecordPaymentType.AmericanExpressPrepaid:
                    return AccountFundingType.Prepaid;
                case RecordPaymentType.Discover:
                case RecordPaymentType.MasterCard:
                case RecordPaymentType.Visa:
                case RecordPaymentType.AmericanExpress:
                    return AccountFundingType.Credit;
                case RecordPaymentType.Checking:
                case RecordPaymentType.Savings:
                    return AccountFundingType.None;
                default:
                    return AccountFundingType.Unknown;
            }
        }

        /// <summary>
        /// Unlike the other methods this one has no fallback: every card variant is Card, Checking
        /// and Savings are Bank, and any other value throws ArgumentOutOfRangeException. Callers
        /// must therefore pass only those fourteen types.
        /// </summary>
        public static AccountType GetAccountType(this RecordPaymentType paymentType)
        {
            switch (paymentType)
            {
                case RecordPaymentType.AmericanExpress:
                case RecordPaymentType.AmericanExpressDebit:
                case RecordPaymentType.AmericanExpressPrepaid:
                case RecordPaymentType.Discover:
                case RecordPaymentType.DiscoverDebit:
                case RecordPaymentType.DiscoverPrepaid:
                case RecordPaymentType.MasterCard:
                case RecordPaymentType.MasterCardDebit:
                case RecordPaymentType.MasterCardPrepaid:
                case RecordPaymentType.Visa:
                case RecordPaymentType.VisaDebit:
                case RecordPaymentType.VisaPrepaid:
                    return AccountType.Card;
                case RecordPaymentType.Checking:
                case RecordPaymentType.Savings:
                    return AccountType.Bank;
                default:
                    throw new ArgumentOutOfRangeException("subtype");
            }
        }

        /// <summary>
        /// Strips the debit or prepaid qualifier, e.g. VisaPrepaid returns Visa, and anything else,
        /// including Checking, comes back unchanged. The default label sitting first doesn't change
        /// how cases match in a C# switch.
        /// </summary>
        public static RecordPaymentType GetPrimaryType(this RecordPaymentType paymentType)
        {
            switch (paymentType)
            {
                default:
                    return paymentType;
                case RecordPaymentType.AmericanExpressDebit:
                case RecordPaymentType.AmericanExpressPrepaid:
                    return RecordPaymentType.AmericanExpress;
                case RecordPaymentType.DiscoverDebit:
                case RecordPaymentType.DiscoverPrepaid:
                    return RecordPaymentType.Discover;
                case RecordPaymentType.MasterCardDebit:
                case RecordPaymentType.MasterCardPrepaid:
                    return RecordPaymentType.MasterCard;
                case RecordPaymentType.VisaDebit:
                case RecordPaymentType.VisaPrepaid:
                    return RecordPaymentType.Visa;
            }
        }
    }
}
