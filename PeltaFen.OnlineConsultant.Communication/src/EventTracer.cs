using System;
using System.Diagnostics;
using PeltaFen.OnlineConsultant.Communication.Properties;
using PelsaVo.Diagnostics;
using PelsaVo.Shared.Threads;

namespace PeltaFen.OnlineConsultant.Communication {
    /// <summary>
    /// Provide tracing events and errors.
    /// </summary>
    public static class EventTracer {
        #region Переменные

        /// <summary>
        /// Перегруженный элемент.
        /// </summary>
        private static Boolean _initialized;

        /// <summary>
        /// Перегруженный элемент.
        /// </summary>
        private static Synchronizer<TraceSource> _traceSource;

        #endregion

        #region Constructors

        /// <summary>
        /// Init runs once on first use of the class; later Init calls return early on the flag.
        /// </summary>
        static EventTracer() {
            _initialized = false;
            Init();
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Перегруженный элемент.
        /// </summary>
        public static TraceSource Source => (TraceSource) _traceSource;

        /// <summary>
        /// Синхронизирует обращение к <see cref="Source"/>.
        /// </summary>
        public static Object SyncRoot => _traceSource.SyncRoot;

        #endregion
        #region Методы

        /// <summary>
        /// Инициализирует классы <see cref="EventTracer"/>
        /// </summary>
        /// <remarks>
        /// Метод безопасен при многопоточном доступе и может
        /// быть вызван несколько раз.
        /// </remarks>
        public static void Init() {
            // проверяем что инициализация не была выполнена
            if (_initialized) return;

            // предоставляем синхронный доступ
            _traceSource = new Synchronizer<TraceSource>(new TraceSource("PeltaFen.OnlineConsultant.Communication"));

            // устанавливаем флаг выполнения инициализации
            _initialized = true;
        }

        /// <summary>
        /// Перегруженный элемент.
        /// </summary>
        public static void TraceData(TraceEventType eventType, Int32 id, Exception error) {
            // получаем доступ к ресурсу
            // синхронизация обязательна т.к. обращение выполняется
            // в произвольном потоке
            try {
                // The lock keeps trace calls from different threads from interleaving in the
                // shared TraceSource.
                lock (SyncRoot) {
                        // The exception is wrapped in a formatter so listeners receive its full
                        // detail.
                        Source.TraceData(eventType, id, new ExceptionDetailFormatter(error));

                    // An exception that was never thrown has no stack trace, so the current call
                    // stack is written as a warning in its place.
                    if (string.IsNullOrEmpty(error.StackTrace))
                        Source.TraceData(TraceEventType.Warning, id,
                            Resources.Message_ErrorNotContainCallStack + Environment.StackTrace);
                }
            }
            catch {
                // nothing to do
                // EventTracer может отсутствовать при выполнении в Phone
            }
        }

        #endregion
    }
}
