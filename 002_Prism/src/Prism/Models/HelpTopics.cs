/*
 * Gives fixed string identifiers to well-known help topics and tells whether a given string is one
 * of them. The constants are plain values, and IsKnown keeps a second, hand-written list of the
 * same names as switch cases. The two lists must stay in step: at present every constant has
 * exactly one case. Nothing here holds state or needs setup, so IsKnown can be called at any time
 * without prior calls.
 */
namespace Prism.Models
{
	/// <summary>
	/// Identifiers of well-known help topics.
	/// </summary>
	public static class HelpTopics
	{
		/// <summary>
		/// Being const, each value is copied into the code that uses it at compile time, so a
		/// changed value here reaches that code only once it is rebuilt.
		/// </summary>
		public const string AccountTerms = "2c6c21d01722469fa7d50b6e3356cc5d";

		public const string AddAccount = "6257ca8f8c8d43b08016447bfaf9a510";

		public const string AddBankAccount = "df51fdd49dcf43dd9eb47a1a98fef485";

		public const string AddBillers = "1a4c26767803488abdd2297756231ab6";

		public const string AddCardAccount = "832bca14cf7f4e7f8f4bf5f585e7577d";

		public const string AddLocation = "2cfb96a5e81743a2b86dc1c6635d1e45";
	
		public const string AddPayday = "4e04217b500440e8b297286fe45814a3";

		public const string AddPhoneNumber = "80ef204f5b1a44439b7e39b71892cf0b";

		public const string AddReminder = "0a943b041b0a4554a172ca552cce56b5";

		public const string AddService = "85efb75291094b4c9898d7ac26dc3c04";

		public const string BillerIssue = "7a6e753e105042d1a7b3e276fc2f4dfd";

		public const string AvantOffer = "97ee3df412754fd0bf2bbaa1d7f54ce2";

		public const string AvantVariantOffer = "196da2d55950463098a671b299048fdd";
	
		public const string HowAccountLinkingWorks = "7bbb762915a842248b31f9013a5b161c";
		
		public const string HowPrismWorks = "62075157f9844bc9930e40eed9e14cbc";

		public const string HowPayingWorks = "7e852846ef514f61ae8a571c64a23ab3";
	
		public const string HowSyncingWorks = "5b1fa05f853a4154b06f676e101d0839";

		public const string IdentificationCodes = "50d7eaf8e46b498197dd1242d1836021";

		/// <summary>
		/// The declarations are not in strict alphabetical order, and neither their order nor the
		/// order of the switch cases changes any result.
		/// </summary>
		public const string LegalNotice = "0367ddbe0dcf4488832690c90e4c72dd";

		public const string JulyPromoOffer = "4bd513c3216f4c5b8b76a3fb44b4aa16";

		public const string PaymentStatus = "5cb8039234334b5ab61a11cc46ab8d82";

		public const string PayReminderBill = "84ff1ac5db3e4070a415ef9860ad7cf7";

		public const string PayServiceBill = "6ff9e7b4a2dc4fd88791278a0c92eeec";

		public const string PrivacyPolicy = "715bb6f9f39a4c3589e89022926f489a";

		public const string SecurityOverview = "e4120759448048a5ad2bf2f580f2a586";
	
		public const string ServiceTerms = "ab753e6f7bb945b59f783cc99a9d46f4";

		public const string SigningIn = "81fb995a8a14471a8384cb49bb68d356";
				
		public const string SmallBillerFee = "941149e0fe7f4d758e8c64f206822957";

		public const string TermsOfService = "b3a70c63979047da8e8ab0632545ee1d";

		public const string VerifyPhoneNumber = "20eafb048c72413da0b2d402d9528f9f";

		public const string VirtualCardUsed = "aef8ebb8b7a64efba2b8ddb8b04e73c8";

		public const string VirtualBankUsed = "f3ba20764c0f4d9b82634d560fcc82c4";

		public const string WelcomeMessage = "b197b33c21f74ebaa5785f4c42ef79a1";

		public const string ReceiptFollowUpOutage = "7be2c6caacd04bd793df8e5dabede152";

		public const string ExclusivePaymentOptionsTerms = "02e72ed0f16c430c95c46a82fe7bcbce";

		public const string CardPayments = "7496c48f79b54bbcb54abdfea612311e";

		public const string ReceiptNotificationOutage = "0b83cc99f63d4cdeabc4af2d4a854bde";

		public const string ReceiptNotificationComplianceDeclinedLimits = "8e326fabff1b4e589674f5405519c736";

		public const string BankAutomaticPayment = "2a3b2b9e00704ee9b90d5c2d616ae1b4";

		public const string TipsPayAnytime = "1dbe105df51c4548a08700482fdf0eff";

		public const string TipsCardPayments = "6e4efed74c614376a6672126817aab76";

		public const string PaidPaymentPending = "ad156267353d43bf885797a187de043b";

		public const string LinkingBills = "050662a127af4d789404883ab017354a";

		public const string PayBillScheduleRestricted = "707502c794b64ed5b99358b0afc2fd03";

		public const string PayBillScheduleRestrictedPayAnytime = "779f6d6f07194fd18145fe32cf7c9193";

