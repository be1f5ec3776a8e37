/*
 * Models certificates in two forms: CertDetails, an immutable record of parsed certificate fields
 * with display-formatted views, and InventoryEntry, a mutable observable entry that adds inventory
 * metadata, tracked CSR, key and certificate file paths, and an optional vault link.
 * FromCertDetails copies a parsed record into a new entry, and CreatePending builds one for a CSR
 * without a signed certificate. Computed entry members carry JsonIgnore, so System.Text.Json
 * stores only the plain fields. Expiry status is derived on each read from ValidUntil against the
 * current UTC time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PRISM.Models;

public enum ExpiryStatus { Valid, ExpiringSoon, Expired, Unknown }

/// <summary>
/// Immutable parse result; null ValidFrom or ValidUntil is shown as Unknown by the formatted
/// members.
/// </summary>
public record CertDetails(
    string  CommonName,
    string  Subject,
    string  Issuer,
    string  IssuerCN,
    DateTime? ValidFrom,
    DateTime? ValidUntil,
    IReadOnlyList<string> SANs,
    string  KeyAlgorithm,
    int     KeySize,
    string  SignatureAlgorithm,
    string  SerialNumber,
    bool    IsSelfSigned,
    bool    IsCA)
{
    public string ValidFromFormatted  => ValidFrom?.ToString("MMM dd, yyyy")  ?? "Unknown";
    public string ValidUntilFormatted => ValidUntil?.ToString("MMM dd, yyyy") ?? "Unknown";
    /// <summary>
    /// A KeySize of 0 drops the number: RSA with 2048 gives "RSA 2048", with 0 just "RSA".
    /// </summary>
    public string KeyDescription      => KeySize > 0 ? $"{KeyAlgorithm} {KeySize}" : KeyAlgorithm;
    /// <summary>
    /// IsSelfSigned is tested first, so a self-signed certificate is labelled Root CA whether or
    /// not IsCA is set.
    /// </summary>
    public string CertTypeLabel       => IsSelfSigned ? "Root CA" : IsCA ? "Intermediate CA" : "Server Certificate";
    public string SANsFormatted       => SANs.Count > 0 ? string.Join(", ", SANs) : "None";
}

public sealed partial class InventoryEntry : ObservableObject
{
    /// <summary>
    /// A new Guid per construction; System.Text.Json can overwrite it through the init accessor
    /// when reading a stored entry.
    /// </summary>
    public Guid     Id                  { get; init; } = Guid.NewGuid();
    public string   CommonName          { get; set; }  = string.Empty;
    public string   IssuerCN            { get; set; }  = string.Empty;
    public string   Subject             { get; set; }  = string.Empty;
    public string   Issuer              { get; set; }  = string.Empty;
    public DateTime? ValidFrom          { get; set; }
    public DateTime? ValidUntil         { get; set; }
    public List<string> SANs            { get; set; }  = new();
    public string   KeyAlgorithm        { get; set; }  = string.Empty;
    public int      KeySize             { get; set; }
    public string   SignatureAlgorithm  { get; set; }  = string.Empty;
    public string   SerialNumber        { get; set; }  = string.Empty;
    public bool     IsSelfSigned        { get; set; }
    public bool     IsCA                { get; set; }
    public DateTime DateAdded           { get; init; } = DateTime.UtcNow;
    public string   SourceFileName      { get; set; }  = string.Empty;
    public string   Notes               { get; set; }  = string.Empty;
    public List<string> Tags            { get; set; }  = new();

    // ── CSR / Key workflow ───────────────────────────────────────────────────
    public string?  CsrFilePath         { get; set; }
    public string?  PrivateKeyFilePath  { get; set; }
    public string?  SignedCertFilePath  { get; set; }
    public string?  PfxFilePath         { get; set; }
    /// <summary>
    /// When true, the Display members show pending text instead of certificate type, expiry and
    /// status.
    /// </summary>
    public bool     IsPending           { get; set; }

    // ── Vault linkage ─────────────────────────────────────────────────────
    public Guid? VaultEntryId { get; set; }

    /// <summary>
    /// The toolkit generates an observable IsEditingMode property from this field, and the
    /// property: target puts JsonIgnore on that generated property so edit state is not saved.
    /// </summary>
    [ObservableProperty]
    [property: System.Text.Json.Serialization.JsonIgnore]
    private bool _isEditingMode;

    [System.Text.Json.Serialization.JsonIgnore] public bool HasVault => VaultEntryId.HasValue;
    // ── Computed ──────────────────────────────────────────────────────────
    [System.Text.Json.Serialization.JsonIgnore] public bool   HasTrackedFiles    => CsrFilePath is not null || PrivateKeyFilePath is not null || SignedCertFilePath is not null || PfxFilePath is not null;
    /// <summary>
    /// Serial number plus full issuer name, e.g. serial 01AB from issuer CN=Example CA gives
    /// "01AB|CN=Example CA"; entries with empty serial and issuer all share the key "|".
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore] public string DeduplicationKey    => $"{SerialNumber}|{Issuer}";
    [System.Text.Json.Serialization.JsonIgnore] public ExpiryStatus ExpiryStatus
    {
        get
        {
            // Both checks use strict less-than, so an expiry exactly now counts as ExpiringSoon
            // and one exactly 30 days ahead as Valid; 10 days left gives ExpiringSoon, 45 days
            // gives Valid.
            if (ValidUntil is null) return ExpiryStatus.Unknown;
            var now = DateTime.UtcNow;
            if (ValidUntil < now) return ExpiryStatus.Expired;
            if (ValidUntil < now.AddDays(30)) return ExpiryStatus.ExpiringSoon;
            return ExpiryStatus.Valid;
        }
    }
    /// <summary>
    /// Must stay in step with CertDetails.CertTypeLabel so parsed and stored certificates get the
    /// same label.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore] public string CertType            => IsSelfSigned ? "Root CA" : IsCA ? "Intermediate CA" : "Server Certificate";
    [System.Text.Json.Serialization.JsonIgnore] public string ValidUntilFormatted => ValidUntil?.ToString("MMM dd, yyyy") ?? "Unknown";
    [System.Text.Json.Serialization.JsonIgnore] public string KeyDescription      => KeySize > 0 ? $"{KeyAlgorithm} {KeySize}" : KeyAlgorithm;
    [System.Text.Json.Serialization.JsonIgnore] public string ExpiryBadge        => ExpiryStatus switch
    {
        ExpiryStatus.Expired      => "Expired",
        ExpiryStatus.ExpiringSoon => "Expiring Soon",
        ExpiryStatus.Valid        => "Valid",
        _                         => "Unknown"
    };
    [System.Text.Json.Serialization.JsonIgnore] public string SANsFormatted => SANs.Count > 0 ? string.Join(", ", SANs) : "None";
    /// <summary>
    /// Empty tags give an empty string rather than the "None" used for SANs.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore] public string TagsFormatted   => Tags.Count > 0 ? string.Join(", ", Tags) : string.Empty;
    [System.Text.Json.Serialization.JsonIgnore] public bool HasTags => Tags.Count > 0;

    // ── State-driven display properties ───────────────────────────────────
    [System.Text.Json.Serialization.JsonIgnore] public string DisplayType   => IsPending ? "Pending CSR"  : CertType;
    /// <summary>
    /// Entries from CreatePending have no ValidUntil, so a dash replaces Unknown.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore] public string DisplayExpiry => IsPending ? "—"           : ValidUntilFormatted;
    [System.Text.Json.Serialization.JsonIgnore] public string DisplayStatus => IsPending ? "Pending CSR" : ExpiryBadge;

    // ── Factories ─────────────────────────────────────────────────────────
    public static InventoryEntry FromCertDetails(CertDetails d, string sourceFileName) => new()
    {
        CommonName         = d.CommonName,
        IssuerCN           = d.IssuerCN,
        Subject            = d.Subject,
        Issuer             = d.Issuer,
        ValidFrom          = d.ValidFrom,
        ValidUntil         = d.ValidUntil,
        SANs               = d.SANs.ToList(),
        KeyAlgorithm       = d.KeyAlgorithm,
        KeySize            = d.KeySize,
        SignatureAlgorithm = d.SignatureAlgorithm,
        SerialNumber       = d.SerialNumber,
        IsSelfSigned       = d.IsSelfSigned,
        IsCA               = d.IsCA,
        SourceFileName     = sourceFileName
    };

    /// <summary>
    /// Sets only the name, paths, vault link and pending flag, leaving the dates null;
    /// SourceFileName takes the file name part of csrPath, so a path ending in \certs\site.csr
    /// gives site.csr.
    /// </summary>
    public static InventoryEntry CreatePending(
        string commonName,
        string csrPath,
        string keyPath,
        Guid?  vaultEntryId = null) => new()
    {
        CommonName         = commonName,
        IsPending          = true,
        CsrFilePath        = csrPath,
        PrivateKeyFilePath = keyPath,
        VaultEntryId       = vaultEntryId,
        SourceFileName     = System.IO.Path.GetFileName(csrPath)
    };
}
