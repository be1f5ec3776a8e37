/*
 * Holds pure checks for fan control: validating a linked fan group, counting PWM samples to prove
 * or undo control of one fan, and choosing the message that explains why a fan cannot be taken
 * over.
 */
namespace BrimeMex;

/// <summary>Pure safety policy for a bounded, named fan-linkage group.</summary>
public static class FanGroupPolicy
{
    /// <summary>
    /// Checks run in a fixed order and the first failure's message is returned: count of 1–7,
    /// distinct ids, all roles "fan", then one shared preset out of the four. After these pass, the
    /// first non-null result of the per-fan check is returned. A null result means the whole group
    /// passed.
    /// </summary>
    public static string? Validate(IReadOnlyList<FanRequest>? fans) =>
        fans == null||fans.Count is <1 or >7
            ?"请选择 1–7 路已确认的风扇。"
            :fans.Select(f=>f.Id).Distinct(StringComparer.Ordinal).Count()!=fans.Count
                ?"联动通道不能重复。"
                :fans.Any(f=>f.Role!="fan")
                    ?"联动组仅接收已确认的风扇；水泵和未知通道不加入。"
                    :fans[0].Mode is not ("quiet" or "balanced" or "cool" or "full")||fans.Any(f=>f.Mode!=fans[0].Mode)
                        ?"组内风扇必须使用同一个散热预设。"
                        :fans.Select(FanPolicy.Validate).FirstOrDefault(error=>error!=null);
}

/// <summary>Independent PWM proof and stalled-fan recovery state.</summary>
public sealed class FanVerification(float baselineRpm)
{
    public float BaselineRpm{get;}=baselineRpm;
    public int MatchingSamples{get;private set;}
    public int FailedSamples{get;private set;}
    public bool Verified=>MatchingSamples>=2;
    public bool Confirms(float? pwm,double target)=>Verified&&pwm is {} value&&float.IsFinite(value)&&Math.Abs(value-target)<4;
    public bool MustRestore=>FailedSamples>=4;
    /// <summary>
    /// A reading counts as a match when it is finite and within 4 of the expected value. A match
    /// adds to MatchingSamples and clears failures; a miss, null or NaN clears matches and adds a
    /// failure. For example, readings of 50 and then 52 against 50 verify the fan, while four
    /// misses in a row set MustRestore.
    /// </summary>
    public void Observe(float? pwm,double expected)
    {
        if(pwm is {} value&&float.IsFinite(value)&&Math.Abs(value-expected)<4)
        {MatchingSamples++;FailedSamples=0;return;}
        MatchingSamples=0;
        FailedSamples++;
    }
}

/// <summary>Presentation policy shared by the sensor display and fan pane.</summary>
public static class FanAvailability
{
    /// <summary>
    /// The checks go in priority order, so stale data hides every other cause. A null or zero RPM
    /// blocks takeover, and an empty string means the fan may be controlled.
    /// </summary>
    public static string BlockReason(HardwareSnapshot snapshot,FanState fan,bool stale,bool valid)=>
        stale ?"监控数据已过期，等待重新连接"
        : !snapshot.CanSetFans ?"此主板控制器暂不支持写入"
        : snapshot.OtherFanService ?"奥创风扇服务占用中；卸载完成后按提示重启"
        : fan.Rpm is not >0f ?"此通道没有有效转速，不能接管"
        : valid ?""
        : "请先确认用途并修正曲线";
}
