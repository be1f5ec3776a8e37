using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BrimeMex;

/// <summary>
/// Runs a background frame loop from construction until StopAsync. The finish callback always runs
/// once when the loop ends.
/// </summary>
public sealed class SyncAnimator
{
    private readonly Func<double, CancellationToken, Task> write;
    private readonly Func<Task> finish;
    private readonly CancellationTokenSource stop = new();
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private int interval = 100;
    private long frames;
    private uint lastColor;

    public SyncSettings Settings { get; }
    public Task Completion { get; }
    public Exception? Error { get; private set; }
    public Exception? CleanupError { get; private set; }
    public bool Running => !Completion.IsCompleted;
    public long Frames => Interlocked.Read(ref frames);
    public uint LastColor => Volatile.Read(ref lastColor);
    public double FramesPerSecond => Frames / Math.Max(0.001, clock.Elapsed.TotalSeconds);
    /// <summary>
    /// Economy mode waits 167 ms per frame, about 6 fps, and normal mode waits 100 ms, 10 fps. The
    /// new value is picked up on the next tick.
    /// </summary>
    public void SetEconomy(bool value) => Volatile.Write(ref interval, value ? 167 : 100);

    /// <summary>
    /// The lambda reads its colours from a copy taken here, never from the caller's object, so an
    /// edit (even an invalid one) after construction cannot reach the running loop.
    /// </summary>
    public SyncAnimator(SyncSettings settings, Func<uint, CancellationToken, Task> write, Func<Task> finish, bool economy = false)
        : this(settings = settings.Copy(), (seconds, token) => write(settings.ColorAt(seconds), token), finish, economy, true)
    {
    }

    public SyncAnimator(SyncSettings settings, Func<double, CancellationToken, Task> write, Func<Task> finish, bool economy, bool spatialClock)
    {
        if (!settings.Valid) throw new ArgumentException("灯效设置无效。");
        // The loop works from a copy, so later edits to the caller's settings do not change a
        // running effect.
        Settings = settings.Copy();
        this.write = write;
        this.finish = finish;
        SetEconomy(economy);
        // The loop starts inside the constructor, so every field it reads has to be assigned
        // before this line.
        Completion = Task.Run(Run);
    }

    private async Task Run()
    {
        try
        {
            while (!stop.IsCancellationRequested)
            {
                // The colour is computed before the write, and LastColor is only updated after the
                // write succeeds.
                uint color = Settings.ColorAt(clock.Elapsed.TotalSeconds);
                await write(clock.Elapsed.TotalSeconds, stop.Token);
                Volatile.Write(ref lastColor, color);
                Interlocked.Increment(ref frames);
                // 按到期目标休眠，避免逐帧舍入造成的累计漂移。
                double elapsed = clock.Elapsed.TotalMilliseconds;
                int current = Volatile.Read(ref interval);
                // The delay snaps to the next multiple of the interval. At 250 ms elapsed with a
                // 100 ms interval, it waits 50 ms until 300.
                double nextTick = (Math.Floor(elapsed / current) + 1) * current;
                await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(1, nextTick - elapsed)), stop.Token);
            }
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
            // StopAsync 是用户取消：恢复始终在 finally 中执行。
        }
        catch (Exception exception)
        {
            Error = exception;
        }
        finally
        {
            try { await finish(); }
            catch (Exception exception)
            {
                CleanupError = exception;
                // A restore failure is wrapped around any loop error, so both stay visible through
                // Error.
                Error = new IOException("同步停止后的接口恢复未完成：" + exception.Message, Error ?? exception);
            }

            clock.Stop();
        }
    }

    public async Task StopAsync()
    {
        // Cancelling also interrupts the pending delay or write through the token, and then finish
        // runs in Run's finally block.
        stop.Cancel();
        await Completion;

        // 硬件已经停止；恢复失败必须作为当前结果向上传递。
        if (CleanupError != null)
            throw new IOException("接口恢复未完成：" + CleanupError.Message, CleanupError);
    }
}
