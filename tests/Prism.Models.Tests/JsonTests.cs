/*
 * Decodes a canned service reply through JsonUtility into the Prism models and checks each field
 * conversion, checks that an unsupported date string is rejected, and checks that request bodies
 * are written under their JSON names. Each test uses only the static JsonUtility helpers.
 */
using System;
using System.Linq;
using Prism.Models;
using Prism.Models.Requests;
using Prism.Utilities;

public class JsonTests
{
    /// <summary>
    /// One bill and one biller, with numeric enum codes, a /Date(...)/ timestamp with an offset
    /// suffix, an ISO timestamp and an explicit null, so that each converter is exercised.
    /// </summary>
    const string Reply = @"{
        ""LogsRequested"": true,
        ""Bills"": [ { ""Id"": ""b1"", ""Status"": 1, ""AmountDue"": 123456.78, ""MinimumDue"": 25,
                      ""DueDate"": ""/Date(1420070400000-0800)/"", ""Updated"": ""2015-01-02T03:04:05.678Z"",
                      ""Fees"": [ { ""Name"": ""Card"", ""Value"": 1.5, ""ApplicableAccounts"": [ 3, 4 ] } ],
                      ""RelatedDocumentIds"": [ ""d1"", ""d2"" ], ""Notice"": null } ],
        ""Billers"": [ { ""Id"": ""r1"", ""Name"": ""Power Co"", ""Category"": 17, ""SyncStatus"": 2,
                        ""Accounts"": [ { ""Id"": ""a1"", ""Name"": ""Home"" } ] } ]
    }";

    [Fact]
    public void DecodesReplyIntoModels()
    {
        var reply = JsonUtility.Deserialize<ServiceResponse>(Reply);

        Assert.True(reply.LogsRequested);
        var bill = Assert.Single(reply.Bills);
        Assert.Equal(BillStatus.Unpaid, bill.Status);
        Assert.Equal(123456.78m, bill.AmountDue);
        Assert.Equal(25m, bill.MinimumDue);
        // The test expects the millisecond count to land as this UTC instant, so the -0800 suffix
        // does not shift it.
        Assert.Equal(new DateTime(2015, 1, 1, 0, 0, 0, DateTimeKind.Utc), bill.DueDate);
        Assert.Equal(new DateTime(2015, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc), bill.Updated.ToUniversalTime());
        Assert.Null(bill.Notice);
        Assert.Equal(new[] { "d1", "d2" }, bill.RelatedDocumentIds);
        var fee = Assert.Single(bill.Fees);
        Assert.Equal(1.5m, fee.Value);
        // The JSON key ApplicableAccounts fills ApplicablePaymentTypes, and the codes 3 and 4
        // become these two enum values.
        Assert.Equal(new[] { RecordPaymentType.Visa, RecordPaymentType.MasterCard }, fee.ApplicablePaymentTypes);

        var biller = Assert.Single(reply.Billers);
        Assert.Equal(BillerCategory.Electric, biller.Category);
        Assert.Equal(SyncStatus.Synced, biller.SyncStatus);
        Assert.Equal("Home", biller.Accounts.Single().Name);

        // Enums are also accepted by their name, not only by number.
        Assert.Equal(BillerCategory.Electric, JsonUtility.Deserialize<Biller>(@"{ ""Category"": ""Electric"" }").Category);
    }

    [Fact]
    public void UnsupportedDateTextThrows()
    {
        // Only failure is required here; any exception type passes.
        Assert.ThrowsAny<Exception>(() => JsonUtility.Deserialize<Bill>(@"{ ""DueDate"": ""01/02/2015"" }"));
    }

    [Fact]
    public void WritesRequestBodiesWithJsonPropertyNames()
    {
        var pay = JsonUtility.Serialize(new PayBillRequest { BillId = "b1", AmountPaid = 10.25m });
        Assert.Contains(@"""BillId"":""b1""", pay);
        // The decimal is written as a bare JSON number, not as a string.
        Assert.Contains(@"""AmountPaid"":10.25", pay);

        var profile = JsonUtility.Serialize(new MixpanelProfileRequest { Token = "t", UserId = "u" });
        Assert.Contains(@"""$token"":""t""", profile);
        Assert.Contains(@"""$distinct_id"":""u""", profile);
        // ignore_time was never set, yet its default false is still written.
        Assert.Contains(@"""$ignore_time"":false", profile);

        var fee = new Fee();
        fee.ApplicablePaymentTypes.Add(RecordPaymentType.Checking);
        // A round trip shows the payment type list is written and read back under the same key.
        var back = JsonUtility.Deserialize<Fee>(JsonUtility.Serialize(fee));
        Assert.Equal(new[] { RecordPaymentType.Checking }, back.ApplicablePaymentTypes);
    }
}
