/*
 * Moves the base file writer's appends onto one dedicated thread. Write calls still format, stamp
 * and check for rotation on the caller's thread, but WriteToFile only enqueues the text. The
 * writer thread takes texts in order and appends them through the base method. Rotation and each
 * append hold the same lock, so files are not renamed while a text is being written. Dispose stops
 * adding, waits for the queue to drain, then releases the base writer.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Threading;

namespace PelsaVo.EventLogger
{
    public class EventsFileAsyncWriter : EventsFileWriter
    {
        private object _fileLock = new object();

        private Thread _writer;

        private BlockingCollection<string> _queue = new BlockingCollection<string>();

        public EventsFileAsyncWriter()
        {
            _writer = CreateAsyncWriter();
            _writer.Start();
        }

        public EventsFileAsyncWriter(Encoding encoding) :
            base(encoding)
        {
            _writer = CreateAsyncWriter();
            _writer.Start();
        }

        private Thread CreateAsyncWriter()
        {
            // A foreground thread keeps the process alive while it runs, so the process cannot
            // exit until Dispose completes the queue and the thread drains it.
            return new Thread(AsyncWrite)
            {
                IsBackground = false,
                Priority = ThreadPriority.BelowNormal
            };
        }

        protected override void WriteToFile(string text)
        {
            _queue.Add(text);
        }

        protected override void RotateLog()
        {
            bool locked = false;
            try
            {
                Monitor.Enter(_fileLock, ref locked);
                base.RotateLog();
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(_fileLock);
                }
            }
        }

        private void AsyncWrite()
        {
            // Runs until Dispose has completed adding and every queued text has been written.
            while (!_queue.IsCompleted)
            {
                string text = null;
                try
                {
                    // Take blocks while the queue is empty, and texts come out in the order they
                    // were added.
                    text = _queue.Take();
                }
                catch
                {
                    // Take throws once CompleteAdding has been called and the queue is empty; the
                    // loop condition then ends the thread.
                    continue;
                }

                bool locked = false;
                try
                {
                    Monitor.Enter(_fileLock, ref locked);
                    try
                    {
                        // Write failures are discarded here, because an exception escaping the
                        // thread method would be unhandled and would stop the remaining texts from
                        // being written.
                        base.WriteToFile(text);
                    }
                    catch
                    { }
                }
                finally
                {
                    if (locked)
                    {
                        Monitor.Exit(_fileLock);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Closed or disposed already: the queue is gone and the writer has ended.
            if (_queue == null) return;
            _queue.CompleteAdding();

            try
            {
                // Join returns only after every text queued before CompleteAdding has been
                // written, so nothing queued is lost when the base writer is released.
                _writer.Join();
            }
            catch
            {
            }

            if (disposing)
            {
                _queue = null;
                _writer = null;
                _fileLock = null;
            }

            base.Dispose(disposing);
        }
    }
}
