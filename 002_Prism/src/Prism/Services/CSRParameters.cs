/*
 * Holds the inputs for a certificate signing request: subject name fields, subject alternative
 * names, key algorithm settings and an optional passphrase. All of these are set only at
 * initialization. Unset strings default to empty, and the key defaults to 2048-bit RSA with a
 * P-256 curve value.
 */
namespace PRISM.Services;

public sealed class CSRParameters
{
    public string CommonName    { get; init; } = string.Empty;
    public string Organization  { get; init; } = string.Empty;
    public string OrgUnit       { get; init; } = string.Empty;
    public string Country       { get; init; } = string.Empty;
    public string State         { get; init; } = string.Empty;
    public string Locality      { get; init; } = string.Empty;
    public string Email         { get; init; } = string.Empty;
    public IReadOnlyList<string> SANs { get; init; } = Array.Empty<string>();
    public string KeyType       { get; init; } = "RSA";
    public int    KeySize       { get; init; } = 2048;
    public string EccCurve      { get; init; } = "P-256";
    public string? Passphrase   { get; init; }
}
