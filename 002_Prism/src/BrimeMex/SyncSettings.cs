using System;

namespace BrimeMex;

/// <summary>What the audio and screen effects follow: the sound's level from 0 to 1 and the screen's average colour as 0xRRGGBB.</summary>
public interface ISyncCapture
{
    double Level { get; }
    uint Color { get; }
}

public sealed partial class SyncSettings
{
    public string Effect { get; set; } = "breath";
    public double PeriodSeconds { get; set; } = 6;
    public int Brightness { get; set; } = 30;
    public string Primary { get; set; } = "#86DFFF";
    public string Secondary { get; set; } = "#C29CFF";
    /// <summary>The running capture of an audio or screen effect; not saved, and carried by Copy into the animator's copies.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public ISyncCapture? Capture { get; set; }

    public SyncSettings Copy() => new()
    {
        Effect = Effect,
        PeriodSeconds = PeriodSeconds,
        Brightness = Brightness,
        Primary = Primary,
        Secondary = Secondary,
        Capture = Capture
    };

    public string Name => Effect switch
    {
        "blend" => "双色渐变", "spectrum" => "色彩循环", "wave" => "双色波浪",
        "chase" => "单色追逐", "ring" => "环形渐变", "audio" => "音量律动",
        "screen" => "屏幕取色", _ => "同步呼吸"
    };

    private static uint? Parse(string value) =>
        value?.Length == 7 && value[0] == '#' && uint.TryParse(value.AsSpan(1), System.Globalization.NumberStyles.HexNumber, null, out var color)
            ? color
            : null;
    public bool Spatial => Effect is "wave" or "chase" or "ring";

    public uint ColorAt(double seconds, int index = 0, int count = 1)
    {
        if (!Valid) throw new ArgumentException("请检查灯效、颜色、周期和亮度。");
        // Spatial effects shift the phase by index/count, so with count 4 each light trails the
        // previous one by a quarter period. A count of zero is treated as one.
        double phase = (seconds / PeriodSeconds - (Spatial ? index / (double)Math.Max(1, count) : 0)) % 1;
        // The % operator in C# keeps the sign of the dividend, so a negative phase such as -0.25
        // has to wrap to 0.75.
        if (phase < 0) phase++;
        // This is a raised cosine that runs from 0 at phase 0 to 1 at phase 0.5 and back to 0, so
        // loops have no visible seam.
        double breath = (1 - Math.Cos(phase * Math.PI * 2)) / 2;
        uint cold = Parse(Primary)!.Value;
        uint warm = Parse(Secondary)!.Value;
        double red = (cold >> 16) & 255, green = (cold >> 8) & 255, blue = cold & 255;
        double scale = Brightness / 100.0;
        // Breathing never reaches full black. At 30% brightness the scale moves between 0.012 and
        // 0.3.
        if (Effect == "breath") scale *= .04 + .96 * breath;
        else if (Effect is "blend" or "wave" or "ring")
        {
            red = red * (1 - breath) + ((warm >> 16) & 255) * breath;
            green = green * (1 - breath) + ((warm >> 8) & 255) * breath;
            blue = blue * (1 - breath) + (warm & 255) * breath;
        }
        // Without a capture the audio effect keeps its full brightness and the screen effect the primary colour.
        else if (Effect == "audio") scale *= Math.Clamp(Capture?.Level ?? 1, 0, 1);
        else if (Effect == "screen")
        {
            uint seen = Capture?.Color ?? cold;
            red = (seen >> 16) & 255; green = (seen >> 8) & 255; blue = seen & 255;
        }
        else if (Effect == "chase") scale *= Math.Pow(Math.Max(0, 1 - phase / .22), 2);
        else
        {
            double hue = phase * 6;
            // This ramp rises and falls inside each 60° sextant. At hue 1.5 the value is 0.5.
            double wave = 1 - Math.Abs(hue % 2 - 1);
            var (rh, gh, bh) = hue switch
            {
                < 1 => (1.0, wave, 0.0),
                < 2 => (wave, 1.0, 0.0),
                < 3 => (0.0, 1.0, wave),
                < 4 => (0.0, wave, 1.0),
                < 5 => (wave, 0.0, 1.0),
                _ => (1.0, 0.0, wave)
            };
            // 色相不能伸到接近黑色；0.15 是无极灯的饱和偏移，不是混色微缩放。
            red = 255 * (.15 + .85 * rh);
            green = 255 * (.15 + .85 * gh);
            blue = 255 * (.15 + .85 * bh);
        }
        // Red goes in the low byte and blue in bits 16–23. That order is the reverse of the parsed
        // #RRGGBB input.
        return (uint)Math.Round(red * scale) | ((uint)Math.Round(green * scale) << 8) | ((uint)Math.Round(blue * scale) << 16);
    }
}
