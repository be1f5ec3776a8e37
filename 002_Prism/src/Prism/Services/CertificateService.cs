/*
 * Creates PKCS#10 certificate requests with fresh RSA or ECDSA keys, assembles and inspects
 * certificate chains, and packs a certificate chain and private key into PKCS#12 files or takes
 * the key back out. GenerateCSR builds the subject name, lets AddExtensions attach key usage,
 * extended key usage and subject alternative names, and returns the request and key as PEM text.
 * CreatePfx reads a PEM chain through ParseCertificatesFromPem, tries the key as RSA and then as
 * ECDSA in LoadPrivateKey, and either attaches it to the first certificate for a platform export
 * or builds the PKCS#12 structure by hand with 3DES and SHA-1. BuildChainFromWindowsStoreAsync
 * climbs from a leaf to its issuers in a pool loaded by WindowsCertStoreService, matching names
 * first and then confirming each link with an X509Chain build. The remaining public methods load
 * certificates from PEM, DER, PKCS#7 or PFX files, order them leaf first, and read out their
 * details; the class keeps no state between calls.
 */
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Linq;
using PRISM.Models;

namespace PRISM.Services;

public static class CertificateService
{
    /// <summary>
    /// Each subject part is added only when it is non-blank, so an all-blank parameter set yields
    /// an empty distinguished name. The key object is disposed when its branch ends, so the
    /// returned PEM string is the only copy of the private key.
    /// </summary>
    public static (string CsrPem, string KeyPem) GenerateCSR(CSRParameters p)
    {
        var dnBuilder = new X500DistinguishedNameBuilder();
        if (!string.IsNullOrWhiteSpace(p.CommonName)) dnBuilder.AddCommonName(p.CommonName);
        if (!string.IsNullOrWhiteSpace(p.Organization)) dnBuilder.AddOrganizationName(p.Organization);
        if (!string.IsNullOrWhiteSpace(p.OrgUnit)) dnBuilder.AddOrganizationalUnitName(p.OrgUnit);
        if (!string.IsNullOrWhiteSpace(p.Country)) dnBuilder.AddCountryOrRegion(p.Country);
        if (!string.IsNullOrWhiteSpace(p.State)) dnBuilder.AddStateOrProvinceName(p.State);
        if (!string.IsNullOrWhiteSpace(p.Locality)) dnBuilder.AddLocalityName(p.Locality);
        if (!string.IsNullOrWhiteSpace(p.Email)) dnBuilder.AddEmailAddress(p.Email);

        var dn = dnBuilder.Build();

        string csrPem, keyPem;

        // Any KeyType other than the exact, case-sensitive string "ECC" falls to the RSA branch,
        // so "ecc" or "EC" produce an RSA key of p.KeySize bits.
        if (p.KeyType == "ECC")
        {
            // Only the exact strings "P-384" and "P-521" pick larger curves; "P-256", an empty
            // string or any unknown name all map to nistP256.
            var curve = p.EccCurve switch
            {
                "P-384" => ECCurve.NamedCurves.nistP384,
                "P-521" => ECCurve.NamedCurves.nistP521,
                _ => ECCurve.NamedCurves.nistP256
            };

            // The request is signed with SHA-256 whatever the curve, so a P-521 key is still
            // paired with a SHA-256 digest.
            using var ecdsa = ECDsa.Create(curve);
            var req = new CertificateRequest(dn, ecdsa, HashAlgorithmName.SHA256);
            AddExtensions(req, p);

            // CreateSigningRequest signs with the same key the request embeds, and only extensions
            // already added by AddExtensions appear in the output.
            csrPem = PemEncoding.WriteString("CERTIFICATE REQUEST", req.CreateSigningRequest());
            keyPem = ExportEcKey(ecdsa, p.Passphrase);
        }
        else
        {
            // RSA.Create throws for key sizes the platform does not support, so p.KeySize must be
            // a valid RSA size such as 2048.
            using var rsa = RSA.Create(p.KeySize);
            var req = new CertificateRequest(dn, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            AddExtensions(req, p);

            csrPem = PemEncoding.WriteString("CERTIFICATE REQUEST", req.CreateSigningRequest());
            keyPem = ExportRsaKey(rsa, p.Passphrase);
        }

        return (csrPem, keyPem);
    }

    /// <summary>
    /// Every request gets the same key usage pair and the server and client EKU pair, then one
    /// subject alternative name extension built from p.SANs, or, when that list is empty, from the
    /// common name alone.
    /// </summary>
    private static void AddExtensions(CertificateRequest req, CSRParameters p)
    {
        // Key Usage: keyEncipherment + digitalSignature (critical)
        req.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, true));

