/*
 * Turns a certificate file or a password-protected PFX/P12 file into an ordered list of PEM
 * entries, each labelled server, intermediate or root, for a view to display. Both load methods
 * first reset the shared flags and then run loading, chain sorting and classification on a worker
 * thread. After that they fill Certs and set the flags from which ShowPicker, ShowResults and
 * ShowPfxPassword are computed. Reset returns every flag to the picker state, but it leaves
 * IsLoading as it is.
 */
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using PRISM.Services;

namespace PRISM.ViewModels;

public sealed partial class ChainExtractorViewModel : ObservableObject
{
	public ObservableCollection<ExtractedCertItem> Certs { get; } = [];

	/// <summary>
	/// Changing this flag raises change notifications for the three computed visibility properties,
	/// so the view switches panels without extra calls.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ShowPicker))]
	[NotifyPropertyChangedFor(nameof(ShowResults))]
	[NotifyPropertyChangedFor(nameof(ShowPfxPassword))]
	private bool _isLoading;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ShowPicker))]
	private string _errorMessage = string.Empty;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ShowPicker))]
	private bool _hasError;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ShowPicker))]
	[NotifyPropertyChangedFor(nameof(ShowResults))]
	[NotifyPropertyChangedFor(nameof(ShowPfxPassword))]
	private bool _hasResults;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ShowPicker))]
	[NotifyPropertyChangedFor(nameof(ShowPfxPassword))]
	private bool _isPfxPending;

	[ObservableProperty]
	private string _pfxPassword = string.Empty;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(PfxFileName))]
	private string? _pfxFilePath;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HasPfxError))]
	private string _pfxErrorMessage = string.Empty;

	/// <summary>
	/// The picker shows only when no other state is active, so any error or pending password hides
	/// it.
	/// </summary>
	public bool ShowPicker => !HasResults && !IsLoading && !HasError && !IsPfxPending;
	public bool ShowResults => HasResults && !IsLoading;
	public bool ShowPfxPassword => IsPfxPending && !HasResults && !IsLoading;
	public bool HasPfxError => !string.IsNullOrEmpty(PfxErrorMessage);
	public string PfxFileName => PfxFilePath is null ? string.Empty : System.IO.Path.GetFileName(PfxFilePath);

	public async Task LoadFileAsync(string path)
	{
		Certs.Clear();
		HasError = false;
		HasResults = false;
		ErrorMessage = string.Empty;
		IsLoading = true;

		try
		{
			// Loading and parsing run off the calling thread. Certs is filled only after the
			// await, where the view can observe the collection.
			IReadOnlyList<ExtractedCertItem> items = await Task.Run(() =>
			{
				IReadOnlyList<X509Certificate2> certs = CertificateService.LoadCertificatesFromFile(path);
				IReadOnlyList<X509Certificate2> sorted = CertificateService.SortChain(certs);
				return Classify(sorted);
			});

			foreach (ExtractedCertItem item in items)
				Certs.Add(item);

			// A file that holds no certificates leaves HasResults false without an error, so the
			// picker appears again.
			HasResults = Certs.Count > 0;
		}
		catch (Exception ex)
		{
			HasError = true;
			ErrorMessage = ex.Message;
		}
		finally
		{
			IsLoading = false;
		}
	}

	/// <summary>
	/// This method clears IsPfxPending on success or on a general failure, but it never sets it to
	/// true.
	/// </summary>
	public async Task LoadPfxFileAsync(string path, string password)
	{
		Certs.Clear();
		HasError = false;
		HasResults = false;
		ErrorMessage = string.Empty;
		PfxErrorMessage = string.Empty;
		IsLoading = true;

		try
		{
			IReadOnlyList<ExtractedCertItem> items = await Task.Run(() =>
			{
				IReadOnlyList<X509Certificate2> certs = CertificateService.LoadCertificatesFromPfx(path, password);
				IReadOnlyList<X509Certificate2> sorted = CertificateService.SortChain(certs);
				return Classify(sorted);
			});

			foreach (ExtractedCertItem item in items)
				Certs.Add(item);

			HasResults = Certs.Count > 0;
			IsPfxPending = false;
			PfxPassword = string.Empty;
			PfxFilePath = null;
		}
		catch (CryptographicException)
		{
			PfxErrorMessage = "Incorrect password — could not decrypt the PFX/P12 file.";
		}
		catch (Exception ex)
		{
			HasError = true;
			ErrorMessage = ex.Message;
			IsPfxPending = false;
		}
		finally
		{
			IsLoading = false;
		}
	}

	public void Reset()
	{
		Certs.Clear();
		HasError = false;
		HasResults = false;
		ErrorMessage = string.Empty;
		IsPfxPending = false;
		PfxPassword = string.Empty;
		PfxFilePath = null;
		PfxErrorMessage = string.Empty;
	}

	/// <summary>
	/// The role comes from position and self-signing. For example, the sorted input [leaf, A, B,
	/// root] yields SERVER, Intermediate CA 1, Intermediate CA 2, ROOT CA.
	/// </summary>
	private static IReadOnlyList<ExtractedCertItem> Classify(IReadOnlyList<X509Certificate2> sorted)
	{
		List<ExtractedCertItem> items = [];
		int interIdx = 0;

		for (int i = 0; i < sorted.Count; i++)
		{
			X509Certificate2 cert = sorted[i];
			// Self-signing is judged only by an ordinal case-insensitive comparison of the subject
			// and issuer strings; no signature is checked.
			bool isSelfSigned = string.Equals(cert.Subject, cert.Issuer, StringComparison.OrdinalIgnoreCase);

			string role;
			string badge;

			// The first entry is always labelled as the server, even when it is self-signed.
			if (i == 0)
			{
				role = "Server Certificate";
				badge = "SERVER";
			}
			else if (isSelfSigned)
			{
				role = "Root CA";
				badge = "ROOT CA";
			}
			else
			{
				interIdx++;
				role = $"Intermediate CA {interIdx}";
				badge = "INTERMEDIATE";
			}

			string cn = GetCN(cert.Subject);
			string filename = BuildFilename(cert.Subject, role, interIdx);
			string pem = ToPem(cert);

			// GetCN returns the whole DN when no CN exists, so the fallback to cert.Subject
			// applies only when the CN value is blank.
			items.Add(new ExtractedCertItem
			{
				Role = role,
				Badge = badge,
				Subject = string.IsNullOrWhiteSpace(cn) ? cert.Subject : cn,
				PemData = pem,
				SuggestedFilename = filename,
			});
		}

		return items.AsReadOnly();
	}

	private static string BuildFilename(string dn, string role, int interIdx)
	{
		// For example, CN=*.example.com becomes wildcard.example.com, which then gives
		// wildcard.example.com_server.pem.
		string cn = GetCN(dn).Replace(" ", "_").Replace("/", "_").Replace("*", "wildcard");
		cn = new string(cn.Where(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.').ToArray());

		return role switch
		{
			"Server Certificate" => $"{cn}_server.pem",
			"Root CA" => $"{cn}_root.pem",
			_ => $"{cn}_intermediate{interIdx}.pem",
		};
	}

	private static string GetCN(string dn)
	{
		// The DN is split on every comma, and the first CN= part wins.
		foreach (string part in dn.Split(','))
		{
			string trimmed = part.Trim();
			if (trimmed.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
				return trimmed[3..];
		}
		return dn;
	}

	private static string ToPem(X509Certificate2 cert)
	{
		StringBuilder sb = new();
		// InsertLineBreaks wraps the Base64 text every 76 characters.
		string b64 = Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks);
		sb.AppendLine("-----BEGIN CERTIFICATE-----");
		sb.AppendLine(b64);
		sb.AppendLine("-----END CERTIFICATE-----");
		return sb.ToString();
	}
}
