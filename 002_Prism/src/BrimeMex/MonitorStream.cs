/*
 * Checks fan-channel requests, turns a temperature and mode into a target duty, and limits how
 * fast that duty may fall. Validate returns null for an acceptable request or a user message for
 * the first rule broken. Duty forces 100 for a missing, non-finite, negative or 80-and-above
 * reading, then interpolates along the mode's curve. Smooth passes increases through at once but
 * lowers by at most 2 per second: previous 90, target 50, 5 seconds gives max(50, 80) = 80.
 * Equivalent compares Duty only in manual mode and Curve only in curve mode.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json;

namespace BrimeMex;

/// <summary>Safety policy for a temperature-controlled fan channel.</summary>
public static class FanPolicy {
    /// <summary>Returns whether two fan channel requests are semantically identical.</summary>
    public static bool Equivalent(FanRequest a, FanRequest b) =>
        b is not null &&
        a.Id == b.Id && a.Role == b.Role && a.Mode == b.Mode &&
        a.TemperatureSource == b.TemperatureSource &&
        a.Hysteresis == b.Hysteresis && a.FallSeconds == b.FallSeconds &&
        (a.Mode != "manual" || a.Duty == b.Duty) &&
        (a.Mode != "curve" || a.Curve.SequenceEqual(b.Curve));

    /// <summary>Validates a fan request before any hardware write.</summary>
    public static string? Validate(FanRequest request) {
        // Default mode returns before every other check, so its role, source and timing fields are
        // never validated.
        if (request.Mode == "default") return null;
        if (!request.RoleConfirmed) return "请按实际接线重新确认此通道用途；旧版用途标记不作为确认依据。";
        if (request.TemperatureSource is not ("cpu" or "gpu" or "max"))
            return "请选择 CPU、GPU 或两者较高温度。";
        if (!double.IsFinite(request.Hysteresis) || request.Hysteresis < 0 ||
            request.Hysteresis > 5 || !double.IsFinite(request.FallSeconds) ||
            request.FallSeconds < 10 || request.FallSeconds > 120)
            return "迟滞需为 0–5°C，降速时间需为 10–120 秒。";
        if (request.Role is not ("fan" or "pump")) return "请先确认此通道连接风扇还是水泵。";
        if (request.Mode is not ("quiet" or "balanced" or "cool" or "full" or "manual" or "curve"))
            return "不支持此风扇模式。";
        // Role and mode are already known to be valid here, so pumps are left with only full or
        // manual.
        if (request.Role == "pump" && request.Mode is not ("full" or "manual")) return "水泵仅提供原控制、全速或 80% 以上固定输出。";
        // The lower bound depends on role: 80 for a pump, 40 for a fan, so a fan at 35 is
        // rejected.
        if (request.Mode == "manual" &&
            (request.Duty < (request.Role == "pump" ? 80 : 40) || request.Duty > 100)) return "输出超出支持范围。";
        if (request.Mode == "curve") {
            if (request.Curve.Count is < 2 or > 8) return "曲线需要 2–8 个节点。";
            for (int i = 0; i < request.Curve.Count; i++) {
                var p = request.Curve[i];
                if (!double.IsFinite(p.Temperature) || !double.IsFinite(p.Duty) ||
                    p.Temperature is < 20 or > 90 || p.Duty is < 40 or > 100)
                    return "曲线节点必须在 20–90°C、40–100% 范围。";
                // Strictly rising temperatures keep Duty's interpolation divisor above zero, and
                // non-falling duties keep the output monotonic.
                if (i > 0 && (p.Temperature <= request.Curve[i - 1].Temperature ||
                    p.Duty < request.Curve[i - 1].Duty))
                    return "温度必须递增，转速不能随温度上升而降低。";
            }
            // Requiring 100 at or below 80°C matches Duty, which forces 100 from 80 upward.
            if (request.Curve[^1].Temperature > 80 || request.Curve[^1].Duty != 100)
                return "末节点必须在 80°C 或更低温度达到 100% 输出。";
        }
        return null;
    }

    /// <summary>Calculates the fail-safe target fan duty for the selected mode.</summary>
    public static double Duty(FanRequest request, double? temperature) {
        // The comparisons use lifted nullable operators, and the HasValue and finiteness checks
        // before them send null or NaN to 100.
        if (!temperature.HasValue || !double.IsFinite(temperature.Value) || temperature < 0 ||
            temperature >= 80) return 100;
        if (request.Mode == "full") return 100;
        if (request.Mode == "manual") return request.Duty;
        FanPoint[] curve = request.Mode switch {
            "quiet" => [new(35, 40), new(55, 50), new(70, 75), new(80, 100)],
            "cool" => [new(35, 65), new(55, 80), new(70, 95), new(80, 100)],
            "curve" => [.. request.Curve],
            _ => [new(35, 50), new(55, 65), new(70, 85), new(80, 100)]
        };
        // Readings at or below the first node hold its duty, so balanced at 30°C gives 50.
        if (temperature <= curve[0].Temperature) return curve[0].Duty;
        for (int i = 1; i < curve.Length; i++)
            if (temperature <= curve[i].Temperature) {
                var a = curve[i - 1]; var b = curve[i];
                // Linear interpolation between neighbours: balanced at 62.5°C gives 65 + 20 × 7.5
                // / 15 = 75.
                return a.Duty + (b.Duty - a.Duty) * (temperature.Value - a.Temperature) /
                    (b.Temperature - a.Temperature);
            }
        // Reached only above the last node, such as a custom curve ending at 75°C read at 78°C.
        return curve[^1].Duty;
    }

    /// <summary>Limits automatic decrease rate while allowing immediate increase.</summary>
    public static double Smooth(double previous, double target, double seconds) =>
        target >= previous ? target : Math.Max(target, previous - Math.Max(0, seconds) * 2);

    /// <summary>Returns the Chinese label for a validated fan mode.</summary>
    public static string ModeName(string mode) => mode switch {
        "quiet" => "安静", "balanced" => "均衡", "cool" => "强劲",
        "full" => "全速", "manual" => "固定输出", "curve" => "自定义曲线",
        _ => "原控制"
    };
}

static class MonitorJson {
    /// <summary>
    /// Shared options so JSON property names bind regardless of letter case.
    /// </summary>
    internal static readonly JsonSerializerOptions Options = new() {
        PropertyNameCaseInsensitive = true
    };
}
