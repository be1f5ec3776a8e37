/*
 * Translates a BillerCategory into four other values: a localized display label, a balance range
 * grouping, the matching BillCategory, and a logo id. Each method is an independent switch, and
 * none of them shares state or depends on being called in a given order. They differ in how they
 * treat a value without its own case. GetDisplayName and ToBillCategory throw
 * InvalidOperationException. ToBalanceShardRangeType falls back to BalanceShardRangeType.None, and
 * GetLogoId falls back to Logos.Other. Callers that may hold BillerCategory.None or an undefined
 * value should therefore pick a method whose fallback suits them.
 */
using System;

namespace Prism.Models
{
    public static class BillerCategoryExtensions
    {
        /// <summary>
        /// Returns the resource string for the category, so the label follows the resource lookup
        /// rather than the enum name. BillerCategory.None has no case here, so it reaches the
        /// default branch and throws, unlike in ToBillCategory.
        /// </summary>
        public static string GetDisplayName(this BillerCategory category)
        {
            switch (category)
            {
                case BillerCategory.AutoLoan:
                    return Resources.Strings.ReminderCategoryAutoLoan;
                case BillerCategory.BalanceCash:
                    return Resources.Strings.ReminderCategoryBalanceCash;
                case BillerCategory.BalanceCredit:
                    return Resources.Strings.ReminderCategoryBalanceCredit;
                case BillerCategory.BalanceOther:
                    return Resources.Strings.ReminderCategoryBalanceOther;
                case BillerCategory.BalanceLoan:
                    return Resources.Strings.ReminderCategoryBalanceLoan;
                case BillerCategory.Bank:
                    return Resources.Strings.ReminderCategoryBank;
                case BillerCategory.Cable:
                    return Resources.Strings.ReminderCategoryCable;
                case BillerCategory.Club:
                    return Resources.Strings.ReminderCategoryClub;
                case BillerCategory.Collections:
                    return Resources.Strings.ReminderCategoryCollections;
                case BillerCategory.Credit:
                    return Resources.Strings.ReminderCategoryCredit;
                case BillerCategory.Electric:
                    return Resources.Strings.ReminderCategoryElectric;
                case BillerCategory.Gas:
                    return Resources.Strings.ReminderCategoryGas;
                case BillerCategory.Gift:
                    return Resources.Strings.ReminderCategoryGift;
                case BillerCategory.Home:
                    return Resources.Strings.ReminderCategoryHome;
                case BillerCategory.Insurance:
                    return Resources.Strings.ReminderCategoryInsurance;
                case BillerCategory.Internet:
                    return Resources.Strings.ReminderCategoryInternet;
                case BillerCategory.InternetPhoneCable:
                    return Resources.Strings.ReminderCategoryInternetPhoneCable;
                case BillerCategory.License:
                    return Resources.Strings.ReminderCategoryLicense;
                case BillerCategory.Media:
                    return Resources.Strings.ReminderCategoryMedia;
                case BillerCategory.Medical:
                    return Resources.Strings.ReminderCategoryMedical;
                case BillerCategory.Mortgage:
                    return Resources.Strings.ReminderCategoryMortgage;
                case BillerCategory.MortgageRent:
                    return Resources.Strings.ReminderCategoryMortgageRent;
                case BillerCategory.Other:
                    return Resources.Strings.ReminderCategoryOther;
                case BillerCategory.Parking:
                    return Resources.Strings.ReminderCategoryParking;
                case BillerCategory.Phone:
                    return Resources.Strings.ReminderCategoryPhone;
                case BillerCategory.Prepaid:
                    return Resources.Strings.ReminderCategoryPrepaid;
                case BillerCategory.Rent:
                    return Resources.Strings.ReminderCategoryRent;
                case BillerCategory.Security:
                    return Resources.Strings.ReminderCategorySecurity;
                case BillerCategory.Storage:
                    return Resources.Strings.ReminderCategoryStorage;
                case BillerCategory.StudentLoan:
                    return Resources.Strings.ReminderCategoryStudentLoan;
                case BillerCategory.Subscription:
                    return Resources.Strings.ReminderCategorySubscription;
                case BillerCategory.Test:
                    return Resources.Strings.ReminderCategoryTest;
                case BillerCategory.Utility:
                    return Resources.Strings.ReminderCategoryUtility;
                case BillerCategory.Waste:
                    return Resources.Strings.ReminderCategoryWaste;
                case BillerCategory.Water:
                    return Resources.Strings.ReminderCategoryWater;
                // The message does not include the offending value, whereas the exception in
                // ToBillCategory does.
                default:
                    throw new InvalidOperationException("Unsupported category.");
            }
        }

