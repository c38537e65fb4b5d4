/*
 * Provides the common base for downloaders. It holds the source address, the target path, a
 * cancellation flag, completion and progress events, and the dispose pattern, while subclasses
 * supply Download and IsBusy. Every public accessor calls CheckDisposed first, so any use after
 * Dispose throws ObjectDisposedException. Subclasses raise the events through the protected On
 * methods. They chain their own Dispose(bool) override to this one, so the flag and the Disposed
 * event are handled once.
 */
using System;

namespace PeltaFen.Updater
{
    public abstract class DataDownloader : IDataDownloader
    {
        public abstract void Download();

        #region Properties

        private Uri _SourceUri;

        public Uri SourceUri
        {
            get
            {
                CheckDisposed();
                return _SourceUri;
            }
            set
            {
                CheckDisposed();
                _SourceUri = value;
            }
        }


        private string _TargetPath;

        public string TargetPath
        {
            get
            {
                CheckDisposed();
                return _TargetPath;
            }
            set
            {
                CheckDisposed();
                _TargetPath = value;
            }
        }


        public abstract bool IsBusy { get; }

        private bool _CancellationPending;

        public bool CancellationPending
        {
            get
            {
                CheckDisposed();
                return _CancellationPending;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This only sets the flag; subclasses override it to also stop their running transfer and
        /// then call the base.
        /// </summary>
        public virtual void Cancel()
        {
            CheckDisposed();
            _CancellationPending = true;
        }

        #endregion

        #region Events

        public event CompletedEventHandler DownloadCompleted;

        /// <summary>
        /// Null args throw before any handler runs, and with no subscribers the call does nothing.
        /// </summary>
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

        ~DataDownloader()
        {
            Dispose(false);
        }

        protected bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Every public accessor calls this first, and the message carries the runtime type name,
        /// so subclasses report their own type.
        /// </summary>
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

        /// <summary>
        /// This runs at most once, since a second call returns at the first check. References are
        /// cleared only when called from Dispose, not from the finalizer. The Disposed event is
        /// raised in both cases, and any exception a handler throws is swallowed so disposal still
        /// completes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                _SourceUri = null;
                _TargetPath = null;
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
