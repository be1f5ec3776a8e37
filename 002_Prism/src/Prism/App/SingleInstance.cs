/*
 * Lets one process per user act as the main instance: a named mutex decides IsFirst, and later
 * processes send one JSON line over a pipe with the same name. The first process calls
 * ListenRequests, whose background loop serves one connection at a time until Dispose cancels
 * lifetime. The name includes the user's SID, so different users do not collide.
 */
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using Prism.Core;

namespace Prism.App;

internal sealed class SingleInstance : IDisposable
{
    private readonly CancellationTokenSource lifetime = new();
    private readonly string pipeName;
    private readonly Mutex mutex;
    public bool IsFirst { get; }

    public SingleInstance(string? name = null)
    {
        pipeName = name ?? "Prism-" + WindowsIdentity.GetCurrent().User!.Value;
        // Created is true only for the process that made the mutex, which then also holds it.
        mutex = new Mutex(true, @"Local\" + pipeName, out var created);
        IsFirst = created;
    }

    public void Forward(string path)
    {
        Send(JsonSerializer.Serialize(path));
    }

    public void Forward(LaunchRequest request)
    {
        Send(JsonSerializer.Serialize(request));
    }

    private void Send(string json)
    {
        using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly);
        // The listener's buffer is 32,768 chars and drops a message that fills it, so a longer
        // request is refused before connecting.
        if (json.Length >= 32760)
            throw new IOException("Explorer request is too large.");
        // Waits up to 3000 ms for the listener and throws TimeoutException if none answers.
        pipe.Connect(3000);
        using var writer = new StreamWriter(pipe, new UTF8Encoding(false));
        writer.WriteLine(json);
    }

    public void Listen(Action<string> activate) =>
        ListenRequests(request => activate(request.Paths.FirstOrDefault()!));

    public void ListenRequests(Action<LaunchRequest> activate)
    {
        _ = Task.Run(async () =>
        {
            while (!lifetime.IsCancellationRequested)
            {
                // Set after a pipe error so the loop waits 100 ms instead of spinning.
                var pause = 0;
                try
                {
                    // A fresh server with a single instance is made for each client.
                    using var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte,
                        PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                    await pipe.WaitForConnectionAsync(lifetime.Token);
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(lifetime.Token);
                    // A client gets 3 seconds to send its line; that cancellation and shutdown
                    // both land in the silent catch.
                    timeout.CancelAfter(TimeSpan.FromSeconds(3));
                    var buffer = new char[32 * 1024];
                    int used = 0, read;
                    using var reader = new StreamReader(pipe, Encoding.UTF8);
                    while (used < buffer.Length)
                    {
                        read = await reader.ReadAsync(buffer.AsMemory(used), timeout.Token);
                        if (read == 0)
                            break;
                        used += read;
                        // Stops at the first newline, end of stream, or a full buffer.
                        if (Array.IndexOf(buffer, '\n', 0, used) >= 0)
                            break;
                    }

                    // A full buffer means the line may be cut off, so it is dropped; Trim removes
                    // the trailing newline.
                    if (used < buffer.Length)
                        activate(LaunchRequest.FromJson(new string(buffer, 0, used).Trim()));
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception exception) when (exception is IOException or JsonException or UnauthorizedAccessException or ArgumentException)
                {
                    pause = 1;
                }

                if (pause == 1 && !lifetime.IsCancellationRequested)
                    await Task.Delay(100);
            }
        });
    }

    public void Dispose()
    {
        // Cancelling ends the pending wait for a connection and the listener loop.
        lifetime.Cancel();
        // Only the process that created the mutex owns it, so only that process may release it.
        // Only the thread that took it can release it; disposed from another thread, the mutex is
        // let go when the thread that took it ends.
        if (IsFirst)
            try { mutex.ReleaseMutex(); } catch (ApplicationException) { }
        mutex.Dispose();
    }
}