        /// <summary>
        /// Groups balance-bearing categories into four ranges: Bank, BalanceCash and Prepaid become
        /// Cash. Credit and BalanceCredit become Credit. AutoLoan, Mortgage, StudentLoan and
        /// BalanceLoan become Loan. Parking, BalanceOther and Gift become Other. Every other value,
        /// including None, yields BalanceShardRangeType.None instead of throwing. For example, Gift
        /// gives Other, while MortgageRent, which has no case, gives None even though Mortgage
        /// gives Loan.
        /// </summary>
        public static BalanceShardRangeType ToBalanceShardRangeType(this BillerCategory category)
        {
            switch (category)
            {
                case BillerCategory.Bank:
                case BillerCategory.BalanceCash:
                case BillerCategory.Prepaid:
                    return BalanceShardRangeType.Cash;
                case BillerCategory.Credit:
                case BillerCategory.BalanceCredit:
                    return BalanceShardRangeType.Credit;
                case BillerCategory.AutoLoan:
                case BillerCategory.Mortgage:
                case BillerCategory.StudentLoan:
                case BillerCategory.BalanceLoan:
                    return BalanceShardRangeType.Loan;
                case BillerCategory.Parking:
                case BillerCategory.BalanceOther:
                case BillerCategory.Gift:
                    return BalanceShardRangeType.Other;
                // Catch-all for every unlisted category, so callers can test for
                // BalanceShardRangeType.None to tell that a category has no balance range.
                default:
                    return BalanceShardRangeType.None;
            }
        }

        /// <summary>
        /// Maps each listed member to the BillCategory member of the same name, one to one. Unlike
        /// GetDisplayName, BillerCategory.None is accepted and maps to BillCategory.None.
        /// </summary>
        public static BillCategory ToBillCategory(this BillerCategory category)
        {
            switch (category)
            {
                case BillerCategory.AutoLoan:
                    return BillCategory.AutoLoan;
                case BillerCategory.BalanceCash:
                    return BillCategory.BalanceCash;
                case BillerCategory.BalanceCredit:
                    return BillCategory.BalanceCredit;
                case BillerCategory.BalanceLoan:
                    return BillCategory.BalanceLoan;
                case BillerCategory.BalanceOther:
                    return BillCategory.BalanceOther;
                case BillerCategory.Bank:
                    return BillCategory.Bank;
                case BillerCategory.Cable:
                    return BillCategory.Cable;
                case BillerCategory.Club:
                    return BillCategory.Club;
                case BillerCategory.Collections:
                    return BillCategory.Collections;
                case BillerCategory.Credit:
                    return BillCategory.Credit;
                case BillerCategory.Electric:
                    return BillCategory.Electric;
                case BillerCategory.Gas:
                    return BillCategory.Gas;
                case BillerCategory.Gift:
                    return BillCategory.Gift;
                case BillerCategory.Home:
                    return BillCategory.Home;
                case BillerCategory.Insurance:
                    return BillCategory.Insurance;
                case BillerCategory.Internet:
                    return BillCategory.Internet;
                case BillerCategory.InternetPhoneCable:
                    return BillCategory.InternetPhoneCable;
                case BillerCategory.License:
                    return BillCategory.License;
                case BillerCategory.Media:
                    return BillCategory.Media;
                case BillerCategory.Medical:
                    return BillCategory.Medical;
                case BillerCategory.Mortgage:
                    return BillCategory.Mortgage;
                case BillerCategory.MortgageRent:
                    return BillCategory.MortgageRent;
                // None is listed explicitly, so converting an unset category succeeds rather than
                // reaching the default branch.
                case BillerCategory.None:
                    return BillCategory.None;
                case BillerCategory.Other:
                    return BillCategory.Other;
                case BillerCategory.Parking:
                    return BillCategory.Parking;
                case BillerCategory.Phone:
                    return BillCategory.Phone;
                case BillerCategory.Prepaid:
                    return BillCategory.Prepaid;
                case BillerCategory.Rent:
                    return BillCategory.Rent;
                case BillerCategory.Security:
                    return BillCategory.Security;
                case BillerCategory.Storage:
                    return BillCategory.Storage;
                case BillerCategory.StudentLoan:
                    return BillCategory.StudentLoan;
                case BillerCategory.Test:
                    return BillCategory.Test;
                case BillerCategory.Utility:
                    return BillCategory.Utility;
                case BillerCategory.Waste:
                    return BillCategory.Waste;
                case BillerCategory.Water:
                    return BillCategory.Water;
                // Only values without a case get here, such as an integer cast to BillerCategory
                // that names no member. The message embeds category.ToString(), so an undefined
                // value shows as its number, for example "Unsupported category: 99.".
                default:
                    throw new InvalidOperationException($"Unsupported category: {category.ToString()}.");
            }
        }

