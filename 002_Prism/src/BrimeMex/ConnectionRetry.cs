/*
 * Tracks reconnect backoff: each failure pushes NextAttempt out by 5, 15, 30 and then 60 seconds.
 * Disconnects within a rolling ten-minute window count toward a separate cap. Once either cap is
 * reached, retrying pauses until Resume or Configure(true) clears both counters. Callers poll
 * IsDue and report outcomes through Connected, Failed or Disconnected.
 */
namespace BrimeMex;

public sealed class ConnectionRetry
{
    private static readonly int[] Delays = [5, 15, 30, 60];
    private int maximumFailures, maximumDisconnects, failures;
    private readonly Queue<DateTimeOffset> disconnects = new();
    public ConnectionRetry(int maximumFailures = int.MaxValue, int maximumDisconnects = int.MaxValue) { this.maximumFailures = maximumFailures; this.maximumDisconnects = maximumDisconnects; NextAttempt = DateTimeOffset.MinValue; }
    public bool Exhausted => failures >= maximumFailures || disconnects.Count >= maximumDisconnects;
    public bool Enabled { get; private set; }
    public bool Paused { get; private set; }
    public DateTimeOffset NextAttempt { get; private set; }
    public bool IsDue(DateTimeOffset now) => Enabled && !Paused && now >= NextAttempt;
    public void Configure(bool enabled) { Enabled = enabled; if (enabled) Resume(); }
    public void Pause() => Paused = true;
    public void Resume()
    {
        Paused = false; failures = 0; disconnects.Clear(); NextAttempt = DateTimeOffset.MinValue;
    }
    public void Connected()
    {
        failures = 0; NextAttempt = DateTimeOffset.MinValue;
    }
    public void Failed(DateTimeOffset now)
    {
        // The delay is indexed by the count before it is incremented, so the first failure waits 5
        // s and the fourth and later failures wait 60 s.
        NextAttempt = now.AddSeconds(Delays[Math.Min(failures, Delays.Length - 1)]);
        if (failures < int.MaxValue) failures++;
        if (Exhausted) Pause();
    }
    public void Disconnected(DateTimeOffset now)
    {
        while (disconnects.TryPeek(out var at) && now - at >= TimeSpan.FromMinutes(10)) disconnects.Dequeue();
        disconnects.Enqueue(now); Failed(now);
    }
}
