/*
 * Tests shared infrastructure: mapping WebException statuses to HttpExceptionStatus, deferring
 * work with Scheduler, and keeping a bounded PrismLogger log. The scheduler tests install
 * QueueContext, a SynchronizationContext that queues posted callbacks, and drain it on the test
 * thread. Deferred actions therefore run only when RunOne takes them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using Prism.Extensions;
using Prism.Http;
using Prism.Logging;
using Prism.Scheduling;

public class InfrastructureTests
{
#pragma warning disable SYSLIB0014
    /// <summary>
    /// Name resolution and connect failures both count as network unavailable, as does an
    /// UnknownError whose message says the connection is offline; other unknown errors stay Error.
    /// </summary>
    [Theory]
    [InlineData(WebExceptionStatus.NameResolutionFailure, "x", HttpExceptionStatus.NetworkUnavailable)]
    [InlineData(WebExceptionStatus.ConnectFailure, "x", HttpExceptionStatus.NetworkUnavailable)]
    [InlineData(WebExceptionStatus.RequestCanceled, "x", HttpExceptionStatus.RequestCanceled)]
    [InlineData(WebExceptionStatus.SecureChannelFailure, "x", HttpExceptionStatus.SecureChannelFailure)]
    [InlineData(WebExceptionStatus.UnknownError, "The Internet connection appears to be OFFLINE.", HttpExceptionStatus.NetworkUnavailable)]
    [InlineData(WebExceptionStatus.UnknownError, "x", HttpExceptionStatus.Error)]
    public void WebExceptionsMapToStatuses(WebExceptionStatus status, string message, HttpExceptionStatus expected)
    {
        Assert.Equal(expected, new WebException(message, status).ToHttpExceptionStatus());
    }
#pragma warning restore SYSLIB0014

    class QueueContext : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        /// <summary>
        /// Only Post is overridden, so posted callbacks wait in the queue until RunOne takes them.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
        public bool RunOne(int milliseconds)
        {
            // Returns false when nothing arrives within the timeout, which ends the draining
            // loops.
            if (!queue.TryTake(out var item, milliseconds))
                return false;
            item.Item1(item.Item2);
            return true;
        }
    }

    static void WithContext(Action<QueueContext> test)
    {
        // The previous context is restored in finally so a failing test doesn't leave QueueContext
        // on the thread.
        var previous = SynchronizationContext.Current;
        var context = new QueueContext();
        SynchronizationContext.SetSynchronizationContext(context);
        try { test(context); }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }
    }

    [Fact]
    public void SchedulerPostsDeferredWorkToTheCallersContext() => WithContext(context =>
    {
        var log = new ConcurrentQueue<string>();
        Scheduler.Defer(() => log.Enqueue("now"));
        var cancelled = Scheduler.Defer(TimeSpan.FromMilliseconds(20), () => log.Enqueue("cancelled"));
        Scheduler.Cancel(cancelled);
        var replaced = Scheduler.Defer(TimeSpan.FromMilliseconds(20), () => log.Enqueue("replaced"));
        // Passing the earlier handle replaces its work, so "replaced" never runs.
        Scheduler.Defer(replaced, TimeSpan.FromMilliseconds(20), () => log.Enqueue("replacement"));
        // A start time five seconds ago already exceeds the one-second minimum, so "late" runs
        // without waiting.
        Scheduler.DeferAtLeast(TimeSpan.FromSeconds(1), DateTime.UtcNow.AddSeconds(-5), () => log.Enqueue("late"));

        // Drains until no callback arrives for 300 ms.
        while (context.RunOne(300)) { }

        // Sorting puts "replacement" last and "now" before "late", so the check ignores the order
        // they ran in but requires exactly these three.
        Assert.Equal(new[] { "now", "late", "replacement" }, log.OrderBy(s => s == "replacement").ThenBy(s => s != "now"));
    });

    [Fact]
    public void DeferAtMostRunsOnlyTheFirstOutcome() => WithContext(context =>
    {
        var log = new ConcurrentQueue<string>();
        // This call completes at once, so its timeout action is dropped.
        Scheduler.DeferAtMost(TimeSpan.FromMilliseconds(20), done => done(), () => log.Enqueue("completed"), () => log.Enqueue("timeout"));
        Action late = null;
        // This one keeps done without calling it, so the 20 ms timeout fires first.
        Scheduler.DeferAtMost(TimeSpan.FromMilliseconds(20), done => late = done, () => log.Enqueue("completed late"), () => log.Enqueue("timed out"));

        while (context.RunOne(300)) { }
        // Completing after the timeout must add nothing, which the second drain confirms.
        late();
        while (context.RunOne(100)) { }

        Assert.Equal(new[] { "completed", "timed out" }, log);
    });

    [Fact]
    public void LoggerKeepsTheLast200Entries()
    {
        var logger = new PrismLogger();
        for (var i = 0; i < 250; i++)
            logger.LogInfo("Test", "entry {0}", i);
        logger.LogException("Test", new InvalidOperationException("boom"), "failed");

        var lines = logger.GetLogs().Split("\r\n", StringSplitOptions.RemoveEmptyEntries);

        Assert.Equal(200, lines.Length);
        // entry 51 is now the first line, and the exception is the 200th.
        Assert.StartsWith("Type=Info ", lines[0]);
        Assert.EndsWith("Context=Test Message=entry 51", lines[0]);
        Assert.Contains("Message=failed Exception=System.InvalidOperationException: boom", lines[199]);
        // Reading the logs empties them.
        Assert.Equal("", logger.GetLogs());
    }
}
