namespace Prism.Core;

/// <summary>
/// Where and how to extract: the destination folder, the conflict policy, and the limits on the
/// total unpacked bytes and the number of entries; going past a limit stops the extraction.
/// </summary>
public sealed record ExtractionOptions(string Destination, ConflictPolicy Policy, long MaxBytes, int MaxEntries);

/// <summary>Files written and skipped, and the folder they went to.</summary>
public sealed record ExtractionResult(int Written, int Skipped, string Destination);
