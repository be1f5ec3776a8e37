/*
 * Gathers certificates from Windows X509 stores into read-only lists: trust anchors from the root
 * and intermediate authority stores of both machine and user, and personal certificates from the
 * user's own store.
 */
using System.Security.Cryptography.X509Certificates;

namespace PRISM.Services;

/// <summary>
/// Loads CA trust anchors and personal certificates from the Windows certificate store.
/// </summary>
public static class WindowsCertStoreService
{
    public static IReadOnlyList<X509Certificate2> LoadSystemCerts()
    {
        // Call order sets list order; a certificate found in more than one store appears once per
        // store.
        var certs = new List<X509Certificate2>();
        LoadStore(certs, StoreName.Root,              StoreLocation.LocalMachine);
        LoadStore(certs, StoreName.CertificateAuthority, StoreLocation.LocalMachine);
        LoadStore(certs, StoreName.Root,              StoreLocation.CurrentUser);
        LoadStore(certs, StoreName.CertificateAuthority, StoreLocation.CurrentUser);
        return certs.AsReadOnly();
    }

    /// <summary>
    /// OpenExistingOnly keeps a missing store from being created, and any failure to open or read a
    /// store simply adds nothing from it.
    /// </summary>
    private static void LoadStore(
        List<X509Certificate2> target,
        StoreName name,
        StoreLocation location)
    {
        try
        {
            using var store = new X509Store(name, location, OpenFlags.OpenExistingOnly);
            foreach (var cert in store.Certificates)
                target.Add(cert);
        }
        catch (Exception)
        {
            // Store not accessible — skip silently
        }
    }

    public static IReadOnlyList<X509Certificate2> LoadPersonalCerts()
    {
        var certs = new List<X509Certificate2>();
        LoadStore(certs, StoreName.My, StoreLocation.CurrentUser);
        return certs.AsReadOnly();
    }
}
