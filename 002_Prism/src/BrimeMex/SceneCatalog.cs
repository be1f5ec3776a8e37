using System.Globalization;
using System.Windows.Media;

namespace BrimeMex;

public sealed partial class SceneState
{
    /// <summary>The packed colour a target gets from this draft: its own colour (or the primary) at the draft's brightness.</summary>
    public uint this[string key] => SceneCatalog.Pack(Colors.GetValueOrDefault(key, Primary), Brightness);
}

public sealed record ScenePalette(string Label, string Primary, string Secondary);

/// <summary>A built-in scene: its default brightness, what it is for, and its palettes (the first is the default).</summary>
public sealed record LightingScene(string Id, string Name, int Brightness, string Intent, ScenePalette[] Palettes);

/// <summary>The built-in scenes and the #RRGGBB colour helpers the editor and the wire share.</summary>
public static class SceneCatalog
{
    public static readonly LightingScene[] All =
    [
        new("focus", "专注", 60, "柔和白光，长时间办公不刺眼",
            [new("柔白", "#F4F1EA", "#DCE8F2"), new("暖白", "#FFE9CC", "#F4F1EA"), new("冷白", "#E6F2FF", "#CFE3F5")]),
        new("night", "夜间", 20, "低亮暖光，夜里不打扰",
            [new("琥珀", "#FFB067", "#FF8A5C"), new("烛光", "#FFC58A", "#E8946A"), new("月白", "#F0D9B5", "#C9B79C")]),
        new("fresh", "清爽", 50, "冰蓝银白，清凉干净",
            [new("冰蓝", "#86DFFF", "#E8F4FF"), new("薄荷", "#9AE6C4", "#DFF7EE"), new("银白", "#D9E6F2", "#A7C8E8")]),
        new("aurora", "极光", 70, "蓝紫渐变，游戏与影音",
            [new("蓝紫", "#6C8CFF", "#C29CFF"), new("霓虹", "#5EE1FF", "#B46CFF"), new("星夜", "#4A6CFF", "#8E5CFF")]),
    ];

    /// <summary>An unknown id gives the first scene.</summary>
    public static LightingScene Get(string? id) => All.FirstOrDefault(s => s.Id == id) ?? All[0];

    public static bool TryColor(string? text, out Color color)
    {
        color = Colors.Black;
        string value = (text ?? "").Trim().TrimStart('#');
        if (value.Length != 6 || !uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgb)) return false;
        color = System.Windows.Media.Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        return true;
    }

    /// <summary>Invalid text shows as black.</summary>
    public static Color Color(string? hex) => TryColor(hex, out var color) ? color : Colors.Black;

    public static string Hex(Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>The colour at a brightness of 0–100, packed for the wire: red in the low byte, then green, then blue.</summary>
    public static uint Pack(string hex, int brightness)
    {
        var color = Color(hex);
        double scale = Math.Clamp(brightness, 0, 100) / 100d;
        return (uint)Math.Round(color.R * scale) | (uint)Math.Round(color.G * scale) << 8 | (uint)Math.Round(color.B * scale) << 16;
    }

    /// <summary>The same hue with about two thirds of its chroma.</summary>
    public static string SoftenColor(string hex)
    {
        var (l, c, h) = PaletteEngine.ToLch(Color(hex));
        return PaletteEngine.FromLch(l, c * .65, h);
    }

    /// <summary>Brings a loaded or imported draft back into range: known scene and variation, brightness 0–100, valid colours only.</summary>
    public static void Normalize(SceneState state)
    {
        var scene = Get(state.Scene);
        state.Scene = scene.Id;
        if (state.Variation < 0 || state.Variation >= scene.Palettes.Length) state.Variation = 0;
        state.Brightness = Math.Clamp(state.Brightness, 0, 100);
        if (!TryColor(state.Primary, out _)) state.Primary = scene.Palettes[state.Variation].Primary;
        if (!TryColor(state.Secondary, out _)) state.Secondary = scene.Palettes[state.Variation].Secondary;
        state.Colors ??= [];
        foreach (var key in state.Colors.Where(p => !TryColor(p.Value, out _)).Select(p => p.Key).ToArray()) state.Colors.Remove(key);
        state.Recommendation ??= "";
    }
}
