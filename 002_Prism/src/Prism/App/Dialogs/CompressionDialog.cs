using System.IO;
using System.Windows;
using System.Windows.Controls;
using Prism.Core;

namespace Prism.App.Dialogs;

/// <summary>
/// Asks for the archive's name, format and folder. The chosen format is tried on the selection in
/// the background (a trial archive in the temp folder) and the accept button stays off until that
/// trial has given an estimate; a format that can't take the selection says why.
/// </summary>
public sealed class CompressionDialog : DialogWindow
{
    // Larger selections are not compressed twice just for the estimate.
    private const long TrialLimit = 256L * 1024 * 1024;
    private readonly string[] selected;
    private CancellationTokenSource? estimate;

    public TextBox ArchiveName { get; }
    public ComboBox FormatChoice { get; }
    public TextBox Destination { get; }
    public TextBlock EstimateText { get; }
    public new ArchiveChoice Choice => ArchiveFormats.Choices[Math.Max(0, FormatChoice.SelectedIndex)];

    public CompressionDialog(Window owner, string[] selected, string parent) : base(owner, "Compress", "Create archive")
    {
        this.selected = selected;
        var stem = selected.Length == 1 ? Path.GetFileNameWithoutExtension(Path.TrimEndingDirectorySeparator(selected[0])) : Path.GetFileName(Path.TrimEndingDirectorySeparator(parent));
        Note(selected.Length == 1 ? Path.GetFileName(Path.TrimEndingDirectorySeparator(selected[0])) : $"{selected.Length} items");
        ArchiveName = Input("Archive name", (stem.Length > 0 ? stem : "Archive") + ArchiveFormats.Choices[0].Extension, "Name");
        FormatChoice = base.Choice("Format", ArchiveFormats.Choices.Select(x => x.Label).ToArray(), 0, "Format");
        Destination = Input("Save in", parent, "Destination");
        BrowseButton("Choose folder…", () =>
        {
            var folder = new Microsoft.Win32.OpenFolderDialog { Title = "Save the archive in", InitialDirectory = Destination.Text };
            if (folder.ShowDialog(this) == true) Destination.Text = folder.FolderName;
        }, "Browse");
        EstimateText = Note("Estimating…");
        var previous = Choice;
        FormatChoice.SelectionChanged += (_, _) =>
        {
            // The old extension gives way to the new one, so "notes.zip" becomes "notes.tar.gz".
            var name = ArchiveName.Text.Trim();
            if (name.EndsWith(previous.Extension, StringComparison.OrdinalIgnoreCase)) name = name[..^previous.Extension.Length];
            ArchiveName.Text = name + Choice.Extension;
            previous = Choice;
            Estimate();
        };
        Loaded += (_, _) => Estimate();
        Closed += (_, _) => estimate?.Cancel();
    }

    private async void Estimate()
    {
        estimate?.Cancel();
        var cancellation = estimate = new CancellationTokenSource();
        AcceptButton.IsEnabled = false;
        EstimateText.Text = "Estimating…";
        var choice = Choice;
        try
        {
            var (input, output) = await Task.Run(() =>
            {
                long total = 0;
                foreach (var path in selected)
                    total += Directory.Exists(path)
                        ? new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length)
                        : new FileInfo(path).Length;
                if (total > TrialLimit)
                {
                    if (choice.SingleFile && (selected.Length != 1 || Directory.Exists(selected[0])))
                        throw new ArgumentException("GZip accepts one file. Choose ZIP, 7z or TAR for folders and several files.");
                    return (total, -1L);
                }
                var trial = Path.Combine(Path.GetTempPath(), "Prism-estimate-" + Guid.NewGuid().ToString("N") + choice.Extension);
                try
                {
                    new ArchiveService().Create(trial, selected, choice.Format, null, cancellation.Token);
                    return (total, new FileInfo(trial).Length);
                }
                finally { File.Delete(trial); }
            }, cancellation.Token);
            if (cancellation.IsCancellationRequested) return;
            EstimateText.Text = output < 0
                ? $"Estimated archive: up to {FileItem.FormatSize(input)} (too large to try first)"
                : $"Estimated archive: {FileItem.FormatSize(output)} from {FileItem.FormatSize(input)}";
            AcceptButton.IsEnabled = true;
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            if (!cancellation.IsCancellationRequested) EstimateText.Text = error.Message;
        }
    }
}
