/*
 * Decides, from the modes, zones and color counts a controller reports, how far a lighting device
 * can be driven. It checks whether the device is in scope, which mode a write would use, whether
 * its zone layout is complete and whether synchronized updates are possible. The predicates build
 * on each other: InScope feeds DirectMode, which feeds ColorMode and CanSync. Badge, SyncReason,
 * Features and Report turn the same decisions into display text and an indented JSON report.
 * CompatibilityCatalog separately loads a family list from a JSON file beside the executable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrimeMex;

/// <summary>兼容边界以控制器声明为准；未声明支持的模式不猜写入格式。</summary>
public static class LightingCompatibility
{
    public const uint PerLed = 1u << 5;
    public const uint AutomaticSave = 1u << 9;

    public static bool InScope(RgbDevice d) => d.Type is 0 or 1 or 4;

    /// <summary>
    /// Picks the first mode named exactly "Direct" that has PerLed set and AutomaticSave clear. A
    /// Direct mode that saves automatically is skipped, so such controllers and out-of-scope
    /// devices yield null.
    /// </summary>
    public static RgbMode? DirectMode(RgbDevice d)
    {
        if (!InScope(d))
        {
            return null;
        }

        return d.Modes.FirstOrDefault(m => m.Name.Equals("Direct", StringComparison.Ordinal)
                                           && (m.Flags & PerLed) != 0
                                           && (m.Flags & AutomaticSave) == 0);
    }

    /// <summary>
    /// Falls back to a per-LED "Static" mode, which, unlike DirectMode, may carry AutomaticSave.
    /// </summary>
    public static RgbMode? ColorMode(RgbDevice d) => DirectMode(d)
                                                     ?? (InScope(d)
                                                         ? d.Modes.FirstOrDefault(m => m.Name.Equals("Static", StringComparison.Ordinal) && (m.Flags & PerLed) != 0)
                                                         : null);

    /// <summary>
    /// The layout is complete only when the zone counts add up to the color count. For example,
    /// zones of 8 and 12 need exactly 20 colors, and an empty color array fails even when zones
    /// exist.
    /// </summary>
    public static bool HasLayout(RgbDevice d) => d.Colors.Length > 0 && d.Zones.Count > 0
                                                                      && d.Zones.Sum(z => z.Count) == d.Colors.Length;

    /// <summary>
    /// Board broadcast makes the layout irrelevant. Otherwise a zone with Count 0 but a Maximum
    /// above 0 still needs configuring, even when the totals match.
    /// </summary>
    public static bool NeedsLayout(RgbDevice d) => !d.SupportsBoardBroadcast
                                                   && (!HasLayout(d) || d.Zones.Any(z => z.Count == 0 && z.Maximum > 0));

    public static bool CanSync(RgbDevice d) => DirectMode(d) is not null
                                               && (d.SupportsBoardBroadcast || (HasLayout(d) && !NeedsLayout(d)));

    public static string SyncReason(RgbDevice d) => InScope(d)
        ? DirectMode(d) is null ? "控制器未提供可连续更新的 Direct 模式，支持范围以固定配色为准"
          : NeedsLayout(d) ? "请先在设备详情中配置 ARGB 接口灯珠数量"
          : "支持统一节拍；实际同步效果待实物确认"
        : "当前只控制主板与内存灯光";

    /// <summary>
    /// Devices with neither a usable color mode nor broadcast get "仅识别". The rest get "可同步", "待配置"
    /// or "固定配色", checked in that order.
    /// </summary>
    public static string Badge(RgbDevice d) => InScope(d) && (ColorMode(d) is not null || d.SupportsBoardBroadcast)
        ? CanSync(d) ? "可同步" : NeedsLayout(d) ? "待配置" : "固定配色" : "仅识别";

    public static string Features(RgbDevice d) => $"{Badge(d)} · {d.Zones.Count(z => z.Count > 0)} 个已配置区域 / {d.Colors.Length} 灯珠\n{SyncReason(d)}";

    public static string Report(IEnumerable<RgbDevice> devices, bool preview)
    {
        var version = typeof(LightingCompatibility).Assembly.GetName().Version?.ToString(3);
        var payload = new
        {
            application = $"PRISM {version}",
            engine = "OpenRGB 1.0 / 81bbe18",
            generatedUtc = DateTimeOffset.UtcNow,
            preview,
            disclaimer = "能力来自控制器描述；这份报告不代表实物验证，不证明写入已在灯上生效。",
            devices = devices.Select((d, i) => new
            {
                index = i + 1,
                d.Name,
                d.Vendor,
                d.Type,
                readiness = Badge(d),
                supportsColorProfile = ColorMode(d) is not null && HasLayout(d) || d.SupportsBoardBroadcast,
                canSync = CanSync(d),
                needsLayout = NeedsLayout(d),
                reason = SyncReason(d),
                modes = d.Modes.Select(m => new { m.Name, m.Flags }),
                zones = d.Zones.Select(z => new { z.Name, z.Minimum, z.Maximum, z.Count })
            })
        };
        return JsonSerializer.Serialize(payload, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }
}

public sealed class CompatibilityFamily
{
    public string Brand { get; set; } = "";
    public string Category { get; set; } = "";
    public string Note { get; set; } = "";
    public string[] Detectors { get; set; } = [];
}

public sealed class CompatibilityCatalog
{
    public string Version { get; set; } = "";
    public string Engine { get; set; } = "";
    public List<CompatibilityFamily> Families { get; set; } = [];

    /// <summary>
    /// Throws if the file is missing or cannot be parsed, and a JSON body of literal null becomes
    /// an IOException.
    /// </summary>
    public static CompatibilityCatalog Load()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "compatibility-catalog.json");
        return JsonSerializer.Deserialize<CompatibilityCatalog>(File.ReadAllText(file))
               ?? throw new IOException("兼容目录为空。");
    }
}
