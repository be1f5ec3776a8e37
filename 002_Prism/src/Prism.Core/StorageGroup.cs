namespace Prism.Core;

/// <summary>The files of one extension under a folder: their total size and share of all files.</summary>
public sealed record StorageGroup(string Name, long Bytes, long Files, double Share)
{
    /// <summary>".JSON · 1.5 KB · 2 files · 12%"</summary>
    public string Summary => $"{Name} · {FileItem.FormatSize(Bytes)} · {Files:N0} {(Files == 1 ? "file" : "files")} · {Share:0%}";
}
