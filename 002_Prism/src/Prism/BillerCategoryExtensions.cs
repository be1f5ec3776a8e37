/*
 * Maps each BillerCategory to localized display text from the Strings resources. ToName gives a
 * short label and folds many categories into a few shared labels. ToTitle gives every listed
 * category a full title of its own. Both switches list the same set of categories, so a value
 * returns null from one exactly when it returns null from the other. A new enum member therefore
 * needs a case in both methods, or both return null for it.
 */
using Prism.Models;
using Prism.Models.Resources;


namespace Prism
{
    public static class BillerCategoryExtensions
    {
        /// <summary>
        /// Short label for a category. Several categories share one label here, so a short label
        /// can't be mapped back to a single category.
        /// </summary>
        public static string ToName(this BillerCategory category)
        {
            // Nineteen categories below each get a short label of their own. The remaining listed
            // ones all fall through to the shared Other label.
            switch (category)
            {
                case BillerCategory.AutoLoan:
                    return Strings.BillerCategoryShortAutoLoan;

                case BillerCategory.Bank:
                    return Strings.BillerCategoryShortBank;

                case BillerCategory.Credit:
                    return Strings.BillerCategoryShortCredit;

                case BillerCategory.Gift:
                    return Strings.BillerCategoryShortGift;

                case BillerCategory.Insurance:
                    return Strings.BillerCategoryShortInsurance;

                // Media shows the subscription label rather than a label named after the category,
                // while ToTitle gives Media its own Media title.
                case BillerCategory.Media:
                    return Strings.BillerCategoryShortSubscription;

                case BillerCategory.Mortgage:
                    return Strings.BillerCategoryShortMortgage;

                case BillerCategory.Prepaid:
                    return Strings.BillerCategoryShortPrepaid;

                case BillerCategory.Rent:
                    return Strings.BillerCategoryShortRent;

                case BillerCategory.StudentLoan:
                    return Strings.BillerCategoryShortStudentLoan;

                case BillerCategory.Electric:
                    return Strings.BillerCategoryShortElectric;

                case BillerCategory.Gas:
                    return Strings.BillerCategoryShortGas;

                case BillerCategory.Utility:
                    return Strings.BillerCategoryShortUtility;

                case BillerCategory.Waste:
                    return Strings.BillerCategoryShortWaste;

                case BillerCategory.Water:
                    return Strings.BillerCategoryShortWater;

                case BillerCategory.Cable:
                    return Strings.BillerCategoryShortCable;

                case BillerCategory.Internet:
                    return Strings.BillerCategoryShortInternet;

                // InternetPhoneCable gets the provider label, which is different from the separate
                // Internet, Phone and Cable labels above.
                case BillerCategory.InternetPhoneCable:
                    return Strings.BillerCategoryShortProvider;

                case BillerCategory.Phone:
                    return Strings.BillerCategoryShortPhone;

                // All of these share the generic Other short label. This includes the four Balance
                // categories, MortgageRent, Medical and Collections, which each have a distinct
                // title in ToTitle. To give one of them its own short label, move its case out of
                // this group and point it at a new resource.
                case BillerCategory.Club:
                case BillerCategory.Home:
                case BillerCategory.License:
                case BillerCategory.Parking:
                case BillerCategory.Storage:
                case BillerCategory.Other:
                case BillerCategory.Security:
                case BillerCategory.Test:
                case BillerCategory.MortgageRent:
                case BillerCategory.BalanceCash:
                case BillerCategory.BalanceCredit:
                case BillerCategory.BalanceOther:
                case BillerCategory.BalanceLoan:
                case BillerCategory.Medical:
                case BillerCategory.Collections:
                    return Strings.BillerCategoryShortOther;

                // Reached only by values that no case names, such as an integer cast to
                // BillerCategory. The caller gets null rather than an exception, so display code
                // must handle a missing label.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Full title per category, with the cases in alphabetical order. Unlike ToName, no two
        /// cases here return the same resource, so every listed category shows a title of its own.
        /// </summary>
        public static string ToTitle(this BillerCategory category)
        {
            switch (category)
            {
                case BillerCategory.AutoLoan:
                    return Strings.BillerCategoryAutoLoan;

                case BillerCategory.BalanceCash:
                    return Strings.BillerCategoryBalanceCash;

                case BillerCategory.BalanceCredit:
                    return Strings.BillerCategoryBalanceCredit;

                case BillerCategory.BalanceLoan:
                    return Strings.BillerCategoryBalanceLoan;

                case BillerCategory.BalanceOther:
                    return Strings.BillerCategoryBalanceOther;

                case BillerCategory.Bank:
                    return Strings.BillerCategoryBank;

                case BillerCategory.Cable:
                    return Strings.BillerCategoryCable;

                case BillerCategory.Club:
                    return Strings.BillerCategoryClub;

                case BillerCategory.Collections:
                    return Strings.BillerCategoryCollections;

                case BillerCategory.Credit:
                    return Strings.BillerCategoryCredit;

                case BillerCategory.Electric:
                    return Strings.BillerCategoryElectric;

                case BillerCategory.Gas:
                    return Strings.BillerCategoryGas;

                case BillerCategory.Gift:
                    return Strings.BillerCategoryGift;

                case BillerCategory.Home:
                    return Strings.BillerCategoryHome;

                case BillerCategory.Insurance:
                    return Strings.BillerCategoryInsurance;

                case BillerCategory.Internet:
                    return Strings.BillerCategoryInternet;

                case BillerCategory.InternetPhoneCable:
                    return Strings.BillerCategoryInternetPhoneCable;

                case BillerCategory.License:
                    return Strings.BillerCategoryLicense;

                case BillerCategory.Media:
                    return Strings.BillerCategoryMedia;

                case BillerCategory.Medical:
                    return Strings.BillerCategoryMedical;

                case BillerCategory.Mortgage:
                    return Strings.BillerCategoryMortgage;

                case BillerCategory.MortgageRent:
                    return Strings.BillerCategoryMortgageRent;

                case BillerCategory.Other:
                    return Strings.BillerCategoryOther;

                case BillerCategory.Parking:
                    return Strings.BillerCategoryParking;

                case BillerCategory.Phone:
                    return Strings.BillerCategoryPhone;

                case BillerCategory.Prepaid:
                    return Strings.BillerCategoryPrepaid;

                case BillerCategory.Rent:
                    return Strings.BillerCategoryRent;

                case BillerCategory.Security:
                    return Strings.BillerCategorySecurity;

                case BillerCategory.Storage:
                    return Strings.BillerCategoryStorage;

                case BillerCategory.StudentLoan:
                    return Strings.BillerCategoryStudentLoan;

                case BillerCategory.Test:
                    return Strings.BillerCategoryTest;

                case BillerCategory.Utility:
                    return Strings.BillerCategoryUtility;

                case BillerCategory.Waste:
                    return Strings.BillerCategoryWaste;

                case BillerCategory.Water:
                    return Strings.BillerCategoryWater;

                // Same fallback as ToName: an unlisted value gives null instead of throwing.
                default:
                    return null;
            }
        }
    }
}
