/*
 * Maps an account subtype, and for cards its funding type, to the values the model needs: a Card
 * or Bank category, a logo key, a payment type, and a display name in title or sentence form. Each
 * method is a switch over the subtype. Single-brand card subtypes branch again on Prepaid or Debit
 * funding, while the combined card subtypes and CheckingOrSavings fall back to a broader result. A
 * subtype no case matches throws ArgumentOutOfRangeException, and the display-name methods reach
 * that throw through GetAccountType.
 */
using Prism.Models.Resources;
using System;

namespace Prism.Models {
	public static class AccountSubtypeExtensions {
		//
		// Public Methods
		//

		public static AccountType GetAccountType(this AccountSubtype subtype) {
			// Sorts every known subtype into one of two groups; a subtype missing here also breaks
			// the display-name fallbacks, which call this method.
			switch (subtype) {
				case AccountSubtype.Visa:
				case AccountSubtype.MasterCard:
				case AccountSubtype.Discover:
				case AccountSubtype.AmericanExpress:
				case AccountSubtype.VisaOrMasterCard:
				case AccountSubtype.VisaOrMasterCardOrDiscoverOrAmericanExpress:
					return AccountType.Card;
				case AccountSubtype.Checking:
				case AccountSubtype.Savings:
				case AccountSubtype.CheckingOrSavings:
					return AccountType.Bank;
				default:
					throw new ArgumentOutOfRangeException("subtype");
			}
		}

		/// <summary>
		/// Combined card subtypes share the Visa logo set and CheckingOrSavings shares the Checking
		/// logo; any funding type other than Prepaid or Debit gives the plain brand logo.
		/// </summary>
		public static string GetLogoId(this AccountSubtype subtype, AccountFundingType fundingType) {
			switch (subtype) {
				case AccountSubtype.Checking:
				case AccountSubtype.CheckingOrSavings:
					return Logos.Checking;
				case AccountSubtype.Savings:
					return Logos.Savings;
				case AccountSubtype.Visa:
				case AccountSubtype.VisaOrMasterCard:
				case AccountSubtype.VisaOrMasterCardOrDiscoverOrAmericanExpress:
					if (fundingType == AccountFundingType.Prepaid) {
						return Logos.VisaPrepaid;
					}
					else if (fundingType == AccountFundingType.Debit) {
						return Logos.VisaDebit;
					}
					else {
						return Logos.Visa;
					}
				case AccountSubtype.MasterCard:
					if (fundingType == AccountFundingType.Prepaid) {
						return Logos.MasterCardPrepaid;
					}
					else if (fundingType == AccountFundingType.Debit) {
						return Logos.MasterCardDebit;
					}
					else {
						return Logos.MasterCard;
					}
				case AccountSubtype.Discover:
					if (fundingType == AccountFundingType.Prepaid) {
						return Logos.DiscoverPrepaid;
					}
					else if (fundingType == AccountFundingType.Debit) {
						return Logos.DiscoverDebit;
					}
					else {
						return Logos.Discover;
					}
				case AccountSubtype.AmericanExpress:
					if (fundingType == AccountFundingType.Prepaid) {
						return Logos.AmericanExpressPrepaid;
					}
					else if (fundingType == AccountFundingType.Debit) {
						return Logos.AmericanExpressDebit;
					}
					else {
						return Logos.AmericanExpress;
					}
				default:
					throw new ArgumentOutOfRangeException("subtype");
			}
		}

		public static RecordPaymentType ToPaymentType(this AccountSubtype subtype, AccountFundingType fundingType) {
			// Only the four single-brand card subtypes have debit and prepaid payment types. Any
			// other subtype finds no match in these inner switches and drops to the general switch
			// below, where the funding type is ignored. Example: VisaOrMasterCard with Debit
			// misses here and returns Visa below, and Checking with Prepaid returns Checking.
			if (fundingType == AccountFundingType.Debit) {
				switch (subtype) {
					case AccountSubtype.Visa:
						return RecordPaymentType.VisaDebit;
					case AccountSubtype.MasterCard:
						return RecordPaymentType.MasterCardDebit;
					case AccountSubtype.Discover:
						return RecordPaymentType.DiscoverDebit;
					case AccountSubtype.AmericanExpress:
						return RecordPaymentType.AmericanExpressDebit;
				}
			}
			else if (fundingType == AccountFundingType.Prepaid) {
				switch (subtype) {
					case AccountSubtype.Visa:
						return RecordPaymentType.VisaPrepaid;
					case AccountSubtype.MasterCard:
						return RecordPaymentType.MasterCardPrepaid;
					case AccountSubtype.Discover:
						return RecordPaymentType.DiscoverPrepaid;
					case AccountSubtype.AmericanExpress:
						return RecordPaymentType.AmericanExpressPrepaid;
				}
			}
			// Reached for every funding type other than Debit and Prepaid, and for any subtype the
			// branches above did not match.
			switch (subtype) {
				case AccountSubtype.Checking:
				case AccountSubtype.CheckingOrSavings:
					return RecordPaymentType.Checking;
				case AccountSubtype.Savings:
					return RecordPaymentType.Savings;
				case AccountSubtype.Visa:
				case AccountSubtype.VisaOrMasterCard:
				case AccountSubtype.VisaOrMasterCardOrDiscoverOrAmericanExpress:
					return RecordPaymentType.Visa;
				case AccountSubtype.MasterCard:
					return RecordPaymentType.MasterCard;
				case AccountSubtype.Discover:
					return RecordPaymentType.Discover;
				case AccountSubtype.AmericanExpress:
					return RecordPaymentType.AmericanExpress;
				default:
					throw new ArgumentOutOfRangeException("subtype");
			}
		}

