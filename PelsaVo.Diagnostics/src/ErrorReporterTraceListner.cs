/*
 * A TraceListener turns trace events and writes into queued messages, and one background thread
 * appends them in order to a report from an IReportStorage. Each Write or WriteLine queues an
 * indent fragment followed by the formatted text, and TraceData and TraceEvent build a category
 * and route through WriteLine. Before each write the writer thread starts a new report if the
 * current one would pass ReportMaxSize. If a write hits a disposed report, the thread fetches the
 * active report again. Flush queues a marker and spins until the writer reaches it, and Dispose
 * drains the queue before dropping its references.
 */
namespace PelsaVo.Diagnostics
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using PeltaFen.ErrorReporter;

    /// <summary>
    /// Слушатель трассировки, записывающий сообщения в отчёты об ошибках.
    /// </summary>
    public class ErrorReporterTraceListner : TraceListener
    {
        /// <summary>
        /// Сообщение.
        /// </summary>
        private struct Message
        {
            /// <summary>
            /// Text appended to the report; it is null only for Flush markers, which carry no text.
            /// </summary>
            public string Text;

            /// <summary>
            /// When true the writer uses WriteLine and ends the line after this text; indent
            /// fragments always have false.
            /// </summary>
            public bool NewLine;

            /// <summary>
            /// Set by the writer instead of writing, once the messages queued before it are written (Flush).
            /// </summary>
            public ManualResetEventSlim Written;

            /// <summary>
            /// Builds a fragment that continues the current line, used for indents and for Write
            /// text.
            /// </summary>
            public Message(string text) : this()
            {
                Text = text;
                NewLine = false;
            }

            public Message(string text, bool newLine) : this()
            {
                Text = text;
                NewLine = newLine;
            }
        }

        /// <summary>
        /// Guards _report between the writer thread and Dispose; Dispose sets it to null.
        /// </summary>
        private object _reportLock = new object();

        /// <summary>
        /// Поток который записывает очередь.
        /// </summary>
        private Thread _writer;

        /// <summary>
        /// Очередь сообщений.
        /// </summary>
        private BlockingCollection<Message> _queue = new
            BlockingCollection<Message>();

        /// <summary>
        /// Отчёт.
        /// </summary>
        private IReport _report;

        /// <summary>
        /// Set at the start of Dispose, so a Flush spinning on its marker returns even if the
        /// writer never reaches that marker.
        /// </summary>
        private bool _disposing;

        private bool _disposed;

        private IReportStorage _reportStorage;

        private long _reportMaxSize;

        /// <summary>
        /// Custom timestamp format; null means the current UI culture's default date and time
        /// format.
        /// </summary>
        private string _dateStringFormat;

        /// <summary>
        /// When true, Format puts the timestamp in front of every message that has a category or
        /// text.
        /// </summary>
        private bool _TraceEventsByDateTime;

        /// <summary>
        /// Set by each write method and cleared by the writer when it finds the queue empty after a
        /// write.
        /// </summary>
        private bool _IsBusy;

        public ErrorReporterTraceListner(IReportStorage storage)
        {
            // The storage is checked first, so a null storage throws before the writer thread
            // starts; the thread blocks on an empty queue, so nothing reads the report yet.
            ReportStorage = storage;
            _writer = CreateRunningAsyncWriter();
            // The writer reads _report only after taking a message, and messages can only be
            // queued once the constructor has returned.
            _report = GetActiveReport();
            // 3145728 bytes is 3 × 1024 × 1024, so each report holds 3 MiB unless ReportMaxSize is
            // changed.
            _reportMaxSize = 3145728;
        }

        protected IReportStorage ReportStorage
        {
            get
            {
                CheckDisposed();
                return _reportStorage;
            }

            set
            {
                CheckDisposed();

                // GetActiveReport and CheckOverflowReport read the storage directly, so null is
                // rejected up front.
                if (value == null)
                    throw new ArgumentNullException();

                _reportStorage = value;
            }
        }

        public long ReportMaxSize
        {
            get
            {
                CheckDisposed();
                return _reportMaxSize;
            }

            set
            {
                CheckDisposed();

                // Zero and negative limits are rejected. A message larger than the limit still
                // gets written, each time into a freshly created report.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();

                _reportMaxSize = value;
            }
        }

        public string DateTimeFormat
        {
            get
            {
                CheckDisposed();
                return _dateStringFormat;
            }

            set
            {
                CheckDisposed();
                // Formatting the current time once makes an invalid format throw FormatException
                // here rather than at each later Format call; null is accepted and restores the
                // default format.
                DateTime.Now.ToString(value);
                _dateStringFormat = value;
            }
        }

        public bool TraceEventsByDateTime
        {
            get
            {
                CheckDisposed();
                return _TraceEventsByDateTime;
            }

            set
            {
                CheckDisposed();
                _TraceEventsByDateTime = value;
            }
        }

        public bool IsBusy
        {
            get
            {
                CheckDisposed();
                return _IsBusy;
            }

            private set { _IsBusy = value; }
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            CheckDisposed();

            // The filter sees the single object here, and the array overload then calls the filter
            // again with the wrapped array.
            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
                return;

            TraceData(eventCache, source, eventType, id, new object[] { data });
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            CheckDisposed();

            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
                return;

            if (data == null)
                throw new ArgumentNullException("data");

            // For example, source "App", type Error and id 5 give the category "App Error: 5".
            string category = string.Format("{0} {1}: {2}", source, eventType, id);
            StringBuilder builder = new StringBuilder();

            // Each item goes on its own line with no break after the last, since WriteLine ends
            // the line. For {"a", null, "b"} this gives "a", an empty line, then "b".
            if (data.Length > 0)
            {
                int length = data.Length - 1;

                for (int index = 0; index < data.Length; index++)
                {
                    builder.Append(data[index]);

                    if (index < length)
                        builder.AppendLine();
                }
            }

            WriteLine(builder.ToString(), category);
        }

        #region TraceEvent

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            CheckDisposed();

            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
                return;

            // An empty args array makes the format overload write message verbatim, so braces in
            // it are not parsed as placeholders.
            TraceEvent(eventCache, source, eventType, id, message, new object[0]);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            CheckDisposed();

            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, null))
                return;

            // With an empty message, Format writes only the category.
            TraceEvent(eventCache, source, eventType, id, string.Empty, new object[0]);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            CheckDisposed();

            if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
                return;

            string category = string.Format("{0} {1}: {2}", source, eventType, id);
            // The text goes through string.Format only when args are given; a format with braces
            // but no args is written as is.
            string message = args != null && args.Length > 0 ? string.Format(format, args) : format;

            WriteLine(message, category);
        }

        #endregion TraceEvent

        #region Write

        public override void Write(string message)
        {
            CheckDisposed();
            // The indent is a separate fragment taken from IndentLevel at call time and goes in
            // before the text.
            _queue.Add(new Message(GetIndent()));
            _queue.Add(new Message(Format(message, null)));
            // Marks pending work; the writer clears the flag once it sees an empty queue.
            IsBusy = true;
        }

        public override void Write(string message, string category)
        {
            CheckDisposed();
            _queue.Add(new Message(GetIndent()));
            _queue.Add(new Message(Format(message, category)));
            IsBusy = true;
        }

        public override void WriteLine(string message)
        {
            CheckDisposed();
            _queue.Add(new Message(GetIndent()));
            // The true flag makes the writer end the line after this text.
            _queue.Add(new Message(Format(message, null), true));
            IsBusy = true;
        }

        public override void WriteLine(string message, string category)
        {
            CheckDisposed();
            _queue.Add(new Message(GetIndent()));
            _queue.Add(new Message(Format(message, category), true));
            IsBusy = true;
        }

        /// <summary>
        /// Returns once the messages queued so far are in the report (the writer reaches a marker
        /// queued behind them); TraceSource calls it after each event while Trace.AutoFlush is on,
        /// so a traced error is stored when it returns.
        /// </summary>
        public override void Flush()
        {
            CheckDisposed();
            var written = new ManualResetEventSlim();
            _queue.Add(new Message { Written = written });
            // SpinUntil polls instead of waiting on the event, so the flag set by Dispose also
            // ends the wait.
            SpinWait.SpinUntil(() => written.IsSet || _disposing);
        }

        #endregion Write

        protected virtual string Format(string message, string category)
        {
            string dt;
            // The DateTimeFormat getter checks disposal, so Format throws ObjectDisposedException
            // once the listener is disposed.
            if (DateTimeFormat == null)
            {
                dt = DateTime.Now.ToString(CultureInfo.CurrentUICulture);
            }
            else
                dt = DateTime.Now.ToString(DateTimeFormat);

            // For example, with timestamps on, category "App Error: 5" and message "boom", the
            // result is the time, a space, then "App Error: 5 boom".
            string result = TraceEventsByDateTime
                ? string.Format("{0} ", dt)
                : "";

            bool poorMessage = string.IsNullOrEmpty(message);
            bool poorCategory = string.IsNullOrEmpty(category);

            // With neither part the timestamp is dropped too, so an empty Write adds only its
            // indent.
            if (poorMessage && poorCategory)
            {
                result = string.Empty;
            }
            else if (!poorMessage && !poorCategory)
            {
                result += string.Format("{0} {1}", category, message);
            }
            else if (!poorCategory)
            {
                result += category;
            }
            else
            {
                result += message;
            }

            return result;
        }

        protected string GetIndent()
        {
            // IndentSize times IndentLevel spaces, for example 4 × 2 = 8.
            return new string(' ', IndentSize * IndentLevel);
        }

        /// <summary>
        /// Запись сообщения из очереди в файл.
        /// </summary>
        private void AsyncWrite()
        {
            // Take blocks until an item arrives or the queue is completed; after CompleteAdding the
            // messages still queued are written, then Take throws and the loop ends.
            while (!_queue.IsCompleted)
            {
                Message message;

                try { message = _queue.Take(); }
                catch { continue; }

                // Because one thread takes messages in order, reaching a marker means every
                // message queued before it has been written; setting the event releases the
                // waiting Flush.
                if (message.Written != null)
                {
                    message.Written.Set();
                    continue;
                }

                var stakenLock = false;

                try
                {
                    // Holding the lock keeps Dispose from setting _report to null while a write is
                    // running.
                    Monitor.Enter(_reportLock, ref stakenLock);

                    // A write to a disposed report fetches the active report and retries until it
                    // succeeds. Exceptions other than ObjectDisposedException are not caught in
                    // this loop.
                    while (!SuccessWriteMessageInReport(message))
                        _report = GetActiveReport();

                    // IsBusy is cleared only if nothing else is queued at this moment.
                    if (_queue.Count == 0)
                        IsBusy = false;
                }
                finally
                {
                    if (stakenLock)
                        Monitor.Exit(_reportLock);
                }
            }
        }

        /// <summary>
        /// Записать сообщение в отчёт.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <returns>Флаг, указывающий что сообщение успешно записано в отчёт.</returns>
        private bool SuccessWriteMessageInReport(Message message)
        {
            try
            {
                // The size check runs before the writer opens, so when the limit would be passed,
                // the message lands in the new report.
                CheckOverflowReport(message.Text);

                // A writer is opened and disposed for each message.
                using (var writer = _report.GetWriter())
                {
                    if (message.NewLine)
                        writer.WriteLine(message.Text);
                    else
                        writer.Write(message.Text);
                }
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Проверка переполнения тукущего отчёта.
        /// </summary>
        /// <param name="message">Сообщение для записи.</param>
        private void CheckOverflowReport(string message)
        {
            // Only the text's bytes are counted, not the terminator WriteLine adds. For example,
            // 3145700 bytes already written plus a 40-byte message makes 3145740, which is over
            // 3145728, so a new report is started.
            if ((_report.SizeInBytes + _report.Encoding.GetByteCount(message)) > ReportMaxSize)
                _report = ReportStorage.NewReport();
        }

        private Thread CreateRunningAsyncWriter()
        {
            // As a background thread it does not keep the process alive; Dispose joins it so the
            // queue is drained.
            Thread loggerThread = new Thread(AsyncWrite)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.BelowNormal
                };

            loggerThread.Start();
            return loggerThread;
        }

        private IReport GetActiveReport()
        {
            // Only reports created on today's local date qualify and the newest of them is reused,
            // so a report from an earlier day is never resumed.
            DateTime today = DateTime.Now.Date;

            IEnumerable<IReport> todayReports =
                    from item in ReportStorage.Reports
                    where item.Created.Date == today
                    select item;

            IReport actualReport =
                (from e in todayReports orderby e.Created descending select e).FirstOrDefault();

            return actualReport ?? ReportStorage.NewReport();
        }

        #region IDisposable

        protected void CheckDisposed()
        {
            // Public members call this first, so any use after Dispose throws
            // ObjectDisposedException.
            if (_disposed)
                throw new ObjectDisposedException(typeof(ErrorReporterTraceListner).ToString());
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose returns at once.
            if (_disposed)
                return;

            // Order matters: set the flag and complete the queue so the writer writes what is
            // queued and leaves its loop, join it, then dispose the queue it reads from.
            _disposing = true;
            // After CompleteAdding, any further Add throws, and the writer's Take ends once the
            // queue is empty.
            _queue.CompleteAdding();

            if (_writer != null)
            {
                try { _writer.Join(); }
                catch { }
            }

            try { _queue.Dispose(); }
            catch { }

            // References are dropped only on explicit disposal; the queue and writer thread are
            // handled either way.
            if (disposing)
            {
                bool stakenLock = false;

                try
                {
                    Monitor.Enter(_reportLock, ref stakenLock);
                    _report = null;
                }
                finally
                {
                    if (stakenLock)
                        Monitor.Exit(_reportLock);
                }

                _writer = null;
                _queue = null;
                _reportLock = null;
            }

            base.Dispose(disposing);
            // The flag is set only after the writer has been joined, so the writer's own reads of
            // ReportMaxSize and ReportStorage during draining do not throw.
            _disposed = true;
        }

        #endregion IDisposable
    }
}
