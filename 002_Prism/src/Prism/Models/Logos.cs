/*
 * Maps logo names, for account kinds, card kinds and bill categories, to fixed 32-character
 * strings of lowercase hexadecimal digits that only code in this assembly can use.
 */
namespace Prism.Models {
	
	/// <summary>
	/// Every value is distinct, so a reverse lookup from identifier to name is unambiguous. Keep
	/// new values distinct too, or two names would resolve to the same logo.
	/// </summary>
	internal static class Logos {
		public const string Dorladex = "00000000000000000000000000000000";
		public const string Checking = "00000000000000000000000000000001";
		public const string Savings = "00000000000000000000000000000002";
		public const string Visa = "00000000000000000000000000000003";
		public const string MasterCard = "00000000000000000000000000000004";
		public const string Discover = "00000000000000000000000000000005";
		public const string AmericanExpress = "00000000000000000000000000000006";
		public const string AutoLoan = "00000000000000000000000000000007";
		public const string Club = "00000000000000000000000000000008";
		public const string Credit = "00000000000000000000000000000009";
		/// <summary>
		/// Hex letters are lowercase throughout. String equality in C# is case-sensitive, so an
		/// identifier that arrives in uppercase would not match these constants.
		/// </summary>
		public const string Home = "0000000000000000000000000000000a";
		public const string Insurance = "0000000000000000000000000000000b";
		public const string InternetPhoneCable = "0000000000000000000000000000000c";
		public const string Mortgage = "0000000000000000000000000000000d";
		public const string License = "0000000000000000000000000000000e";
		public const string Media = "0000000000000000000000000000000f";
		public const string Parking = "00000000000000000000000000000010";
		public const string Rent = "00000000000000000000000000000011";
		public const string Storage = "00000000000000000000000000000012";
		public const string StudentLoan = "00000000000000000000000000000013";
		public const string Utility = "00000000000000000000000000000014";
		public const string Other = "00000000000000000000000000000015";
		public const string Bank = "00000000000000000000000000000016";
		public const string Cable = "00000000000000000000000000000017";
		public const string Electric = "00000000000000000000000000000018";
		public const string Gas = "00000000000000000000000000000019";
		public const string Phone = "0000000000000000000000000000001a";
		public const string Security = "0000000000000000000000000000001b";
		public const string Waste = "0000000000000000000000000000001c";
		public const string Water = "0000000000000000000000000000001d";
		public const string Test = "0000000000000000000000000000001e";
		public const string Payday = "0000000000000000000000000000001f";
		public const string CheckingOrSavings = "00000000000000000000000000000020";
		public const string VisaOrMasterCardOrDiscoverOrAmericanExpress = "00000000000000000000000000000021";
		public const string AmericanExpressDebit = "00000000000000000000000000000022";
		public const string DiscoverDebit = "00000000000000000000000000000023";
		public const string MasterCardDebit = "00000000000000000000000000000024";
		public const string VisaDebit = "00000000000000000000000000000025";
		public const string AmericanExpressPrepaid = "00000000000000000000000000000026";
		public const string DiscoverPrepaid = "00000000000000000000000000000027";
		public const string MasterCardPrepaid = "00000000000000000000000000000028";
		public const string VisaPrepaid = "00000000000000000000000000000029";
		public const string Collections = "0000000000000000000000000000002a";
		public const string Medical = "0000000000000000000000000000002b";
		public const string Gift = "0000000000000000000000000000002c";
		public const string Prepaid = "0000000000000000000000000000002d";
		public const string Tipping = "00000000000000000000000000000032";
		public const string TippingFeedingAmerica = "00000000000000000000000000000033";
	}

}
