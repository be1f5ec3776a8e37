/*
 * Gathers what adding a payment account takes: the type and subtype, a billing address, the owner
 * type, bank fields (holder name, account and routing numbers) and card fields (cardholder name,
 * number, expiration, security code), all on one type. ExpirationDate is a non-nullable DateTime,
 * so an unset value reads as DateTime.MinValue. Nothing here validates any field.
 */
using System;

namespace Prism.Models.Requests
{
    public class AddAccountRequest
    {
        public AccountType Type { get; set; }
        public AccountSubtype Subtype { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public AccountOwnerType OwnerType { get; set; }
        public string AccountHoldersName { get; set; }
        public string AccountNumber { get; set; }
        public string RoutingNumber { get; set; }
        public string CardholdersName { get; set; }
        public string CardNumber { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string SecurityCode { get; set; }
        public string DeviceSecurityCodeKey { get; set; }
    }
}