        /// <summary>
        /// Several categories share a logo, so this mapping is not one to one. The default branch
        /// returns Logos.Other, so None and any undefined value also get the Other logo, and the
        /// method never throws.
        /// </summary>
        public static string GetLogoId(this BillerCategory category)
        {
            // Convert bill category to logo id
            switch (category)
            {
                case BillerCategory.AutoLoan: return Logos.AutoLoan;
                // BalanceCash reuses the Bank logo, matching how ToBalanceShardRangeType puts Bank
                // and BalanceCash in the same Cash range.
                case BillerCategory.BalanceCash: return Logos.Bank;
                case BillerCategory.BalanceCredit: return Logos.Credit;
                // BalanceOther and BalanceLoan both show the Credit logo, even though
                // ToBalanceShardRangeType places them in the Other and Loan ranges.
                case BillerCategory.BalanceOther: return Logos.Credit;
                case BillerCategory.BalanceLoan: return Logos.Credit;
                case BillerCategory.Bank: return Logos.Bank;
                case BillerCategory.Cable: return Logos.Cable;
                case BillerCategory.Club: return Logos.Club;
                case BillerCategory.Collections: return Logos.Collections;
                case BillerCategory.Credit: return Logos.Credit;
                case BillerCategory.Electric: return Logos.Electric;
                case BillerCategory.Gas: return Logos.Gas;
                case BillerCategory.Gift: return Logos.Gift;
                case BillerCategory.Home: return Logos.Home;
                case BillerCategory.Insurance: return Logos.Insurance;
                // Internet has no logo of its own and shares the combined InternetPhoneCable logo.
                case BillerCategory.Internet: return Logos.InternetPhoneCable;
                case BillerCategory.InternetPhoneCable: return Logos.InternetPhoneCable;
                case BillerCategory.License: return Logos.License;
                case BillerCategory.Media: return Logos.Media;
                case BillerCategory.Medical: return Logos.Medical;
                case BillerCategory.Mortgage: return Logos.Mortgage;
                // MortgageRent shows the Rent logo, not the Mortgage logo.
                case BillerCategory.MortgageRent: return Logos.Rent;
                case BillerCategory.Parking: return Logos.Parking;
                case BillerCategory.Phone: return Logos.Phone;
                case BillerCategory.Prepaid: return Logos.Prepaid;
                case BillerCategory.Rent: return Logos.Rent;
                case BillerCategory.Security: return Logos.Security;
                case BillerCategory.Storage: return Logos.Storage;
                case BillerCategory.StudentLoan: return Logos.StudentLoan;
                case BillerCategory.Utility: return Logos.Utility;
                case BillerCategory.Waste: return Logos.Waste;
                case BillerCategory.Water: return Logos.Water;
                case BillerCategory.Other: return Logos.Other;
                case BillerCategory.Test: return Logos.Test;
                default: return Logos.Other;
            }
        }
    }
}
