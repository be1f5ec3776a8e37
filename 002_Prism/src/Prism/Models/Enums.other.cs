// Kept out of the build: the enums Enums.cs also declared, moved here unchanged. Proof.cs and Receipt.cs
// declare ProofStatus, ReceiptStatus, ReceiptExtendedStatus and ReceiptFailureCode beside their models, and those are built.
namespace Prism.Models
{
    public enum ProofStatus { None, Unverified, Invalid, Missing, Valid };
    public enum ReceiptExtendedStatus { None, ProofsNeeded, BillerActionRequired, PaymentAmountDeclined, PaymentAccountDeclined, Outage };
    public enum ReceiptFailureCode {
        /// <summary>
        /// The values come from position. New codes go at the end.
        /// </summary>
        None, ProofsInvalid, ProofsMissing, Outage, Locked, PaymentCanceled, PaymentDisabled, Subsumed, Declined, ExternalNotAllowed, ExternalNotValidated, CardOnly, ZipCodeIncorrect, CreateSecurityQuestions, CardSecurityCodeIncorrect,
        BillNotFound, LessThanAmountDisallowed, NewLargerAmountDue, CardExpired, BankOnly, Deprecated, ComplianceDeclined, IdentificationCodeRequired, ExpirationTimeExceeded, VirtualPaymentAllocationFailure, LessThanOwedDisallowed,
        CardSecurityCodeMissing, CardSecurityCodeTimeout
    };
    public enum ReceiptStatus { None, Scheduled, Canceled, Processing, Completed, ProofsNeeded, Failed };
}
