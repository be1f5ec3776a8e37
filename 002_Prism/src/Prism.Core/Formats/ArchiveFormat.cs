namespace Prism.Formats;

/// <summary>The container a listing was read from; Folder for a folder on disk.</summary>
public enum ArchiveFormat { Folder, Zip, Tar, TarGz, SevenZip, Rar, GZip }
