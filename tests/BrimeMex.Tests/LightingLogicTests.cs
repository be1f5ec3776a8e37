/*
 * Tests the lighting logic that runs without hardware: taking over and handing back the lighting
 * service, the draft undo history, the sync animator and its colour effects, saved preferences,
 * and per-device calibration. LightingOwnership works against ServiceDouble, which keeps a service
 * state in memory, and against a FileLightingBackupStore under a unique temp path, so each test
 * starts with no backup. CalibrationTests is a separate class that checks only how
 * DeviceCalibration maps colours and positions.
 */
using System.Text.Json;
using BrimeMex;

namespace BrimeMex.Tests;

public sealed class LightingLogicTests
{
    /// <summary>
    /// Holds one LightingServiceState and changes it as each service call asks. FailStop makes
    /// StopAsync fail with IOException, so a takeover can be broken midway.
    /// </summary>
    private sealed class ServiceDouble : ILightingService
    {
        /// <summary>
        /// The starting state that every restore is compared against.
        /// </summary>
        public LightingServiceState? State = new(2, true, true);
        public bool FailStop;
        public LightingServiceState? Inspect() => State;
        public Task SetStartupAsync(int startType, bool delayed) { State = State! with { StartType = startType, DelayedAutoStart = delayed }; return Task.CompletedTask; }
        public Task StopAsync() => FailStop ? Task.FromException(new IOException("stop failed")) : Set(false);
        public Task StartAsync() => Set(true);
        private Task Set(bool running) { State = State! with { Running = running }; return Task.CompletedTask; }
    }

    private static FileLightingBackupStore Store() => new(Path.Combine(Path.GetTempPath(), "brimemex-" + Guid.NewGuid().ToString("N"), "backup.json"));

    [Fact]
    public async Task Ownership_disables_the_service_keeps_it_after_commit_and_restores_the_original()
    {
        var service = new ServiceDouble(); var store = Store();
        var ownership = new LightingOwnership(service, store, _ => { });
        await ownership.AcquireAsync();
        // After AcquireAsync the double holds start type 4 with both flags false, so the takeover
        // both changed the startup setting and stopped the service.
        Assert.Equal(new LightingServiceState(4, false, false), service.State);
        // Once committed, ending the session keeps the takeover in place.
        ownership.Commit();
        await ownership.EndSessionAsync();
        Assert.Equal(4, service.State!.StartType);
        // A second owner acquires with the same store. The restore below still brings back (2,
        // true, true), so the already-changed state did not replace the first backup.
        await new LightingOwnership(service, store, _ => { }).AcquireAsync();
        // With the service running again, AssertExclusive reports a conflict. RestoreAsync then
        // returns the original state and leaves the store empty.
        service.State = service.State with { Running = true };
        Assert.Throws<LightingConflictException>(ownership.AssertExclusive);
        await ownership.RestoreAsync();
        Assert.Equal(new LightingServiceState(2, true, true), service.State);
        Assert.Null(store.Read());
    }

    [Fact]
    public async Task A_failed_takeover_is_rolled_back_and_an_unconfirmed_one_ends_with_the_session()
    {
        var service = new ServiceDouble { FailStop = true }; var store = Store();
        // The stop fails inside AcquireAsync. The exception reaches the caller, and both the
        // service state and the backup end up where they began.
        await Assert.ThrowsAsync<IOException>(() => new LightingOwnership(service, store, _ => { }).AcquireAsync());
        Assert.Equal((new LightingServiceState(2, true, true), null), (service.State, store.Read()));
        service.FailStop = false;
        var ownership = new LightingOwnership(service, store, _ => { });
        await ownership.AcquireAsync();
        // Without Commit, the takeover stays provisional: NeedsRollback is set, and
        // EndSessionAsync restores the original and drops the backup.
        Assert.True(ownership.NeedsRollback);
        await ownership.EndSessionAsync();
        Assert.Equal(new LightingServiceState(2, true, true), service.State);
        Assert.False(ownership.HasBackup);
    }

    /// <summary>
    /// Snapshots differ only in Primary; each also carries the same one-entry map.
    /// </summary>
    private static DraftSnapshot Snapshot(string primary) => new(new SceneState { Primary = primary }, new() { ["a|0"] = true });

    [Fact]
    public void Undo_and_redo_walk_the_draft_history_and_a_new_edit_drops_redo()
    {
        var history = new DraftHistory();
        history.Record(Snapshot("#000001"));
        history.Record(Snapshot("#000002"));
        // With merge, the third snapshot replaces the second entry instead of adding one. So one
        // Undo reaches #000001, and Redo returns #000003.
        history.Record(Snapshot("#000003"), merge: true);
        Assert.Equal("#000001", history.Undo()!.Colors.Primary);
        Assert.Equal("#000003", history.Redo()!.Colors.Primary);
        history.Undo();
        // Recording after an Undo clears the redo side.
        history.Record(Snapshot("#000004"));
        Assert.False(history.CanRedo);
        Assert.Null(history.Redo());
    }

