/*
 * Keeps a bounded in-memory buffer of formatted log lines that callers can drain as one string.
 * Each public logging method builds a single line through one of the Format overloads, then Log
 * drops the oldest entry if needed before enqueueing. A line holds the type, a UTC timestamp, the
 * managed thread id and the context, then an optional message and, for exceptions, the exception
 * text. GetLogs, Clear and Dispose all swap in a fresh queue instead of emptying the old one.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;

namespace Prism.Logging
{
    public class PrismLogger : IDisposable
    {
        /// <summary>
        /// The check in Log runs before the enqueue and trims once the count reaches this value,
        /// so the queue keeps the last 200 entries.
        /// </summary>
        private const int MaxEntryCount = 200;

        private ConcurrentQueue<string> entries;

        public PrismLogger()
        {
            Clear();
        }

        public void Clear()
        {
            this.entries = new ConcurrentQueue<string>();
        }

        public void Dispose()
        {
            Clear();
        }

        public string GetLogs()
        {
            // The appended empty element makes the joined text end with a line break: entries A
            // and B give "A\r\nB\r\n", and no entries give an empty string.
            var logs = string.Join("\r\n", this.entries.Concat(new string[] { string.Empty }));
            // Reading the logs consumes them, so the next GetLogs returns only lines logged after
            // this call.
            Clear();
            return logs;
        }

        public void LogInfo(string context, string message)
        {
            Log(Format(LogEntryType.Info, context, message));
        }

        public void LogInfo(string context, string format, params object[] args)
        {
            Log(Format(LogEntryType.Info, context, format, args));
        }

        public void LogWarning(string context, string message)
        {
            Log(Format(LogEntryType.Warning, context, message));
        }

        public void LogWarning(string context, string format, params object[] args)
        {
            Log(Format(LogEntryType.Warning, context, format, args));
        }

        public void LogException(string context, Exception exception)
        {
            // Format skips an empty message, so this entry carries no Message= part.
            LogException(context, exception, string.Empty);
        }

        public void LogException(string context, Exception exception, string message)
        {
            Log(Format(LogEntryType.Exception, context, exception, message));
        }

        public void LogException(string context, Exception exception, string format, params object[] args)
        {
            Log(Format(LogEntryType.Exception, context, exception, format, args));
        }

        private void Log(string log)
        {
            // At most one entry is dropped per call, which holds the count at the cap once it is
            // reached.
            if (this.entries.Count >= MaxEntryCount)
            {
                this.entries.TryDequeue(out var entry);
            }

            this.entries.Enqueue(log);
        }

        private string Format(LogEntryType type, string context, string message)
        {
            var builder = new StringBuilder();
            builder.Append("Type=");
            builder.Append(type.ToString());
            builder.Append(" Time=");
            // The separators are quoted literals, so culture settings cannot change them; with a
            // UTC time the K specifier emits Z, giving an ISO 8601 stamp with milliseconds.
            builder.Append(DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK"));
            builder.Append(" Thread=");
            builder.Append(Thread.CurrentThread.ManagedThreadId);
            builder.Append(" Context=");
            builder.Append(context);

            if (!string.IsNullOrEmpty(message))
            {
                builder.Append(" Message=");
                builder.Append(message);
            }

            return builder.ToString();
        }

        private string Format(LogEntryType type, string context, string format, params object[] args)
        {
            // string.Format throws if the format string refers to more arguments than were given,
            // and then nothing is logged.
            return Format(type, context, string.Format(format, args));
        }

        private string Format(LogEntryType type, string context, Exception exception, string message)
        {
            var builder = new StringBuilder();
            builder.Append("Type=");
            builder.Append(type.ToString());
            builder.Append(" Time=");
            builder.Append(DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK"));
            builder.Append(" Thread=");
            builder.Append(Thread.CurrentThread.ManagedThreadId);
            builder.Append(" Context=");
            builder.Append(context);

            if (!string.IsNullOrEmpty(message))
            {
                builder.Append(" Message=");
                builder.Append(message);
            }

            // The exception part always comes last and uses Exception.ToString, so it carries the
            // type, message and any stack trace.
            builder.Append(" Exception=");
            builder.Append(exception.ToString());
            return builder.ToString();
        }

        private string Format(LogEntryType type, string context, Exception exception, string format, params object[] args)
        {
            return Format(type, context, exception, string.Format(format, args));
        }

        /// <summary>
        /// These names are written verbatim into the Type= field.
        /// </summary>
        private enum LogEntryType
        {
            Info,
            Warning,
            Exception
        }
    }
}
