/*
 * Checks two behaviours. SyncAnimator must play from its own copy of the settings taken at
 * construction, so later edits by the caller, even an unparseable colour, change no frame.
 * HardwareWorker.RampDown must lower a value at a per-second rate that does not depend on the loop
 * delay.
 */
using System.Collections.Concurrent;

namespace BrimeMex.Tests;

/// <summary>Part 3's slips in the files these tests compile by path.</summary>
public class WindowSlipTests
{
    [Fact]
    public async Task SyncAnimatorKeepsPlayingItsOwnCopyAfterTheCallerEdits()
    {
        // Both colours are equal, so every blended frame should come out as one fixed value taken
        // from the original settings.
        var settings = new SyncSettings { Effect = "blend", Primary = "#FF0000", Secondary = "#FF0000", Brightness = 100, PeriodSeconds = 4 };
        var frames = new ConcurrentQueue<uint>();
        var animator = new SyncAnimator(settings, (color, _) => { frames.Enqueue(color); return Task.CompletedTask; }, () => Task.CompletedTask);
        settings.Primary = "#0000FF";
        settings.Secondary = "not a colour";
        // Lets the animator run for about 350 ms so that several frames are produced before it is
        // stopped.
        await Task.Delay(350);
        await animator.StopAsync();
        Assert.Null(animator.Error);
        Assert.NotEmpty(frames);
        Assert.All(frames, color => Assert.Equal(0x0000FFu, color));
    }

    [Fact]
    public void FanRampFallsPerSecondWhateverTheLoopDelay()
    {
        // FallSeconds 30: 60 % over 30 s is 2 % a second, in two half-second loops or one.
        Assert.Equal(98, HardwareWorker.RampDown(40, HardwareWorker.RampDown(40, 100, 30, 0.5), 30, 0.5), 6);
        Assert.Equal(98, HardwareWorker.RampDown(40, 100, 30, 1), 6);
        // A 60 s step would fall 120 at 2 % a second, so the result clamps at the target 40
        // instead of going below it.
        Assert.Equal(40, HardwareWorker.RampDown(40, 100, 30, 60));
        // When the current value 60 is below the target 90, the target is returned even with no
        // elapsed time, so only falls are ramped.
        Assert.Equal(90, HardwareWorker.RampDown(90, 60, 30, 0));
    }
}