		public const string PayBillAmountRestricted = "406428c2a2d442ad9b3ca59e7b431ada";

		public const string PayBillAmountRestrictedPayAnytime = "4b120565269f4312919082a02a4c26cb";

		public const string ReceiptFollowUpComplianceFailure = "32c3895fde9647989ac546d70c2ba5f5";

		public const string ReceiptFollowUpPaymentOnHold = "607d354bb7a34856bfb3d21778f86c4c";

		public const string InterstitialHelp = "122c44ead19d4612990e923c0964cd1a";
		
		public const string InterstitialBillersHelp = "befa77bf985b40d8860e857144d5925f";

		public const string InterstitialPayBillOrPayMonthly = "8c1518c9ad31453cae65435cc6ed61de";

		public const string InterstitialNetflix = "56b7f8a9a4374c89b3809ef54d1a61aa";

		public const string InterstitialTimeline = "bd453fa56ab146e48f547815dba20884";

		public const string NotificationTest = "ae39f5dad89f4bfa8c80c05f97ecf3e7";

		public const string Tipping = "f36dfafce9c4479495b57c252ece77a0";
		
		public const string TippingFeedingAmerica = "ead8ed0bd0904c1bb7494a1ddc2247ee";

		public const string TippingAnimalHumaneSociety = "22b16a3850be487183e8895d709066de";

		public const string ReceiptFollowUpLockedIdentificationCodeRequired = "50ba45576987455fa47605ccbfb94452";

		public const string AutoPay = "06b86150d6514f4b8b5ddbfc1f6a43db";
		
		public const string ShowAsPaidAutoPay = "6a713c8f4d0448ce8f6b79a9f2bcbf58";

		public const string VirtualPayments = "05ba329584da47f7a2d837133830983a";

		/// <summary>
		/// A new identifier added here also needs a matching case in IsKnown; without one, IsKnown
		/// returns false for that value even though the constant exists.
		/// </summary>
		public const string RefreshUpsell = "fb95c33385ce42ec92de479457da5336";

		/// <summary>
		/// Answers whether topicId is exactly one of the identifiers above. A C# string switch
		/// tests ordinal, case-sensitive equality, so an upper-cased copy of a listed value, a
		/// value with surrounding spaces, or null all give false. Example:
		/// IsKnown(HelpTopics.AutoPay) is true, while IsKnown(HelpTopics.AutoPay.ToUpper()) is
		/// false.
		/// </summary>
		public static bool IsKnown(string topicId)
		{
			// Every case label must be a distinct constant, so if two identifiers above were given
			// the same value this switch would no longer compile; it therefore also catches
			// duplicate values among the listed identifiers.
			switch (topicId)
			{
				// The labels follow their own order, unrelated to the declarations; a new label
				// can go anywhere in this group.
				case AccountTerms:
				case AddAccount:
				case AddBankAccount:
				case AddBillers:
				case AddCardAccount:
				case AddLocation:
				case AddPayday:
				case AddPhoneNumber:
				case AddReminder:
				case AddService:
				// Qualified with the class name here and at PaymentStatus, but these are the same
				// constants as the bare names used elsewhere in the switch.
				case HelpTopics.BillerIssue:
				case AvantOffer:
				case AvantVariantOffer:
				case HowAccountLinkingWorks:
				case HowPrismWorks:
				case HowPayingWorks:
				case HowSyncingWorks:
				case IdentificationCodes:
				case JulyPromoOffer:
				case HelpTopics.PaymentStatus:
				case PayReminderBill:
				case PayServiceBill:
				case LegalNotice:
				case PrivacyPolicy:				
				case TermsOfService:
				case SecurityOverview:
				case ServiceTerms:
				case SigningIn:
				case SmallBillerFee:
				case VerifyPhoneNumber:
				case VirtualCardUsed:
				case WelcomeMessage:
				case ReceiptFollowUpOutage:
				case VirtualBankUsed:
				case ExclusivePaymentOptionsTerms:
				case CardPayments:
				case ReceiptNotificationOutage:
				case ReceiptNotificationComplianceDeclinedLimits:
				case BankAutomaticPayment:
				case TipsPayAnytime:
				case TipsCardPayments:
				case PaidPaymentPending:
				case LinkingBills:
				case PayBillScheduleRestricted:
				case PayBillScheduleRestrictedPayAnytime:
				case PayBillAmountRestricted:
				case PayBillAmountRestrictedPayAnytime:
				case ReceiptFollowUpComplianceFailure:
				case ReceiptFollowUpPaymentOnHold:
				case InterstitialHelp:
				case InterstitialBillersHelp:
				case InterstitialPayBillOrPayMonthly:
				case InterstitialNetflix:
				case InterstitialTimeline:
				case NotificationTest:
				case Tipping:
				case TippingFeedingAmerica:
				case TippingAnimalHumaneSociety:
				case ReceiptFollowUpLockedIdentificationCodeRequired:
				case AutoPay:
				case ShowAsPaidAutoPay:
				case VirtualPayments:
				case RefreshUpsell:
					// Every stacked label above falls through to this single return.
					return true;
				default:
					// Reached for null and for any string that matches none of the labels above.
					return false;
			}
		}
	}
}
