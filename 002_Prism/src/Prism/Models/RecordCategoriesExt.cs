/*
 * Maps a pair of record category flag values to one BillerCategory. An exact primary value is
 * mapped directly, and the extended value is tried only when no primary flag is set. After that,
 * combinations of loan or living flags are resolved. Last, a fixed-order series of flag and
 * group-mask tests returns the first match, with Other as the default.
 */
using System;
using System.Linq;

namespace Prism.Models
{
	public static class RecordCategoriesExt
	{
		public static BillerCategory ToBillerCategory(RecordCategories categories, RecordCategories2 categories2)
		{
			// A case matches only when the whole value equals a listed one, so a combination of
			// flags falls through to the counting and flag tests below.
			switch(categories) {
				case RecordCategories.Cable:
					return BillerCategory.Cable;
				case RecordCategories.Electric:
					return BillerCategory.Electric;
				case RecordCategories.Gas:
					return BillerCategory.Gas;
				case RecordCategories.Internet:
					return BillerCategory.Internet;
				case RecordCategories.Phone:
					return BillerCategory.Phone;
				case RecordCategories.Security:
					return BillerCategory.Security;
				case RecordCategories.Waste:
					return BillerCategory.Waste;
				case RecordCategories.Water:
					return BillerCategory.Water;
			}
			// If no primary categories,
			// Then check extended categories.
			if(categories == 0) {
				// Extended categories are read only when no primary flag is set. PrepaidPhone maps
				// to Phone, and Subscription to Media (media subscriptions), which has a bill
				// category and labels.
				switch(categories2) {
					case RecordCategories2.Gift:
						return BillerCategory.Gift;
					case RecordCategories2.Prepaid:
						return BillerCategory.Prepaid;
					case RecordCategories2.PrepaidPhone:
						return BillerCategory.Phone;
					case RecordCategories2.Medical:
						return BillerCategory.Medical;
					case RecordCategories2.Collections:
						return BillerCategory.Collections;
					case RecordCategories2.Subscription:
						return BillerCategory.Media;
				}
			}
			// If multiple loan types,
			// Then it's considered Bank.
			if(GetCount(categories, RecordCategories.AutoLoan, RecordCategories.Mortgage, RecordCategories.GroupCredit, RecordCategories.StudentLoan, RecordCategories.HealthLoan) > 1) {
				return BillerCategory.Bank;
			}
			// If multiple living types,
			// Then it's considered rent or mortgage.
			if(GetCount(categories, RecordCategories.Mortgage, RecordCategories.Rent) > 1) {
				return BillerCategory.MortgageRent;
			}
			// Otherwise, check specific categories.
			if((categories & RecordCategories.Bank) != 0) {
				return BillerCategory.Bank;
			}
			if((categories & RecordCategories.GroupUtility) != 0) {
				return BillerCategory.Utility;
			}
			if((categories & RecordCategories.GroupInternetPhoneCable) != 0) {
				return BillerCategory.InternetPhoneCable;
			}
			if((categories & RecordCategories.AutoLoan) != 0) {
				return BillerCategory.AutoLoan;
			}
			if((categories & RecordCategories.Club) != 0) {
				return BillerCategory.Club;
			}
			if((categories & RecordCategories.GroupCredit) != 0) {
				return BillerCategory.Credit;
			}
			if((categories & RecordCategories.GroupHome) != 0) {
				return BillerCategory.Home;
			}
			if((categories & RecordCategories.GroupInsurance) != 0) {
				return BillerCategory.Insurance;
			}
			if((categories & RecordCategories.License) != 0) {
				return BillerCategory.License;
			}
			if((categories & RecordCategories.Media) != 0) {
				return BillerCategory.Media;
			}
			if((categories & RecordCategories.Mortgage) != 0) {
				return BillerCategory.Mortgage;
			}
			if((categories & RecordCategories.GroupParking) != 0) {
				return BillerCategory.Parking;
			}
			if((categories & RecordCategories.Rent) != 0) {
				return BillerCategory.Rent;
			}
			if((categories & RecordCategories.Storage) != 0) {
				return BillerCategory.Storage;
			}
			if((categories & RecordCategories.StudentLoan) != 0) {
				return BillerCategory.StudentLoan;
			}
			if((categories & RecordCategories.GroupOther) != 0) {
				return BillerCategory.Other;
			}
			if((categories & RecordCategories.Test) != 0) {
				return BillerCategory.Test;
			}
			// Reached when nothing matched, including a zero primary value whose extended value
			// has no case above.
			return BillerCategory.Other;
		}

		/// <summary>
		/// Counts how many of the given values share at least one bit with category, so a group
		/// mask adds one however many of its bits are set.
		/// </summary>
		private static int GetCount(RecordCategories category, params RecordCategories[] categories)
		{
			return categories.Count(c => (category & c) != 0);
		}
	}
}
