namespace Prism.Core;

/// <summary>
/// A catalog search: part of the name, an extension (with or without its dot), a size range in
/// bytes (inclusive), a last-write time (local) the entries must not be older than, the folder to
/// search under ("" for everywhere), and whether entries inside archives are included. Empty
/// fields don't filter.
/// </summary>
public sealed record SearchQuery(string Name, string Extension, long MinimumBytes, long MaximumBytes, DateTime? ModifiedAfter, string Root, bool IncludeArchives);
