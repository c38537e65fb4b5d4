/*
 * Wraps another downloader and retries it after a faulted completion, passing its properties,
 * Download, Cancel and IsBusy straight through. The constructor subscribes to the inner
 * downloader's completion and progress events. Progress is forwarded unchanged, while a Fault
 * completion is held back and Download is called again until the attempts run out. Only the final
 * outcome, whether success, cancellation or the last fault, reaches this wrapper's own
 * subscribers. Dispose unsubscribes from the inner downloader and drops the reference but does not
 * dispose it.
 */
using System;

namespace PeltaFen.Updater
{
    public class DataDownloaderWithAttemptCounter : IDataDownloader
    {
        private IDataDownloader _downloader;

        public DataDownloaderWithAttemptCounter(IDataDownloader downloader)
        {
            if (downloader == null)
            {
                throw new ArgumentNullException("downloader");
            }

            _downloader = downloader;

            _downloader.DownloadCompleted += new CompletedEventHandler(webClientDataDownloader_DownloadDataCompleted);
            _downloader.DownloadProgressChanged += new ProgressChangedEventHandler(webClientDataDownloader_ProgressChanged);
        }

        #region Properties

        public string TargetPath
        {
            get
            {
                CheckDisposed();
                return _downloader.TargetPath;
            }
            set
            {
                CheckDisposed();
                _downloader.TargetPath = value;
            }
        }

        private int _AttemptCount;

        /// <summary>
        /// Counts down from AttemptCount during a run of retries, and is reset whenever
        /// AttemptCount is set or a completion is reported.
        /// </summary>
        private int _attemptsLeft;

        /// <summary>
        /// Total number of tries, the first one included; values of 0 or 1 both mean a fault is
        /// reported without any retry.
        /// </summary>
        public int AttemptCount
        {
            get
            {
                CheckDisposed();
                return _AttemptCount;
            }
            set
            {
                CheckDisposed();
                _AttemptCount = value;
                _attemptsLeft = _AttemptCount;
            }
        }

        public Uri SourceUri
        {
            get
            {
                CheckDisposed();

                return _downloader.SourceUri;
            }

            set
            {
                CheckDisposed();

                _downloader.SourceUri = value;
            }
        }


        public bool CancellationPending
        {
            get
            {
                CheckDisposed();

                return _downloader.CancellationPending;
            }
        }

        #endregion

        #region Methods

        public void Download()
        {
            CheckDisposed();

            _downloader.Download();
        }

        public void Cancel()
        {
            CheckDisposed();

            _downloader.Cancel();
        }

        public bool IsBusy
        {
            get
            {
                CheckDisposed();

                return _downloader.IsBusy;
            }
        }

        #endregion

        #region Downloader event handlers

        private void webClientDataDownloader_DownloadDataCompleted(object sender, CompletedEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }

            // Retries while more than one attempt is left. With AttemptCount 3, the first fault
            // leaves 2 and retries, the second leaves 1 and retries, and the third fails the check
            // and is reported, so there are three tries in all. Cancel and success are never
            // retried.
            if (args.Status == CompletionStatus.Fault && _attemptsLeft > 1)
            {
                _attemptsLeft--;

                // The faulted result is not raised to subscribers; only the retry's own completion
                // will be.
                Download();
                return;
            }

            OnDownloadCompleted(args);

            // Restores the full count so the next Download call starts a new run with every
            // attempt available.
            _attemptsLeft = AttemptCount;
        }

        private void webClientDataDownloader_ProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }

            OnDownloadProgressChanged(args);
        }

        #endregion

        #region Events

        public event CompletedEventHandler DownloadCompleted;

        protected virtual void OnDownloadCompleted(CompletedEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException();
            }

            if (DownloadCompleted != null)
            {
                DownloadCompleted(this, args);
            }
        }

        public event ProgressChangedEventHandler DownloadProgressChanged;

        protected virtual void OnDownloadProgressChanged(ProgressChangedEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException();
            }

            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, args);
            }
        }

        #endregion

        #region IDisposable

        ~DataDownloaderWithAttemptCounter()
        {
            Dispose(false);
        }

        protected bool IsDisposed
        {
            get;
            private set;
        }

        protected void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            // Unsubscribing happens on both the dispose and finalizer paths, so the inner
            // downloader no longer calls into this object.
            _downloader.DownloadCompleted -= new CompletedEventHandler(webClientDataDownloader_DownloadDataCompleted);
            _downloader.DownloadProgressChanged -= new ProgressChangedEventHandler(webClientDataDownloader_ProgressChanged);

            if (disposing)
            {
                _downloader = null;

                // This is reset through the property while IsDisposed is still false; after
                // IsDisposed is set, the property's CheckDisposed would throw.
                AttemptCount = 0;
            }

            IsDisposed = true;

            if (Disposed != null)
            {
                try
                {
                    Disposed(this, EventArgs.Empty);
                }
                catch { }
            }
        }

        public event EventHandler Disposed;

        #endregion
    }
}
