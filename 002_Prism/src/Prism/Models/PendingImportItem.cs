/*
 * Pairs parsed certificate details with the file they came from for import review, adding a role
 * label and an expiry status derived like that of inventory entries.
 */
using System;

namespace PRISM.Models;

/// <summary>
/// Represents one certificate staged for import review.
/// </summary>
public sealed class PendingImportItem
{
    public Guid Id { get; } = Guid.NewGuid();

    public CertDetails Details { get; }

    public string FileName { get; }

    public string? SourceFilePath { get; }

    /// <summary>
    /// Self-signed is checked before IsCA, so a self-signed CA shows as Root.
    /// </summary>
    public string RoleLabel => Details.IsSelfSigned   ? "Root"        :
                               Details.IsCA           ? "Intermediate":
                                                        "Server";

    /// <summary>
    /// Evaluated against the current UTC time on every read, with the same 30-day ExpiringSoon
    /// window and strict comparisons.
    /// </summary>
    public ExpiryStatus ExpiryStatus
    {
        get
        {
            if (Details.ValidUntil is null) return ExpiryStatus.Unknown;
            var now = DateTime.UtcNow;
            if (Details.ValidUntil < now) return ExpiryStatus.Expired;
            if (Details.ValidUntil < now.AddDays(30)) return ExpiryStatus.ExpiringSoon;
            return ExpiryStatus.Valid;
        }
    }

    public PendingImportItem(CertDetails details, string fileName, string? sourceFilePath = null)
    {
        Details        = details;
        FileName       = fileName;
        SourceFilePath = sourceFilePath;
    }
}
