/*
 * Static helpers create, start, stop and reset a Stopwatch only in builds that define DEBUG,
 * because elsewhere the compiler drops every call along with its arguments.
 */
namespace PelsaVo.Diagnostics
{
    using System.Diagnostics;

    /// <summary>
    /// Таймер, запускаемый только при активном условии DEBUG.
    /// </summary>
    public sealed class DebugStopwatch
    {
        [Conditional("DEBUG")]
        public static void StartNew(ref Stopwatch watcher)
        {
            // When the call is dropped, the caller's ref variable keeps its earlier value, often
            // null, which is why the other helpers skip null watchers.
            watcher = Stopwatch.StartNew();
        }

        [Conditional("DEBUG")]
        public static void Start(Stopwatch watcher)
        {
            if (watcher != null)
                watcher.Start();
        }

        [Conditional("DEBUG")]
        public static void Stop(Stopwatch watcher)
        {
            if (watcher != null)
                watcher.Stop();
        }

        [Conditional("DEBUG")]
        public static void Reset(Stopwatch watcher)
        {
            if (watcher != null)
                watcher.Reset();
        }
    }
}
