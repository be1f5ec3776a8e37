using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Prism.Core;

/// <summary>
/// The NTFS change journal of a volume (Windows; reading it needs administrator rights). The size
/// index saves each volume's position and, on the next start, asks which folders changed since.
/// Elsewhere, or when the journal was reset or has wrapped past the saved position, no journal is
/// available (null) and the saved sizes are measured again instead.
/// </summary>
public static class NtfsJournal
{
    private const uint QueryJournal = 0x000900f4, ReadJournal = 0x000900bb, QueryProperty = 0x002d1400;
    private const uint GenericRead = 0x80000000, ShareAll = 7, OpenExisting = 3, BackupSemantics = 0x02000000;
    private const int MaxFolders = 20000;

    /// <summary>Whether several readers speed up a scan: a fixed NTFS volume on a drive without seek penalty (SSD).</summary>
    public static bool SupportsParallelReads(string path)
    {
        if (!OperatingSystem.IsWindows()) return false;
        try
        {
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))!);
            if (drive.DriveType != DriveType.Fixed || drive.DriveFormat != "NTFS") return false;
            using var volume = CreateFile(@"\\.\" + drive.Name.TrimEnd('\\'), 0, ShareAll, 0, OpenExisting, 0, 0);
            if (volume.IsInvalid) return false;
            // STORAGE_PROPERTY_QUERY for StorageDeviceSeekPenaltyProperty (7); the answer's
            // IncursSeekPenalty byte sits at offset 8.
            var query = new byte[12];
            BitConverter.TryWriteBytes(query, 7);
            var answer = new byte[12];
            return DeviceIoControl(volume, QueryProperty, query, query.Length, answer, answer.Length, out var returned, 0) && returned >= 9 && answer[8] == 0;
        }
        catch (Exception error) when (error is IOException or ArgumentException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>The journal's id and next position on a volume ("C:\"), or null without a journal.</summary>
    internal static (ulong Id, long Usn)? Position(string volume)
    {
        if (!OperatingSystem.IsWindows() || volume.Length == 0) return null;
        using var handle = OpenVolume(volume);
        return handle is not null && Query(handle) is { } data ? (data.Id, data.Next) : null;
    }

    /// <summary>The folders whose items changed since the saved position, or null when that can't be told.</summary>
    internal static HashSet<string>? ChangedFolders(string volume, ulong id, long usn, CancellationToken cancellation)
    {
        if (!OperatingSystem.IsWindows()) return null;
        using var handle = OpenVolume(volume);
        if (handle is null || Query(handle) is not { } data || data.Id != id || usn < data.First) return null;
        var parents = new HashSet<ulong>();
        var output = new byte[65536];
        // READ_USN_JOURNAL_DATA_V0: StartUsn, ReasonMask (all), ReturnOnlyOnClose, Timeout,
        // BytesToWaitFor, UsnJournalID.
        var input = new byte[40];
        BitConverter.TryWriteBytes(input.AsSpan(8), uint.MaxValue);
        BitConverter.TryWriteBytes(input.AsSpan(32), id);
        while (usn < data.Next)
        {
            cancellation.ThrowIfCancellationRequested();
            BitConverter.TryWriteBytes(input.AsSpan(0), usn);
            if (!DeviceIoControl(handle, ReadJournal, input, input.Length, output, output.Length, out var returned, 0)) return null;
            if (returned <= 8) break;
            usn = BitConverter.ToInt64(output, 0);
            // USN_RECORD_V2: RecordLength at 0, ParentFileReferenceNumber at 16.
            for (var offset = 8; offset + 60 <= returned;)
            {
                var length = BitConverter.ToInt32(output, offset);
                if (length <= 0) break;
                parents.Add(BitConverter.ToUInt64(output, offset + 16));
                offset += length;
            }
            if (parents.Count > MaxFolders) return null;
        }
        using var root = CreateFile(volume, 0, ShareAll, 0, OpenExisting, BackupSemantics, 0);
        if (root.IsInvalid) return null;
        var folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var name = new char[32768];
        foreach (var parent in parents)
        {
            // FILE_ID_DESCRIPTOR: dwSize, Type 0 (FileIdType), then the 64-bit file id.
            var descriptor = new byte[24];
            BitConverter.TryWriteBytes(descriptor, 24);
            BitConverter.TryWriteBytes(descriptor.AsSpan(8), parent);
            using var folder = OpenFileById(root, descriptor, 0, ShareAll, 0, BackupSemantics);
            if (folder.IsInvalid) continue;
            var count = GetFinalPathNameByHandle(folder, name, name.Length, 0);
            if (count <= 0 || count >= name.Length) continue;
            var path = new string(name, 0, (int)count);
            folders.Add(path.StartsWith(@"\\?\", StringComparison.Ordinal) ? path[4..] : path);
        }
        return folders;
    }

    private static SafeFileHandle? OpenVolume(string volume)
    {
        var handle = CreateFile(@"\\.\" + volume.TrimEnd('\\', '/'), GenericRead, ShareAll, 0, OpenExisting, 0, 0);
        if (!handle.IsInvalid) return handle;
        handle.Dispose();
        return null;
    }

    /// <summary>USN_JOURNAL_DATA_V0: UsnJournalID, FirstUsn, NextUsn.</summary>
    private static (ulong Id, long First, long Next)? Query(SafeFileHandle volume)
    {
        var data = new byte[56];
        return DeviceIoControl(volume, QueryJournal, null, 0, data, data.Length, out var returned, 0) && returned >= 24
            ? (BitConverter.ToUInt64(data, 0), BitConverter.ToInt64(data, 8), BitConverter.ToInt64(data, 16)) : null;
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern SafeFileHandle CreateFile(string name, uint access, uint share, nint security, uint disposition, uint flags, nint template);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DeviceIoControl(SafeFileHandle device, uint code, byte[]? input, int inputSize, byte[] output, int outputSize, out int returned, nint overlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern SafeFileHandle OpenFileById(SafeFileHandle hint, byte[] descriptor, uint access, uint share, nint security, uint flags);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern uint GetFinalPathNameByHandle(SafeFileHandle file, char[] path, int length, uint flags);
}
