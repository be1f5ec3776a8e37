/*
 * Suggests a primary and secondary color pair by working in OKLCh. Suggest converts the draft
 * primary, bends its hue, chroma and lightness by seed, intent and scene, then offsets the hue for
 * the secondary color. ToLch maps an sRGB color to OKLCh. FromLch maps back and returns a hex
 * string, lowering chroma until the color fits the sRGB range.
 */
using System;
using System.Windows.Media;

namespace BrimeMex;

/// <summary>Deterministic OKLab/OKLCh color-harmony model for desktop and LED preview.</summary>
public static class PaletteEngine
{
    public sealed record Suggestion(string Primary, string Secondary, string Reason);

    public static Suggestion Suggest(SceneState draft, int seed, bool keepPrimary, bool symmetric, string intent = "balanced")
    {
        (double l, double c, double h) = ToLch(SceneCatalog.Color(draft.Primary));
        // For non-negative seeds seed % 7 is 0..6, giving offsets -24..24 in steps of 8 (seed 5
        // gives 16); negative seeds reach as low as -72.
        double hueStep = seed % 7 * 8 - 24;
        double targetHue = intent == "warm" ? 65 : intent == "cool" ? 235 : h + hueStep;
        // Chroma is cut to 62% for "soft" and 85% otherwise, then capped at .075 for focus or
        // night scenes and .150 for others; c = .2 with "soft" gives .124.
        double safeChroma = Math.Min(c * (intent == "soft" ? .62 : .85), draft.Scene is "focus" or "night" ? .075 : .150);
        // seed % 3 - 1 nudges lightness by -0.025, 0 or +0.025 before clamping into .65–.93.
        double primaryLightness = Math.Clamp(l + (seed % 3 - 1) * 0.025, .65, .93);
        string primary = keepPrimary ? draft.Primary : FromLch(primaryLightness, safeChroma, targetHue);
        // The primary is read back from its hex form so the secondary is derived from the
        // quantized color that is actually shown.
        var primaryLch = ToLch(SceneCatalog.Color(primary));
        double adjacent = draft.Scene switch { "focus" => 8, "night" => 16, "fresh" => -32, _ => 55 };
        // The hue may fall outside 0–360 after adding the offset; FromLch only takes its sine and
        // cosine, so no wrapping is needed.
        string secondary = FromLch(Math.Clamp(primaryLch.L + .025, .65, .95), primaryLch.C * .72, primaryLch.H + adjacent);
        return new Suggestion(primary, secondary, (keepPrimary ? "保留主色，" : "") + (intent == "soft" ? "降低饱和度" : intent == "warm" ? "偏暖搭配" : intent == "cool" ? "偏冷搭配" : "按场景生成协调辅色") + (symmetric ? " · 两根内存对称" : " · 内存双色") + " · 屏幕预览与 LED 色差需实物校准");
    }

    public static (double L, double C, double H) ToLch(Color color)
    {
        // Undoes the sRGB transfer curve to get linear light in 0..1.
        static double Linear(byte x) { double v = x / 255d; return v <= .04045 ? v / 12.92 : Math.Pow((v + .055) / 1.055, 2.4); }
        double r = Linear(color.R), g = Linear(color.G), b = Linear(color.B);
        double L = Math.Cbrt(.4122214708 * r + .5363325363 * g + .0514459929 * b);
        double M = Math.Cbrt(.2119034982 * r + .6806995451 * g + .1073969566 * b);
        double S = Math.Cbrt(.0883024619 * r + .2817188376 * g + .6299787005 * b);
        double l = .2104542553 * L + .793617785 * M - .0040720468 * S;
        double a = 1.9779984951 * L - 2.428592205 * M + .4505937099 * S;
        double bb = .0259040371 * L + .7827717662 * M - .808675766 * S;
        // Hue comes from Atan2, so it lies in -180..180 degrees rather than 0..360.
        return (l, Math.Sqrt(a * a + bb * bb), Math.Atan2(bb, a) * 180 / Math.PI);
    }

    public static string FromLch(double l, double c, double h)
    {
        byte Srgb(double x)
        {
            double v = x <= .0031308 ? 12.92 * x : 1.055 * Math.Pow(Math.Max(x, 0), 1 / 2.4) - .055;
            return (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);
        }
        double red = 0, green = 0, blue = 0;
        // Each pass that lands outside 0..1 shrinks chroma by 10%; after 40 passes the last result
        // is used and Srgb clamps it.
        for (int i = 0; i < 40; i++)
        {
            double a = c * Math.Cos(h * Math.PI / 180), b = c * Math.Sin(h * Math.PI / 180);
            double L = Math.Pow(l + .3963377774 * a + .2158037573 * b, 3);
            double M = Math.Pow(l - .1055613458 * a - .0638541728 * b, 3);
            double S = Math.Pow(l - .0894841775 * a - 1.2914855480 * b, 3);
            red = 4.0767416621 * L - 3.3077115913 * M + .2309699292 * S;
            green = -1.2684380046 * L + 2.6097574011 * M - .3413193965 * S;
            blue = -.0041960863 * L - .7034186147 * M + 1.7076147010 * S;
            if (red is >= 0 and <= 1 && green is >= 0 and <= 1 && blue is >= 0 and <= 1) break;
            c *= .9;
        }
        return SceneCatalog.Hex(Color.FromRgb(Srgb(red), Srgb(green), Srgb(blue)));
    }
}
