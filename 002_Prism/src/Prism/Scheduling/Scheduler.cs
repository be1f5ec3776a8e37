/*
 * Runs callbacks later on the SynchronizationContext that was current when they were scheduled,
 * using one-shot System.Timers.Timer instances for delays. The delayed Defer methods return their
 * timer as an opaque token, which Defer(token, ...) and Cancel stop and dispose. DeferAtMost races
 * an asynchronous action against a timeout and uses a shared completed flag so that whichever side
 * arrives second is skipped. Every method assumes SynchronizationContext.Current is set on the
 * calling thread.
 */
using System;
using System.Threading;
using System.Timers;
using Prism.Extensions;


namespace Prism.Scheduling
{
    public static class Scheduler
    {
        /// <summary>
        /// Adapts a parameterless completion callback to the generic overload by passing null as
        /// the state, so the same once-only and timeout rules apply.
        /// </summary>
        public static void DeferAtMost(TimeSpan timeout, Action<Action> action, Action callbackCompleted, Action callbackTimeout)
        {
            DeferAtMost<object>(
                timeout,
                (callback) =>
                {
                    action(() =>
                    {
                        callback(null);
                    });
                },
                (state) =>
                {
                    callbackCompleted();
                },
                callbackTimeout);
        }

        public static void DeferAtMost<T>(TimeSpan timeout, Action<Action<T>> action, Action<T> callbackCompleted, Action callbackTimeout)
        {
            var context = SynchronizationContext.Current;
            var completed = false;

            // The action receives the completion callback and may call it from any thread. Only a
            // call made before the timeout fires, and only the first such call, is forwarded.
            action((T state) =>
            {
                if (completed)
                {
                    return;
                }

                completed = true;

                // Completion is posted to the context captured at the start, not run on the thread
                // that signalled it.
                context.Post(() =>
                {
                    callbackCompleted(state);
                });
            });

            // The timeout timer is not stopped when the action completes. When it fires later, it
            // sees the flag and returns. No token is returned, so this timeout can't be cancelled
            // through Cancel.
            Defer(timeout, () =>
            {
                if (completed)
                {
                    return;
                }

                completed = true;

                callbackTimeout();
            });
        }

        /// <summary>
        /// Queues the callback on the current context with no delay, so it runs after the current
        /// work item rather than inline.
        /// </summary>
        public static void Defer(Action callback)
        {
            var context = SynchronizationContext.Current;
            context.Post(callback);
        }

        /// <summary>
        /// Subtracts the time already elapsed since start from the delay, so the callback fires no
        /// sooner than delay after start. Example: a 500 ms delay with 200 ms elapsed sets a 300 ms
        /// timer; if the delay has already passed, it waits 1 ms. start is compared with
        /// DateTime.UtcNow, so it must be a UTC time.
        /// </summary>
        public static object DeferAtLeast(TimeSpan delay, DateTime start, Action callback)
        {
            var ts = DateTime.UtcNow - start;

            return Defer(TimeSpan.FromMilliseconds(
                Math.Max(1, delay.TotalMilliseconds - ts.TotalMilliseconds)),
                callback);
        }

        /// <summary>
        /// Cancels the previous token first, so a caller can keep one token and reschedule by
        /// passing the old value back along with the new delay.
        /// </summary>
        public static object Defer(object token, TimeSpan delay, Action callback)
        {
            if (token != null)
            {
                Cancel(token);
            }

            return Defer(delay, callback);
        }

        public static object Defer(TimeSpan delay, Action callback)
        {
            var syncCtx = SynchronizationContext.Current;

            var timer = new System.Timers.Timer();

            // The timer fires once on a thread-pool thread, disposes itself, and then hands the
            // callback to the captured context.
            timer.Elapsed += (sender, e) =>
            {
                timer.Stop();
                timer.Dispose();

                syncCtx.Post(callback);
            };

            timer.AutoReset = false;
            // A timer interval must be positive, so a zero or negative delay becomes 1 ms.
            timer.Interval = Math.Max(1, delay.TotalMilliseconds);
            timer.Start();

            return timer;
        }

        /// <summary>
        /// Tokens that are not timers are ignored. An ObjectDisposedException from a timer that has
        /// already fired and disposed itself is swallowed.
        /// </summary>
        public static void Cancel(object token)
        {
            var timer = token as System.Timers.Timer;

            if (timer != null)
            {
                try
                {
                    timer.Stop();
                    timer.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
