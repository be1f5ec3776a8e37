/*
 * Completes a pending certificate request. The dialog shows the request text and common name, and
 * lets the user pick the signed certificate file. On the primary button it updates the matching
 * inventory entry and passes the certificate path to the chain builder view. The primary button
 * stays disabled until a file is picked. The vault option appears only when the caller reports a
 * vault and supplies a key path, and the key is copied only if the vault is also unlocked when the
 * entry is resolved.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using PRISM.Models;
using PRISM.Services;
using Windows.Storage.Pickers;
using Windows.Storage;

namespace PRISM.Views;

public sealed partial class PendingCertDialog : ContentDialog
{
    /// <summary>
    /// Id used in ResolveSignedCert to find the inventory record that gets updated.
    /// </summary>
    private readonly Guid _entryId;
    private readonly string _csrText;
    private readonly string? _keyPath;
    /// <summary>
    /// Set only by BrowseCert_Click and null until a file is chosen.
    /// </summary>
    private string? _certPath;

    public PendingCertDialog(Guid entryId, string csrText, string commonName,
                             string? keyPath, bool vaultAvailable)
    {
        InitializeComponent();
        _entryId  = entryId;
        _csrText  = csrText;
        _keyPath  = keyPath;

        CnLabel.Text  = commonName;
        CsrTextBlock.Text = csrText;

        if (vaultAvailable && !string.IsNullOrEmpty(keyPath))
            VaultSection.Visibility = Visibility.Visible;

        // Enabled by BrowseCert_Click once a certificate path is recorded.
        IsPrimaryButtonEnabled = false;

        Loaded += (_, _) =>
        {
            // Auto-expand CSR section so user sees the content
            if (!string.IsNullOrEmpty(csrText))
                CsrExpander.IsExpanded = true;
        };
    }

    private async void BrowseCert_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        picker.FileTypeFilter.Add(".cer");
        picker.FileTypeFilter.Add(".crt");
        picker.FileTypeFilter.Add(".pem");
        // The desktop picker must be tied to the main window handle before it can be shown.
        WinRT.Interop.InitializeWithWindow.Initialize(
            picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));

        var file = await picker.PickSingleFileAsync();
        // Cancelling keeps any earlier choice and leaves the button state as it was.
        if (file is null) return;

        _certPath = file.Path;
        CertPathBox.Text = file.Name;
        IsPrimaryButtonEnabled = true;
    }

    private void OnBuildClicked(ContentDialog sender, ContentDialogButtonClickEventArgs e)
    {
        if (string.IsNullOrEmpty(_certPath)) return;

        // The checkbox counts only if the constructor made the vault section visible.
        bool useVault = VaultSection.Visibility == Visibility.Visible
                     && VaultBox.IsChecked == true;

        // Resolve entry in inventory first
        ResolveSignedCert(useVault);

        // Navigate to Chain Builder with the cert pre-loaded
        App.ViewModel.PendingCertForChainBuilder = _certPath;
        App.MainWindow.NavigateTo("chainbuilder");
    }

    private void ResolveSignedCert(bool useVault)
    {
        var entry = PRISM.Services.InventoryStore.Load()
                        .FirstOrDefault(e => e.Id == _entryId);
        // A missing entry means nothing is saved, but OnBuildClicked still opens the chain
        // builder.
        if (entry is null) return;

        // Store key in vault if requested
        if (useVault && _keyPath != null &&
            PRISM.Services.VaultService.Instance.IsUnlocked)
        {
            try
            {
                var vaultId = Guid.NewGuid();
                var keyBytes = File.ReadAllBytes(_keyPath);
                PRISM.Services.VaultService.Instance.StoreFile(keyBytes, vaultId, "privateKey");
                // The vault id is set on the entry only after StoreFile returns, so a failed store
                // leaves the entry's vault link unchanged.
                entry.VaultEntryId = vaultId;
            }
            catch
            {
                // Vault storage failed — key stays on disk only
            }
        }

        // Parse cert details from the signed cert
        try
        {
            var details = CertificateService.ParseCertDetailsFromFile(_certPath!);
            // Only the first parsed certificate is copied, so a file holding several certificates
            // fills the entry from whichever one the parser lists first.
            if (details.Count > 0)
            {
                var d = details[0];
                entry.IssuerCN         = d.IssuerCN;
                entry.Subject          = d.Subject;
                entry.Issuer           = d.Issuer;
                entry.ValidFrom        = d.ValidFrom;
                entry.ValidUntil       = d.ValidUntil;
                entry.SANs             = d.SANs.ToList();
                entry.KeyAlgorithm     = d.KeyAlgorithm;
                entry.KeySize          = d.KeySize;
                entry.SignatureAlgorithm = d.SignatureAlgorithm;
                entry.SerialNumber     = d.SerialNumber;
                entry.IsSelfSigned     = d.IsSelfSigned;
                entry.IsCA             = d.IsCA;
            }
        }
        catch
        {
            // Cert parse failed — entry will show no cert details
        }

        // These run even when parsing failed, so the entry always leaves the pending state once a
        // file was picked.
        entry.SignedCertFilePath = _certPath;
        entry.IsPending          = false;
        PRISM.Services.InventoryStore.UpdateEntry(entry);
    }
}
