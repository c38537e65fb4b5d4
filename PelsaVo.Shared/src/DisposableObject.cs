/*
 * Tracks whether an instance has been released, makes guarded members throw afterwards, and
 * notifies subscribers when release completes. Dispose() runs Dispose(true) and then suppresses
 * finalization. The finalizer runs Dispose(false), so only the explicit path clears the sync root.
 * Both paths mark the instance disposed before invoking Disposed. Subscribers are added and
 * removed with lock-free compare-and-swap.
 */
using System;
using System.Threading;

namespace PelsaVo.Shared
{
    /// <summary>
    /// Custom base class to be used instead of Component. Otherwise,
    /// the usage pattern this class exposes is exactly the same as the
    /// one exposed by Component.
    /// </summary>
    public class DisposableObject : IDisposable
    {
        #region fields & constatnts

        /// <summary>
        /// Cleared only by Dispose(true); the getter below throws before this could be returned as
        /// null.
        /// </summary>
        private object _InternalSyncRoot = new object();
        /// <summary>
        /// Backing delegate for Disposed, replaced only through the compare-and-swap loops in the
        /// event accessors.
        /// </summary>
        private EventHandler Disposed_;

        #endregion fields & constatnts

        #region ctor & finializer

        public DisposableObject()
            : base()
        {
            IsDisposed = false;
        }

        ~DisposableObject()
        {
            Dispose(false);
        }

        #endregion ctor & finializer

        #region protected methods

        /// <summary>
        /// Ensures that this instance has not been disposed.
        /// Do not call before being sure that the virtual method Dispose has already completed its job.
        /// Most of the calls to this method are supposed to be within a lock.
        /// </summary>
        protected void CheckDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(this.ToString());
        }

        #endregion protected methods

        #region protected props

        /// <summary>
        /// Gets if this instance has been disposed or not
        /// </summary>
        protected bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// Provides a sync root to be used internally.
        /// </summary>
        protected object InternalSyncRoot
        {
            get
            {
                CheckDisposed();
                return _InternalSyncRoot;
            }
        }

        #endregion  protected props

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run with disposing true, so the finalizer's Dispose(false) pass
            // is skipped.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        #region protected methods

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _InternalSyncRoot = null;
            }
            // Set before handlers run, so a handler that calls CheckDisposed already gets
            // ObjectDisposedException.
            IsDisposed = true;
            if (Disposed_ != null)
            {
                try
                {
                    // A handler's exception is caught here, so it never reaches the caller of
                    // Dispose or the finalizer thread.
                    this.Disposed_(this, EventArgs.Empty);
                }
                catch
                {
                }
            }
        }

        #endregion protected methods

        #region Public Events

        public event EventHandler Disposed
        {
            add
            {
                EventHandler newEvt = Disposed_;
                EventHandler original;
                do
                {
                    original = newEvt;
                    // Delegates are immutable, so a new combined delegate is built from the
                    // snapshot. It is stored only if the field still holds that snapshot;
                    // otherwise the returned current value becomes the next snapshot and the loop
                    // retries.
                    newEvt = Interlocked.CompareExchange<EventHandler>(ref Disposed_, original + value, original);
                } while ((object)newEvt != (object)original);
            }
            remove
            {
                EventHandler newEvt = Disposed_;
                EventHandler original;
                do
                {
                    original = newEvt;
                    // Same retry scheme as add; removing an absent handler yields the snapshot
                    // itself, so the swap succeeds without change.
                    newEvt = Interlocked.CompareExchange<EventHandler>(ref Disposed_, original - value, original);
                } while ((object)newEvt != (object)original);
            }
        }

        #endregion Public Events
    }
}