        // Enhanced Key Usage: serverAuth + clientAuth
        var ekuOids = new OidCollection
        {
            new Oid("1.3.6.1.5.5.7.3.1"), // serverAuth
            new Oid("1.3.6.1.5.5.7.3.2")  // clientAuth
        };
        // The EKU extension is marked non-critical, unlike the key usage extension above.
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(ekuOids, false));

        // SAN from SANs list
        if (p.SANs.Count > 0)
        {
            var sanBuilder = new SubjectAlternativeNameBuilder();
            foreach (var san in p.SANs)
            {
                var value = san.Trim();
                // Blank entries are skipped, but if every entry is blank the builder is still
                // built and added with no names in it.
                if (string.IsNullOrEmpty(value)) continue;

                if (value.StartsWith("IP:", StringComparison.OrdinalIgnoreCase))
                {
                    // An "IP:" entry whose text does not parse as an address is dropped rather
                    // than turned into a DNS name.
                    if (System.Net.IPAddress.TryParse(value[3..].Trim(), out var ip))
                        sanBuilder.AddIpAddress(ip);
                }
                else if (value.StartsWith("DNS:", StringComparison.OrdinalIgnoreCase))
                {
                    sanBuilder.AddDnsName(value[4..].Trim());
                }
                else
                {
                    // Auto-detect: if it looks like an IP, add as IP; otherwise DNS
                    if (System.Net.IPAddress.TryParse(value, out var ip))
                        sanBuilder.AddIpAddress(ip);
                    else
                        sanBuilder.AddDnsName(value);
                }
            }
            // The common-name fallback below runs only when SANs is empty, not when its entries
            // were all skipped.
            req.CertificateExtensions.Add(sanBuilder.Build());
        }
        else if (!string.IsNullOrWhiteSpace(p.CommonName))
        {
            // Fallback: add CN as DNS or IP SAN
            var sanBuilder = new SubjectAlternativeNameBuilder();
            if (System.Net.IPAddress.TryParse(p.CommonName, out var ip))
                sanBuilder.AddIpAddress(ip);
            else
                sanBuilder.AddDnsName(p.CommonName);
            req.CertificateExtensions.Add(sanBuilder.Build());
        }
    }

    /// <summary>
    /// A non-empty passphrase gives an encrypted PKCS#8 block under AES-256-CBC with SHA-256 key
    /// derivation over 600000 iterations; a null or empty one gives plain PKCS#8. ExportEcKey
    /// follows the same rule for ECDSA keys.
    /// </summary>
    private static string ExportRsaKey(RSA rsa, string passphrase)
    {
        if (!string.IsNullOrEmpty(passphrase))
        {
            var pbeParams = new PbeParameters(
                PbeEncryptionAlgorithm.Aes256Cbc,
                HashAlgorithmName.SHA256,
                iterationCount: 600000);
            var encrypted = rsa.ExportEncryptedPkcs8PrivateKey(passphrase.AsSpan(), pbeParams);
            return PemEncoding.WriteString("ENCRYPTED PRIVATE KEY", encrypted);
        }

        var plain = rsa.ExportPkcs8PrivateKey();
        return PemEncoding.WriteString("PRIVATE KEY", plain);
    }

    private static string ExportEcKey(ECDsa ecdsa, string passphrase)
    {
        if (!string.IsNullOrEmpty(passphrase))
        {
            var pbeParams = new PbeParameters(
                PbeEncryptionAlgorithm.Aes256Cbc,
                HashAlgorithmName.SHA256,
                iterationCount: 600000);
            var encrypted = ecdsa.ExportEncryptedPkcs8PrivateKey(passphrase.AsSpan(), pbeParams);
            return PemEncoding.WriteString("ENCRYPTED PRIVATE KEY", encrypted);
        }

        var plain = ecdsa.ExportPkcs8PrivateKey();
        return PemEncoding.WriteString("PRIVATE KEY", plain);
    }

    /// <summary>
    /// The walk runs on a thread-pool task, so progress reports are raised from that thread; a
    /// Progress&lt;T&gt; created on a UI thread posts them back there. The returned list always
    /// starts with leafCert and holds at most 11 certificates, the leaf plus one per loop pass.
    /// </summary>
    public static async Task<IReadOnlyList<X509Certificate2>> BuildChainFromWindowsStoreAsync(
        X509Certificate2 leafCert,
        IProgress<string>? progress = null)
    {
        return await Task.Run(() =>
        {
            progress?.Report("Loading system certificate stores...");
            // The store contents are loaded once per call and reused for every issuer lookup in
            // the loop.
            var allCerts = WindowsCertStoreService.LoadSystemCerts();

            var chain = new List<X509Certificate2> { leafCert };
            var current = leafCert;
            // The depth cap keeps certificates that name each other as issuer from looping
            // forever.
            const int maxDepth = 10;

            for (int i = 0; i < maxDepth; i++)
            {
                // A subject equal to its issuer ends the walk; the test compares names only.
                if (IsSelfSigned(current))
                {
                    progress?.Report($"Reached self-signed root: {GetCN(current.Subject)}");
                    break;
                }

                progress?.Report($"Finding issuer for: {GetCN(current.Subject)}...");
                var issuer = FindIssuer(current, allCerts);

                // A missing issuer ends the walk with a partial chain instead of an error, and the
                // caller sees only the progress message.
                if (issuer == null)
                {
                    progress?.Report($"Issuer not found in store for: {GetCN(current.Subject)}");
                    break;
                }

                chain.Add(issuer);
                current = issuer;
            }

            progress?.Report($"Chain built: {chain.Count} certificate(s).");
            return chain.AsReadOnly();
        });
    }

    /// <summary>
    /// Candidates are screened by an ordinal, case-insensitive comparison of subject to issuer text
    /// before the costlier chain build; the first that passes wins, so pool order decides among
    /// duplicates.
    /// </summary>
    private static X509Certificate2? FindIssuer(X509Certificate2 cert, IReadOnlyList<X509Certificate2> pool)
    {
        foreach (var candidate in pool)
        {
            if (!string.Equals(candidate.Subject, cert.Issuer, StringComparison.OrdinalIgnoreCase))
                continue;

            if (VerifySignature(cert, candidate))
                return candidate;
        }
        return null;
    }

    private static bool VerifySignature(X509Certificate2 cert, X509Certificate2 issuer)
    {
        try
        {
            using var chain = new X509Chain();
            // Trusting only the candidate makes it the one anchor the builder can reach; time
            // validity and revocation are ignored because only the issuer link is being tested.
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.CustomTrustStore.Add(issuer);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags =
                X509VerificationFlags.IgnoreNotTimeValid |
                X509VerificationFlags.AllowUnknownCertificateAuthority;
            // With the unknown-authority flag, Build can report success even when the chain stops
            // at cert, so a second element whose bytes equal the candidate's exactly is also
            // required.
            return chain.Build(cert) &&
                   chain.ChainElements.Count > 1 &&
                   chain.ChainElements[1].Certificate.RawData.SequenceEqual(issuer.RawData);
        }
        catch
        {
            // Any exception during the build counts as a non-matching candidate, so FindIssuer
            // moves on to the next one.
            return false;
        }
    }

    private static bool IsSelfSigned(X509Certificate2 cert) =>
        string.Equals(cert.Subject, cert.Issuer, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the text after the first "CN=" part, or the whole name when there is none; for
    /// "CN=web01, O=Example" it returns "web01".
    /// </summary>
    private static string GetCN(string distinguishedName)
    {
        foreach (var part in distinguishedName.Split(','))
        {
            var trimmed = part.Trim();
            if (trimmed.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                return trimmed[3..];
        }
        return distinguishedName;
    }

    /// <summary>
    /// certs[0] receives the private key, so the chain file must list the certificate that matches
    /// the key first; the rest are added in file order. An empty keyPassword selects the
    /// unencrypted key import.
    /// </summary>
    public static byte[] CreatePfx(string chainPemPath, string keyPemPath, string keyPassword, string pfxPassword, bool useLegacyEncryption = false)
    {
        var chainPem = File.ReadAllText(chainPemPath);
        var keyPem   = File.ReadAllText(keyPemPath);

        var certs = ParseCertificatesFromPem(chainPem);
        if (certs.Count == 0)
            throw new InvalidOperationException("No certificates found in chain file.");

        var leafCert = certs[0];

        var privateKey = LoadPrivateKey(keyPem, keyPassword);

        // The legacy path skips AttachPrivateKey and writes the key into its own bag instead.
        if (useLegacyEncryption)
            return CreateLegacyPfx(leafCert, certs, privateKey, pfxPassword);

        var cert = AttachPrivateKey(leafCert, privateKey);

        var collection = new X509Certificate2Collection();
        collection.Add(cert);
        for (int i = 1; i < certs.Count; i++)
            collection.Add(certs[i]);

        // Here the platform chooses the PKCS#12 algorithms; only the legacy path fixes them.
        var exported = collection.Export(X509ContentType.Pfx, pfxPassword);
        return exported ?? throw new InvalidOperationException("Failed to export PFX.");
    }

    /// <summary>
    /// Builds the PKCS#12 file by hand so the key bag, both safe contents and the MAC all use 3DES
    /// and SHA-1 with 2048 iterations, with one password protecting everything.
    /// </summary>
    private static byte[] CreateLegacyPfx(X509Certificate2 leafCert, List<X509Certificate2> allCerts, AsymmetricAlgorithm key, string password)
    {
        // 1. Define Legacy Encryption Parameters (PBE-SHA1-3DES)
        var pbe = new PbeParameters(
            PbeEncryptionAlgorithm.TripleDes3KeyPkcs12,
            HashAlgorithmName.SHA1,
            2048
        );

        var safeContents = new Pkcs12SafeContents();
        var caContents = new Pkcs12SafeContents();

        // 2. Local Key ID (SHA-1 of the leaf certificate) as an OCTET STRING
        var keyId = SHA1.HashData(leafCert.RawData);
        // Encodes the hash as a DER OCTET STRING by hand: SHA-1 gives 20 bytes, so the array is 22
        // long, 0x04, 0x14, then the hash; one length byte is enough for lengths below 128.
        var localKeyIdValue = new byte[2 + keyId.Length];
        localKeyIdValue[0] = 0x04; // OCTET STRING tag
        localKeyIdValue[1] = (byte)keyId.Length;
        keyId.CopyTo(localKeyIdValue, 2);
        var localKeyIdAttr = new AsnEncodedData("1.2.840.113549.1.9.21", localKeyIdValue);

        // 3. Add Key
        Pkcs12ShroudedKeyBag shroudedKeyBag;
        // Only RSA and ECDSA keys are accepted; any other AsymmetricAlgorithm throws.
        if (key is RSA rsa) shroudedKeyBag = safeContents.AddShroudedKey(rsa, password, pbe);
        else if (key is ECDsa ecdsa) shroudedKeyBag = safeContents.AddShroudedKey(ecdsa, password, pbe);
        else throw new NotSupportedException("Unsupported key algorithm for legacy PFX.");
        
        // Add local key ID to the key bag
        shroudedKeyBag.Attributes.Add(localKeyIdAttr);

        // 4. Add Leaf (into the CA contents, carrying the same local key ID)
        var leafBag = caContents.AddCertificate(leafCert);
        // The identical local key ID on the key bag and the leaf bag is what ties the key to its
        // certificate; the CA certificates carry none.
        leafBag.Attributes.Add(localKeyIdAttr);

        // 5. Add CAs
        for (int i = 1; i < allCerts.Count; i++)
        {
            caContents.AddCertificate(allCerts[i]);
        }

        // 6. Build and Seal
        var builder = new Pkcs12Builder();
        // The key contents go in first and the certificates second, both password-encrypted;
        // SealWithMac must be the last builder call before Encode, since a sealed builder accepts
        // no more contents.
        builder.AddSafeContentsEncrypted(safeContents, password, pbe);
        builder.AddSafeContentsEncrypted(caContents, password, pbe);
        builder.SealWithMac(password, HashAlgorithmName.SHA1, 2048);

        return builder.Encode();
    }

    /// <summary>
    /// Scans block by block from searchFrom, so text between blocks is ignored; a begin marker with
    /// no later end marker stops the scan and keeps the certificates found so far. A malformed
    /// block throws from the Base64 decode or the certificate constructor, and
    /// Convert.FromBase64String itself skips any spaces left in the Base64.
    /// </summary>
    private static List<X509Certificate2> ParseCertificatesFromPem(string pem)
    {
        var certs = new List<X509Certificate2>();
        int searchFrom = 0;

        while (true)
        {
            const string beginMarker = "-----BEGIN CERTIFICATE-----";
            const string endMarker   = "-----END CERTIFICATE-----";

            int start = pem.IndexOf(beginMarker, searchFrom, StringComparison.Ordinal);
            if (start < 0) break;

            int end = pem.IndexOf(endMarker, start, StringComparison.Ordinal);
            if (end < 0) break;

            // Moving end past the marker lets the slice include it and makes the next search start
            // after this block.
            end += endMarker.Length;

            var pemBlock = pem[start..end];
            var base64 = pemBlock
                .Replace(beginMarker, "")
                .Replace(endMarker, "")
                .Replace("\r", "")
                .Replace("\n", "")
                .Trim();

            var der = Convert.FromBase64String(base64);
            certs.Add(new X509Certificate2(der));

            searchFrom = end;
        }

        return certs;
    }

    /// <summary>
    /// Tries RSA first and falls back to ECDSA, since importing an ECDSA key as RSA throws and is
    /// caught. A wrong password fails both attempts and ends in the final
    /// InvalidOperationException; a null or empty password selects the unencrypted import.
    /// </summary>
    private static AsymmetricAlgorithm LoadPrivateKey(string keyPem, string? password)
    {
        try
        {
            var rsa = RSA.Create();
            if (!string.IsNullOrEmpty(password))
                rsa.ImportFromEncryptedPem(keyPem.AsSpan(), password.AsSpan());
            else
                rsa.ImportFromPem(keyPem.AsSpan());
            return rsa;
        }
        catch (Exception ex) when (ex is CryptographicException or ArgumentException or InvalidDataException) { }

        try
        {
            var ecdsa = ECDsa.Create();
            if (!string.IsNullOrEmpty(password))
                ecdsa.ImportFromEncryptedPem(keyPem.AsSpan(), password.AsSpan());
            else
                ecdsa.ImportFromPem(keyPem.AsSpan());
            return ecdsa;
        }
        catch (Exception ex) when (ex is CryptographicException or ArgumentException or InvalidDataException) { }

        throw new InvalidOperationException("Could not load private key. Verify the key file and password are correct.");
    }

    /// <summary>
    /// CopyWithPrivateKey returns a new certificate joined to the key; the certificate passed in
    /// stays without one.
    /// </summary>
    private static X509Certificate2 AttachPrivateKey(X509Certificate2 cert, AsymmetricAlgorithm key) => key switch
    {
        RSA rsa => cert.CopyWithPrivateKey(rsa),
        ECDsa ecdsa => cert.CopyWithPrivateKey(ecdsa),
        _ => throw new NotSupportedException("Unsupported key algorithm.")
    };

    /// <summary>
    /// Loads the PFX with an exportable, ephemeral key so nothing is written to a key store, then
    /// returns the key of the one certificate the constructor loads, RSA before ECDSA, as
    /// unencrypted PKCS#8 PEM.
    /// </summary>
    public static string ExtractKeyFromPfx(byte[] pfxBytes, string password)
    {
        using var cert = new X509Certificate2(pfxBytes, password,
            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);

        using var rsa = cert.GetRSAPrivateKey();
        if (rsa != null)
        {
            var pkcs8 = rsa.ExportPkcs8PrivateKey();
            return PemEncoding.WriteString("PRIVATE KEY", pkcs8);
        }

        using var ecdsa = cert.GetECDsaPrivateKey();
        if (ecdsa != null)
        {
            var pkcs8 = ecdsa.ExportPkcs8PrivateKey();
            return PemEncoding.WriteString("PRIVATE KEY", pkcs8);
        }

        throw new InvalidOperationException("No exportable private key found in PFX.");
    }

    /// <summary>
    /// Chooses a reader by extension first and content second: .p7b or .p7c files and PEM PKCS#7 go
    /// through the collection importer, PEM certificates through ParseCertificatesFromPem, and
    /// anything else is loaded as one certificate.
    /// </summary>
    public static IReadOnlyList<X509Certificate2> LoadCertificatesFromFile(string path)
    {
        var bytes     = File.ReadAllBytes(path);
        var extension = Path.GetExtension(path).ToLowerInvariant();

        if (extension == ".p7b" || extension == ".p7c")
        {
            var collection = new X509Certificate2Collection();
            collection.Import(bytes);
            return collection.Cast<X509Certificate2>().ToList().AsReadOnly();
        }
        // The UTF-8 text is used only to search for markers; binary input contains none of them
        // and falls through to the last case.
        var pem = Encoding.UTF8.GetString(bytes);
        if (pem.Contains("-----BEGIN PKCS7-----"))
        {
            var collection = new X509Certificate2Collection();
            collection.Import(bytes);
            return collection.Cast<X509Certificate2>().ToList().AsReadOnly();
        }
        if (pem.Contains("-----BEGIN CERTIFICATE-----"))
            return ParseCertificatesFromPem(pem).AsReadOnly();
        return new[] { new X509Certificate2(bytes) }.ToList().AsReadOnly();
    }

    /// <summary>
    /// Every certificate in the file is returned, and keys are loaded ephemerally, so they exist
    /// only inside these objects.
    /// </summary>
    public static IReadOnlyList<X509Certificate2> LoadCertificatesFromPfx(string path, string password)
    {
        var bytes      = File.ReadAllBytes(path);
        var collection = new X509Certificate2Collection();
        collection.Import(bytes, password, X509KeyStorageFlags.EphemeralKeySet);
        return collection.Cast<X509Certificate2>().ToList().AsReadOnly();
    }

    /// <summary>
    /// More than one certificate means a bundle and an empty result gives PublicCA; otherwise the
    /// Authority Information Access extension on the first certificate decides between PublicCA and
    /// PrivateCA.
    /// </summary>
    public static ChainInputMode DetectMode(string path)
    {
        var certs = LoadCertificatesFromFile(path);
        if (certs.Count > 1) return ChainInputMode.P7BBundle;
        if (certs.Count == 0) return ChainInputMode.PublicCA;
        bool hasAia = certs[0].Extensions.Cast<X509Extension>()
            .Any(e => e.Oid?.Value == "1.3.6.1.5.5.7.1.1");
        return hasAia ? ChainInputMode.PublicCA : ChainInputMode.PrivateCA;
    }

    public static IReadOnlyList<X509Certificate2> SortChain(IReadOnlyList<X509Certificate2> certs)
    {
        // A list of one or none is returned as given, not copied.
        if (certs.Count <= 1) return certs;

        // Leaf is the cert whose Subject is not the Issuer of any other cert
        var leaf = certs.FirstOrDefault(c =>
            !certs.Any(o => o != c && string.Equals(o.Issuer, c.Subject, StringComparison.OrdinalIgnoreCase)))
            ?? certs[0];

        var sorted = new List<X509Certificate2> { leaf };
        while (true)
        {
            // Skipping subjects already in the list stops self-signed roots and cycles from being
            // added again.
            var next = certs.FirstOrDefault(c =>
                string.Equals(c.Subject, sorted[^1].Issuer, StringComparison.OrdinalIgnoreCase) &&
                !sorted.Any(s => string.Equals(s.Subject, c.Subject, StringComparison.OrdinalIgnoreCase)));
            if (next == null) break;
            sorted.Add(next);
        }
        return sorted.AsReadOnly();
    }

    /// <summary>
    /// Only DNS and IP entries of the subject alternative names are collected, each prefixed with
    /// "DNS:" or "IP:"; a missing basic constraints extension leaves isCA false. Validity dates are
    /// converted to UTC.
    /// </summary>
    public static CertDetails ParseCertDetails(X509Certificate2 cert)
    {
        var sans = new List<string>();
        bool isCA = false;
        foreach (var ext in cert.Extensions)
        {
            switch (ext.Oid?.Value)
            {
                case "2.5.29.17":
                    var san = (X509SubjectAlternativeNameExtension)ext;
                    foreach (var d in san.EnumerateDnsNames()) sans.Add($"DNS:{d}");
                    foreach (var ip in san.EnumerateIPAddresses()) sans.Add($"IP:{ip}");
                    break;
                case "2.5.29.19":
                    isCA = ((X509BasicConstraintsExtension)ext).CertificateAuthority;
                    break;
            }
        }

        // RSA is checked before ECDSA; any other key type stays "Unknown" with size 0.
        string keyType = "Unknown"; int keySize = 0;
        var rsa = cert.GetRSAPublicKey();
        if (rsa != null) { keyType = "RSA"; keySize = rsa.KeySize; }
        else { var ec = cert.GetECDsaPublicKey(); if (ec != null) { keyType = "EC"; keySize = ec.KeySize; } }

        return new CertDetails(
            GetCN(cert.Subject), cert.Subject, cert.Issuer, GetCN(cert.Issuer),
            cert.NotBefore.ToUniversalTime(), cert.NotAfter.ToUniversalTime(), sans.AsReadOnly(),
            keyType, keySize, cert.SignatureAlgorithm.FriendlyName ?? "Unknown",
            cert.SerialNumber, IsSelfSigned(cert), isCA);
    }

    /// <summary>
    /// PEM certificates take priority over the extension; if that finds none, PKCS#7 is tried, then
    /// a single certificate. Each loaded certificate is disposed after its details are read, since
    /// only the CertDetails values are returned.
    /// </summary>
    public static IReadOnlyList<CertDetails> ParseCertDetailsFromFile(string path)
    {
        var results   = new List<CertDetails>();
        var bytes     = File.ReadAllBytes(path);
        var extension = Path.GetExtension(path).ToLowerInvariant();
        var pem       = Encoding.UTF8.GetString(bytes);

        if (pem.Contains("-----BEGIN CERTIFICATE-----"))
        {
            foreach (var c in ParseCertificatesFromPem(pem))
            { using (c) { results.Add(ParseCertDetails(c)); } }

            // An empty PEM result falls through to the other readers instead of being returned.
            if (results.Count > 0) return results.AsReadOnly();
        }

        // A PKCS#7 bundle (.p7b/.p7c, DER or PEM) holds several certificates and is no single
        // certificate, so it is read the way LoadCertificatesFromFile reads it.
        if (extension is ".p7b" or ".p7c" || pem.Contains("-----BEGIN PKCS7-----"))
        {
            foreach (var c in LoadCertificatesFromFile(path))
            { using (c) { results.Add(ParseCertDetails(c)); } }
            return results.AsReadOnly();
        }

        using var single = new X509Certificate2(bytes);
        results.Add(ParseCertDetails(single));
        return results.AsReadOnly();
    }

    /// <summary>
    /// Writes the server, sub-CA and root certificates into one PEM file in that order; the server
    /// path must exist, while blank or missing sub-CA and root paths are skipped. Each input may
    /// hold several certificates, and all are copied; an existing output file is overwritten.
    /// </summary>
    public static void BuildCustomChain(string outputPath, string serverCertPath,
                                        IEnumerable<string> subCAPaths, string rootCaPath)
    {
        var sb = new StringBuilder();
        AppendCertPem(sb, serverCertPath);
        foreach (var subCA in subCAPaths)
            if (!string.IsNullOrWhiteSpace(subCA) && File.Exists(subCA))
                AppendCertPem(sb, subCA);
        if (!string.IsNullOrWhiteSpace(rootCaPath) && File.Exists(rootCaPath))
            AppendCertPem(sb, rootCaPath);
        File.WriteAllText(outputPath, sb.ToString());
    }

    /// <summary>
    /// Accepts PEM or DER: when the trimmed text does not start with dashes, the raw bytes are
    /// wrapped in request markers so one loader handles both. The request signature is not checked;
    /// only the subject, names and key details are read.
    /// </summary>
    public static (string SubjectCN, List<string> SANs, string KeyType, int KeySize) ParseCSRInfo(string csrPath)
    {
        var pem = File.ReadAllText(csrPath).Trim();
        if (!pem.StartsWith("-----"))
        {
            var der = File.ReadAllBytes(csrPath);
            pem = $"-----BEGIN CERTIFICATE REQUEST-----\n{Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks)}\n-----END CERTIFICATE REQUEST-----";
        }

        var req = CertificateRequest.LoadSigningRequestPem(pem,
            HashAlgorithmName.SHA256,
            CertificateRequestLoadOptions.SkipSignatureValidation | CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions);

        string subjectCN = string.Empty;
        // Names are walked in reverse order and the first common-name value wins; without one the
        // result stays empty.
        foreach (var rdn in req.SubjectName.EnumerateRelativeDistinguishedNames(true))
        {
            if (rdn.GetSingleElementType().Value == "2.5.4.3")
            { subjectCN = rdn.GetSingleElementValue() ?? string.Empty; break; }
        }

        var sans = new List<string>();
        foreach (var ext in req.CertificateExtensions)
        {
            if (ext is not X509SubjectAlternativeNameExtension san) continue;
            foreach (var d in san.EnumerateDnsNames()) sans.Add(d);
            foreach (var ip in san.EnumerateIPAddresses()) sans.Add(ip.ToString());
            // Only the first subject alternative name extension is read, with DNS names before IP
            // addresses and no prefixes, unlike ParseCertDetails.
            break;
        }

        // Other key algorithms keep the "RSA" label with size 0.
        string keyType = "RSA"; int keySize = 0;
        if (req.PublicKey.Oid.Value == "1.2.840.113549.1.1.1")
        { keyType = "RSA"; keySize = req.PublicKey.GetRSAPublicKey()?.KeySize ?? 0; }
        else if (req.PublicKey.Oid.Value == "1.2.840.10045.2.1")
        {
            using var ecdsa = req.PublicKey.GetECDsaPublicKey();
            // When the curve OID has no friendly name the label falls back to "P-256", and a null
            // key falls back to size 256.
            var curveName = ecdsa?.ExportParameters(false).Curve.Oid?.FriendlyName ?? "P-256";
            keyType = $"EC ({curveName})"; keySize = ecdsa?.KeySize ?? 256;
        }

        return (subjectCN, sans, keyType, keySize);
    }

    /// <summary>
    /// Re-encodes every certificate found in the file as PEM with Base64 broken into 76-character
    /// lines, whatever the input format was.
    /// </summary>
    private static void AppendCertPem(StringBuilder sb, string path)
    {
        foreach (var cert in LoadCertificatesFromFile(path))
        {
            var base64 = Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks);
            sb.AppendLine("-----BEGIN CERTIFICATE-----");
            sb.AppendLine(base64);
            sb.AppendLine("-----END CERTIFICATE-----");
        }
    }
}
