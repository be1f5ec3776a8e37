/*
 * Walks the user through a fixed sequence of tutorial pages inside one content dialog, one page at
 * a time. The constructor builds one indicator dot per entry in Steps and renders step zero.
 * ShowStep then fills the icon, title, optional subtitle, description and optional tip from that
 * table and relabels the buttons. The primary and secondary handlers cancel the dialog's default
 * close so they can move _currentStep forward or back. Finishing on the last page or pressing the
 * close button stores a hasSeenTutorial setting.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using PRISM.Services;
using Windows.UI;

namespace PRISM.Views;

public sealed partial class TutorialDialog : ContentDialog
{
    /// <summary>
    /// Index into Steps of the page on screen; the button handlers keep it between 0 and
    /// Steps.Length - 1.
    /// </summary>
    private int _currentStep = 0;

    /// <summary>
    /// Array order is display order, and the array length sets both the number of dots and which
    /// index counts as last. A null Subtitle or Tip hides that area for the step.
    /// </summary>
    private static readonly TutorialStep[] Steps =
    [
        new("\uE8D9", "#FFFFFF", "Welcome to PRISM",
            "PKI Resource and Infrastructure Security Manager",
            "Build CSRs, assemble chains, generate PFX files, inspect certificates, track your inventory, and deploy — entirely on your Windows PC, with nothing leaving your machine.",
            null),

        new("\uE8B7", "#4FC3F7", "Set Your Working Directory",
            null,
            "Most tools require a working directory — the folder where PRISM saves all generated files. Click the folder button in the status card on the Home screen to set it before using any tool.",
            "Choose a dedicated folder like Documents\\Certificates to keep your PKI files organized."),

        new("\uE8A5", "#66BB6A", "CSR Generator",
            null,
            "Generate Certificate Signing Requests and private key pairs. Fill in your organization details, choose RSA or ECC, add Subject Alternative Names, and export a .csr + .key ready for a Certificate Authority to sign.",
            "Use RSA 2048+ for broad compatibility, or ECC P-256 for modern lightweight deployments."),

        new("\uE8D7", "#FFA726", "PFX Generator",
            null,
            "Bundle a signed certificate chain and private key into a single password-protected .pfx / .p12 file. Commonly used when deploying TLS certificates to web servers, load balancers, and network appliances.",
            "Use Advanced Options to control encryption algorithms and legacy compatibility settings."),

        new("\uE71C", "#4FC3F7", "Chain Builder",
            null,
            "Build complete certificate chains from any input file. Load a cert, P7B bundle, or private CA cert — PRISM auto-detects the type. Public CA certs build from the Windows store; private CA certs reveal manual Sub CA + Root CA pickers.",
            "P7B files and public CA certs build automatically. Private CA certs show additional file pickers for intermediates and root."),

        new("\uE8A4", "#26C6DA", "Crypt Walk",
            null,
            "Deep-inspect any certificate file. View subject, issuer, SANs, key usage, validity dates, and signature algorithm — all in a clean readable layout before using it in another tool.",
            "Use Crypt Walk to verify a certificate’s SAN entries match your domain before deploying."),

        new("\uE8D4", "#FFCA28", "Key Extractor",
            null,
            "Extract the private key from an existing PFX / P12 file. Provide the PFX and its password and PRISM exports the raw .key file to your working directory.",
            "The extracted key is unencrypted — store it securely and restrict file permissions after export."),

        new("\uE8F1", "#5C6BC0", "Certificate Inventory",
            null,
            "Import PEM, CER, CRT, DER, PFX, P12, or CSV files into a searchable library. Each entry shows subject, issuer, SANs, key details, and expiry status. Add custom tags and notes, filter by validity, sort by expiry, and export the full inventory as CSV. Expired and expiring certs are flagged automatically.",
            "Tag certs by environment (prod, staging, dev) or by service for quick filtering."),

        new("\uE774", "#66BB6A", "ClearPass",
            null,
            "Connect to an Aruba ClearPass server and audit certificate expiry across all registered services. Enter your server URL and API credentials to scan your full deployment.",
            "Requires a ClearPass API client with read access to the certificate services endpoint."),

        new("\uE930", "#26A69A", "You’re All Set!", null,
            "That covers all of PRISM’s tools. Start by setting your working directory, then explore from the sidebar. You can reopen this guide anytime from the Help page.",
            null),
    ];

    /// <summary>
    /// ColorHex must hold six hex digits after an optional '#', because ParseHexColor reads three
    /// fixed two-character pairs.
    /// </summary>
    private sealed record TutorialStep(
        string Glyph,
        string ColorHex,
        string Title,
        string? Subtitle,
        string Description,
        string? Tip);

    public TutorialDialog()
    {
        this.InitializeComponent();
        // The dots must exist before ShowStep(0), since ShowStep ends by calling UpdateDots, which
        // walks DotsPanel's children.
        InitializeDots();
        ShowStep(0);

        this.PrimaryButtonClick += OnPrimaryButtonClick;
        this.SecondaryButtonClick += OnSecondaryButtonClick;
        this.CloseButtonClick += OnCloseButtonClick;
    }

    private void ShowStep(int index)
    {
        var step = Steps[index];

        StepIcon.Glyph = step.Glyph;
        var color = ParseHexColor(step.ColorHex);
        StepIcon.Foreground = new SolidColorBrush(color);
        // The icon background reuses the step colour at alpha 31 of 255 (about 12%), so "#4FC3F7"
        // gives ARGB(31, 0x4F, 0xC3, 0xF7).
        IconBackground.Background = new SolidColorBrush(Color.FromArgb(31, color.R, color.G, color.B));

        TitleText.Text = step.Title;

        // Collapsed rather than just cleared, so a step without a subtitle takes no layout space;
        // the old text stays but is hidden.
        if (step.Subtitle is not null)
        {
            SubtitleText.Text = step.Subtitle;
            SubtitleText.Visibility = Visibility.Visible;
        }
        else
        {
            SubtitleText.Visibility = Visibility.Collapsed;
        }

        DescriptionText.Text = step.Description;

        if (step.Tip is not null)
        {
            TipText.Text = step.Tip;
            TipBox.Visibility = Visibility.Visible;
        }
        else
        {
            TipBox.Visibility = Visibility.Collapsed;
        }

        bool isFirst = index == 0;
        bool isLast = index == Steps.Length - 1;

        PrimaryButtonText = isLast ? "Get Started" : "Next →";
        // ContentDialog hides a button whose text is empty, so the first page shows no Previous
        // button.
        SecondaryButtonText = isFirst ? string.Empty : "Previous";

        UpdateDots(index);
    }

    private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancelling keeps the dialog open while advancing; on the last step the click is not
        // cancelled, so the dialog closes after MarkSeen.
        if (_currentStep < Steps.Length - 1)
        {
            args.Cancel = true;
            _currentStep++;
            ShowStep(_currentStep);
        }
        else
        {
            MarkSeen();
        }
    }

    private void OnSecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // On the first page nothing is cancelled, but the secondary button is hidden there by its
        // empty label.
        if (_currentStep > 0)
        {
            args.Cancel = true;
            _currentStep--;
            ShowStep(_currentStep);
        }
    }

    private void OnCloseButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Closing early also counts as having seen the tutorial.
        MarkSeen();
    }

    /// <summary>
    /// Stores the string "true", not a boolean, under the key "hasSeenTutorial".
    /// </summary>
    private static void MarkSeen() => AppSettings.Set("hasSeenTutorial", "true");

    private void InitializeDots()
    {
        for (int i = 0; i < Steps.Length; i++)
        {
            // Width is left for UpdateDots to set; height 6 with corner radius 3 rounds each dot
            // fully.
            var dot = new Border
            {
                Height = 6,
                CornerRadius = new CornerRadius(3),
            };
            DotsPanel.Children.Add(dot);
        }
    }

    private void UpdateDots(int active)
    {
        for (int i = 0; i < DotsPanel.Children.Count; i++)
        {
            // The type check skips any child that is not a Border.
            if (DotsPanel.Children[i] is Border dot)
            {
                bool isActive = i == active;
                // The active dot becomes a 22-wide opaque white pill, and the rest stay 6-wide
                // circles in white at alpha 51 (20%).
                dot.Width = isActive ? 22 : 6;
                dot.Background = new SolidColorBrush(
                    isActive
                        ? Color.FromArgb(255, 255, 255, 255)
                        : Color.FromArgb(51, 255, 255, 255));
            }
        }
    }

    private static Color ParseHexColor(string hex)
    {
        // For example "#FFA726" becomes "FFA726", giving R=0xFF=255, G=0xA7=167 and B=0x26=38 with
        // alpha fixed at 255. A shorter string makes Substring throw, and non-hex digits make
        // Convert.ToByte throw.
        hex = hex.TrimStart('#');
        return Color.FromArgb(
            255,
            Convert.ToByte(hex.Substring(0, 2), 16),
            Convert.ToByte(hex.Substring(2, 2), 16),
            Convert.ToByte(hex.Substring(4, 2), 16));
    }
}
