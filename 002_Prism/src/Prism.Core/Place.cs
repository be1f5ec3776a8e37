namespace Prism.Core;

/// <summary>An entry of the places and favourites lists.</summary>
public sealed record Place(string Title, string Path, string Glyph);