		/// <summary>
		/// Unlike GetLogoId, the combined subtypes have no case here and fall to the default, which
		/// gives only the broad category name.
		/// </summary>
		public static string GetDisplayName(this AccountSubtype subtype, AccountFundingType fundingType) {
			switch (subtype) {
				case AccountSubtype.AmericanExpress:
					if (fundingType == AccountFundingType.Prepaid) {
						return Strings.AmericanExpressPrepaid;
					}
					else if (fundingType == AccountFundingType.Debit) {
						return Strings.AmericanExpressDebit;
					}
					return Strings.AmericanExpress;
				case AccountSubtype.Checking:
					return Strings.Checking;
				case AccountSubtype.Discover:
					if (fundingType == AccountFundingType.Prepaid) {
						return Strings.DiscoverPrepaid;
					}
					else if (fundingType == AccountFundingType.Debit) {
						return Strings.DiscoverDebit;
					}
					return Strings.Discover;
				case AccountSubtype.MasterCard:
					if (fundingType == AccountFundingType.Prepaid) {
						return Strings.MasterCardPrepaid;
					}
					else if (fundingType == AccountFundingType.Debit) {
						return Strings.MasterCardDebit;
					}
					return Strings.MasterCard;
				case AccountSubtype.Savings:
					return Strings.Savings;
				case AccountSubtype.Visa:
					if (fundingType == AccountFundingType.Prepaid) {
						return Strings.VisaPrepaid;
					}
					else if (fundingType == AccountFundingType.Debit) {
						return Strings.VisaDebit;
					}
					return Strings.Visa;
				default:
					// Example: CheckingOrSavings maps to Bank and yields BankAccount, and
					// VisaOrMasterCard maps to Card and yields CardAccount; a subtype
					// GetAccountType does not know throws there instead of getting a name.
					var accountType = subtype.GetAccountType();
					if (accountType == AccountType.Bank) {
						return Strings.BankAccount;
					}
					return Strings.CardAccount;
			}
		}

		/// <summary>
		/// Sentence form: there is no Prepaid branch, so a prepaid card gets the plain brand name,
		/// and bank kinds and the generic fallbacks are lowercased while brand names keep their
		/// case.
		/// </summary>
		public static string GetDisplayNameForSentence(this AccountSubtype subtype, AccountFundingType fundingType) {
			switch (subtype) {
				case AccountSubtype.AmericanExpress:
					if (fundingType == AccountFundingType.Debit) {
						return Strings.AmericanExpressDebit;
					}
					return Strings.AmericanExpress;
				case AccountSubtype.Checking:
					// ToLower uses the current culture's casing rules.
					return Strings.Checking.ToLower();
				case AccountSubtype.Discover:
					if (fundingType == AccountFundingType.Debit) {
						return Strings.DiscoverDebit;
					}
					return Strings.Discover;
				case AccountSubtype.MasterCard:
					if (fundingType == AccountFundingType.Debit) {
						return Strings.MasterCardDebit;
					}
					return Strings.MasterCard;
				case AccountSubtype.Savings:
					return Strings.Savings.ToLower();
				case AccountSubtype.Visa:
					if (fundingType == AccountFundingType.Debit) {
						return Strings.VisaDebit;
					}
					return Strings.Visa;
				default:
					var accountType = subtype.GetAccountType();
					if (accountType == AccountType.Bank) {
						return Strings.BankAccount.ToLower();
					}
					return Strings.CardAccount.ToLower();
			}
		}
	}
}
