namespace Prism.Core;

/// <summary>One breadcrumb button: its label and the location it opens.</summary>
public sealed record Crumb(string Label, Location Location);
