/*
 * Launches a copy of this executable as a monitor worker, with elevation requested when the
 * current process is not admin. It talks to the worker over a per-user, one-client named pipe
 * using newline-delimited JSON. A read loop stores each snapshot as Latest and in a bounded queue,
 * and a heartbeat loop sends a default command every two seconds. Both loops share one
 * cancellation source, and cancelling it makes Running false. One semaphore serializes sends and
 * another serializes requests, whose replies are found by polling Latest for a matching Id.
 * StopAsync asks the worker to stop, waits for it to exit and tears everything down, throwing when
 * the exit is unconfirmed or nonzero.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BrimeMex;

/// <summary>一对一命名管道。</summary>
internal sealed class MonitorConnection
{
    private NamedPipeServerStream? pipe;
    private StreamWriter? writer;
    private Process? process;
    private CancellationTokenSource? stop;
    private Task? loop;
    /// <summary>
    /// Serializes writes so heartbeats and commands never interleave within a line on the pipe.
    /// </summary>
    private readonly SemaphoreSlim sending = new(1, 1);
    /// <summary>
    /// Allows one outstanding request at a time, because replies are found only through Latest.
    /// </summary>
    private readonly SemaphoreSlim requests = new(1, 1);
    private Task? heartbeatLoop;
    /// <summary>
    /// Holds at most 32 recent snapshots; the read loop drops older ones.
    /// </summary>
    private readonly ConcurrentQueue<HardwareSnapshot> samples = new();

    internal HardwareSnapshot? Latest { get; private set; }
    /// <summary>
    /// Dequeues lazily as the caller enumerates, so a partly enumerated drain leaves the rest
    /// queued.
    /// </summary>
    internal System.Collections.Generic.IEnumerable<HardwareSnapshot> DrainSamples()
    {
        while (samples.TryDequeue(out var sample))
        {
            yield return sample;
        }
    }
    /// <summary>
    /// False before a connection is made, once the loops cancel, and after the pipe has been
    /// disposed.
    /// </summary>
    internal bool Running => pipe?.IsConnected == true && stop?.IsCancellationRequested == false;

    internal async Task StartAsync()
    {
        if (Running)
        {
            return;
        }

        // Tears down any half-finished previous session before a new pipe is created.
        await StopAsync();
        Latest = null;
        // A fresh random name per session, together with CurrentUserOnly, ties the pipe to this
        // launch and user.
        string pipeName = "BrimeMex-Monitor-" + Guid.NewGuid().ToString("N");
        var stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte,
            PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
        pipe = stream;
        try
        {
            // Shell execution is required for the "runas" verb; an empty verb starts the worker
            // without an elevation prompt.
            process = Process.Start(new ProcessStartInfo(Environment.ProcessPath!, "--monitor-worker " + pipeName)
            {
                UseShellExecute = true,
                Verb = Program.IsAdmin ? "" : "runas",
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = AppContext.BaseDirectory
            });

            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(25));
            // Gives up after 25 seconds if the worker never connects, for example when elevation
            // is declined, and the catch below then cleans up.
            await stream.WaitForConnectionAsync(timeout.Token);
            writer = new StreamWriter(stream, leaveOpen: true) { AutoFlush = true };
            var cancellation = new CancellationTokenSource();
            stop = cancellation;
            loop = Task.Run(async () =>
            {
                try
                {
                    using var reader = new StreamReader(stream, leaveOpen: true);
                    // Ends when cancellation is requested or when ReadLineAsync returns null at
                    // end of stream.
                    while (!cancellation.IsCancellationRequested && await reader.ReadLineAsync(cancellation.Token) is { } line)
                    {
                        // A line over two million characters ends the loop with an error status
                        // snapshot.
                        if (line.Length > 2_000_000)
                        {
                            throw new IOException("监控数据超过容量限制。");
                        }
                        // Latest is also the place where RequestAsync looks for a reply with its
                        // Id.
                        Latest = JsonSerializer.Deserialize<HardwareSnapshot>(line, MonitorJson.Options);
                        if (Latest is { } sample)
                        {
                            samples.Enqueue(sample);
                            // Keeps the queue at 32 items: after the 33rd enqueue, the oldest one
                            // is dropped.
                            while (samples.Count > 32)
                            {
                                samples.TryDequeue(out _);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception error)
                {
                    // Turns a failure into a status snapshot, so readers of Latest can see why
                    // monitoring stopped.
                    Latest = new HardwareSnapshot { Status = "监控连接中断：" + error.Message };
                }
                finally
                {
                    // Cancelling in finally makes Running false on every exit path, which also
                    // ends the heartbeat loop.
                    cancellation.Cancel();
                }
            });

            heartbeatLoop = Task.Run(async () =>
            {
                try
                {
                    using var heartbeat = new PeriodicTimer(TimeSpan.FromMilliseconds(2000));
                    while (await heartbeat.WaitForNextTickAsync(cancellation.Token))
                    {
                        // A write that fails or times out lands in the bare catch and cancels the
                        // shared source, ending the session.
                        await SendAsync(new HardwareCommand());
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch
                {
                    cancellation.Cancel();
                }
            });
        }
        catch
        {
            // Clearing pipe first makes Running false, so StopAsync skips sending the stop command
            // and only cleans up the process and loops.
            stream.Dispose();
            pipe = null;
            await StopAsync();
            throw;
        }
    }

    internal async Task SendAsync(HardwareCommand command)
    {
        await sending.WaitAsync();
        try
        {
            // Commands are dropped without error while disconnected; callers that need
            // confirmation use RequestAsync.
            if (!Running || writer is null)
            {
                return;
            }
            // Throws a TimeoutException if the write takes longer than three seconds.
            await writer.WriteLineAsync(JsonSerializer.Serialize(command)).WaitAsync(TimeSpan.FromSeconds(3));
        }
        finally
        {
            sending.Release();
        }
    }

    internal async Task<HardwareReply> RequestAsync(HardwareCommand command, TimeSpan? timeout = null)
    {
        await requests.WaitAsync();
        try
        {
            if (!Running)
            {
                throw new IOException("监控连接已断开，未发送调速指令。");
            }
            // A fresh Id per request lets the poll below ignore replies to earlier commands.
            command.Id = Guid.NewGuid().ToString("N");
            await SendAsync(command);
            var clock = Stopwatch.StartNew();
            // Polls every 50 ms, for 12 seconds by default, until Latest carries a reply with this
            // Id or the connection drops.
            while (clock.Elapsed < (timeout ?? TimeSpan.FromSeconds(12)))
            {
                if (Latest?.Reply is { } reply && reply.Id == command.Id)
                {
                    return reply;
                }
                if (!Running)
                {
                    throw new IOException("等待调速确认时连接中断，请重新连接并检查实际转速。");
                }
                await Task.Delay(50);
            }
            throw new IOException("未收到调速结果，不能确认指令生效；请检查回读后再操作。");
        }
        finally
        {
            requests.Release();
        }
    }

    internal async Task StopAsync()
    {
        int exitCode = 0;
        try
        {
            // A failed send is ignored, since the worker may already have gone.
            await SendAsync(new HardwareCommand { Action = "stop" });
        }
        catch
        { }

        if (process is not null)
        {
            try
            {
                // If the worker has not exited within 12 seconds, disposing the pipe breaks its
                // connection, and it gets 10 more seconds.
                await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(12));
            }
            catch (TimeoutException)
            {
                pipe?.Dispose();
                try
                {
                    await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(10));
                }
                catch (TimeoutException)
                {
                    throw new IOException("监控后台未能退出，尚不能确认风扇恢复；请检查 monitor.log。");
                }
            }
            // The exit code is read before the process is disposed, but a nonzero code is reported
            // only after all the cleanup below.
            exitCode = process.ExitCode;
        }
        // Cancelling lets both loops finish; their waits are bounded and their errors ignored, so
        // teardown always reaches the end.
        stop?.Cancel();
        pipe?.Dispose();
        if (loop is not null)
        {
            try
            {
                await loop.WaitAsync(TimeSpan.FromSeconds(2));
            }
            catch
            {
            }
        }
        if (heartbeatLoop is not null)
        {
            try
            {
                await heartbeatLoop.WaitAsync(TimeSpan.FromSeconds(4));
            }
            catch
            {
            }
        }
        pipe = null;
        writer = null;
        process?.Dispose();
        process = null;
        loop = null;
        heartbeatLoop = null;
        stop?.Dispose();
        stop = null;
        if (exitCode != 0)
        {
            throw new IOException("监控后台报告退出异常，风扇恢复尚未确认；请检查 monitor.log。");
        }
    }
}
