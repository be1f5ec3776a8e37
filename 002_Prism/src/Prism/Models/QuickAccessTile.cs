/*
 * Observable quick-access tile model: init-only tag, title, description and glyph, plus a
 * toolkit-generated editing flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PRISM.Models;

public partial class QuickAccessTile : ObservableObject
{
    [ObservableProperty]
    [System.Text.Json.Serialization.JsonIgnore]
    private bool _isEditingMode;

    public string Tag { get; init; } = "";

    public string Title { get; init; } = "";

    public string Description { get; init; } = "";

    public string Glyph { get; init; } = "";
}
