/*
 * Lets a callback with no arguments be posted to a synchronization context by wrapping it in a
 * delegate that ignores the state argument.
 */
using System;
using System.Threading;

namespace Prism.Extensions
{
    public static class SynchronizationContextExtensions
    {
        public static void Post(this SynchronizationContext syncCtx, Action callback)
        {
            syncCtx.Post(_ => { callback(); }, null);
        }
    }
}
