using System;

namespace BrimeMex;

/// <summary>Public key material and allowed hosts used to trust updates.</summary>
internal sealed record UpdateTrust(string PublicKeyPem, string[] AllowedHosts);

/// <summary>Signed update offer.</summary>
internal sealed record UpdateOffer(string Version, string Channel, string Notes,
    string SignedManifest, string Signature);

/// <summary>Signed update manifest bound to the installer URL, hash and size.</summary>
internal sealed record UpdateManifest(string Version, string Channel, string PackageUrl,
    string Sha256, long Size, DateTime ExpiresUtc);

/// <summary>Update request from the application process to the updater.</summary>
internal sealed record UpdateRequest(int ParentId, UpdateOffer Offer, string Package,
    bool RestoreStartup);