    [Fact]
    public async Task Sync_animator_writes_frames_from_the_effect_and_finishes_once()
    {
        var settings = new SyncSettings { Effect = "blend", PeriodSeconds = 2, Brightness = 100, Primary = "#FF0000", Secondary = "#0000FF" };
        var colors = new List<uint>(); int finished = 0;
        // The list is locked because the animator may call back off the test thread. The finish
        // callback must run exactly once by the time StopAsync completes.
        var animator = new SyncAnimator(settings, (color, _) => { lock (colors) colors.Add(color); return Task.CompletedTask; }, () => { finished++; return Task.CompletedTask; });
        while (animator.Frames < 3) await Task.Delay(20);
        await animator.StopAsync();
        Assert.Equal(1, finished);
        // A blend of pure red and pure blue never writes a frame with a green component.
        Assert.All(colors, c => Assert.Equal(0u, c & 0x00FF00));
        Assert.Equal(0x0000FFu, new SyncSettings { Effect = "blend", Primary = "#FF0000", Secondary = "#0000FF", Brightness = 100 }.ColorAt(0));
        // A zero period is refused in the constructor.
        Assert.Throws<ArgumentException>(() => new SyncAnimator(new SyncSettings { PeriodSeconds = 0 }, (_, _) => Task.CompletedTask, () => Task.CompletedTask));
    }

    private sealed record Captured(double Level, uint Color) : ISyncCapture;

    [Fact]
    public void Audio_level_scales_the_primary_and_the_screen_effect_sends_the_captured_colour()
    {
        // At level .5, 0xFF8000 becomes 0x80, 0x40 and 0x00. The expected 0x004080 holds them with
        // Primary's first pair in the low byte.
        Assert.Equal(0x004080u, new SyncSettings { Effect = "audio", Brightness = 100, Primary = "#FF8000", Capture = new Captured(.5, 0) }.Copy().ColorAt(0));
        // At brightness 50, the captured 0x204060 halves to 0x10, 0x20 and 0x30, again in reversed
        // byte order.
        Assert.Equal(0x302010u, new SyncSettings { Effect = "screen", Brightness = 50, Capture = new Captured(0, 0x204060) }.Copy().ColorAt(0));
    }

    [Fact]
    public void Preferences_round_trip_with_unset_window_bounds_and_a_newer_schema_is_not_supported()
    {
        // Named floating-point literals are allowed because unset window bounds are NaN, which
        // plain JSON numbers can't carry.
        var options = new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };
        var prefs = new Preferences { Skin = "minimal" };
        prefs.Favorites.Add(new SavedScene { Name = "夜", State = new SceneState { Scene = "night" }, Sync = new SyncSettings() });
        prefs.Rules.Add(new AutomationRule { Trigger = "time", Time = "22:30", Action = "off" });
        var loaded = JsonSerializer.Deserialize<Preferences>(JsonSerializer.Serialize(prefs, options), options)!;
        Assert.True(Preferences.Supported(loaded));
        Assert.True(double.IsNaN(loaded.WindowLeft));
        Assert.Equal(("minimal", "night", true), (loaded.Skin, loaded.Favorites[0].State.Scene, loaded.Rules[0].Valid));
        // Schema version 3 is reported as unsupported, and 25:00 is not a valid rule time.
        Assert.False(Preferences.Supported(new Preferences { SchemaVersion = 3 }));
        Assert.False(new AutomationRule { Trigger = "time", Time = "25:00" }.Valid);
    }
}

public sealed class CalibrationTests
{
    /// <summary>
    /// Each row gives gamma, three channel factors, a cap, an input colour and the expected result.
    /// In the second row the middle byte doubles (0x66 to 0xCC) and the low byte halves (153 * 0.5
    /// = 76.5, to 0x4C), so green acts on the low byte and blue on the middle one. The third row
    /// caps every byte at 0x40 and leaves 0x10 as it is. With gamma 2, a full 0xFF channel and zero
    /// channels stay unchanged.
    /// </summary>
    [Theory]
    [InlineData(1, 1, 1, 1, 255, 0x336699u, 0x336699u)]
    [InlineData(1, 0.5, 2, 1, 255, 0x336699u, 0x33CC4Cu)]
    [InlineData(1, 1, 1, 1, 0x40, 0xFF8010u, 0x404010u)]
    [InlineData(2, 1, 1, 1, 255, 0x0000FFu, 0x0000FFu)]
    public void Calibration_scales_each_wire_channel_and_caps_it(double gamma, double red, double green, double blue, int limit, uint color, uint expected) =>
        Assert.Equal(expected, new DeviceCalibration { Gamma = gamma, Red = red, Green = green, Blue = blue, Limit = limit }.Apply(color));

    [Fact]
    public void Calibration_places_the_effect_from_the_start_offset_and_reverses_it()
    {
        // With offset 1 on four LEDs, index i lands at (i - 1) mod 4, giving 3, 0, 1, 2. Reversed,
        // it lands at (1 - i) mod 4, giving 1, 0, 3, 2.
        Assert.Equal([3, 0, 1, 2], Enumerable.Range(0, 4).Select(i => new DeviceCalibration { Offset = 1 }.Position(i, 4)));
        Assert.Equal([1, 0, 3, 2], Enumerable.Range(0, 4).Select(i => new DeviceCalibration { Offset = 1, Reverse = true }.Position(i, 4)));
    }
}
