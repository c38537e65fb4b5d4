/*
 * Keeps one process-wide TraceSource inside a Synchronizer and writes exception data to it under
 * the wrapper's SyncRoot. The static constructor calls Init, and the _initialized flag makes any
 * later Init call do nothing.
 */
using System;
using System.Diagnostics;
using PelsaVo.Shared.Threads;

namespace PeltaFen.OnlineConsultant.Db
{
    public static class EventTracer
    {
        private static bool _initialized;
        private static Synchronizer<TraceSource> _traceSource;

        static EventTracer()
        {
            _initialized = false;
            Init();
        }

        public static void Init()
        {
            if (_initialized)
                return;

            _traceSource = new Synchronizer<TraceSource>(new TraceSource("PeltaFen.OnlineConsultant.Db"));
            _initialized = true;
        }

        public static void TraceData(TraceEventType eventType, int id, Exception error)
        {
            // The lock makes concurrent callers write one at a time. A null error throws
            // NullReferenceException when its StackTrace is read.
            lock (SyncRoot)
            {
                if (string.IsNullOrEmpty(error.StackTrace))
                {
                }
                Source.TraceData(eventType, id, error);
            }
        }

        /// <summary>
        /// Получает диагностическое сообщения отладки.
        /// </summary>
        public static TraceSource Source
        {
            get { return (TraceSource)_traceSource; }
        }

        /// <summary>
        /// Получает корневой синхронизирующий объект.
        /// </summary>
        public static object SyncRoot
        {
            get { return _traceSource.SyncRoot; }
        }
    }
}
