/*
 * Guards a single object with the inherited reader/writer lock and gives every successful lock
 * entry a ProtectedObjectOf<T> handle, recorded in a linked list. Each Enter method checks
 * disposal, acquires the base lock and then creates and registers a handle. The Try variants
 * create a handle only when the lock was obtained. Swapping the object requires the write lock and
 * disposes the old one if it is disposable. Disposal disposes the tracked handles, the object and
 * the base lock, after which members that call CheckDisposed throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PelsaVo.Shared
{
	public class Protector<T> : ReaderWriterLockSlim, IDisposable
		where T : class
	{
		public Protector(T obj)
		{
			if (obj == null) throw new ArgumentNullException();
			this.ProtectedObject = obj;
		}

		/// <summary>
		/// Null still fails here, because the private setter throws ArgumentNullException. The
		/// policy decides whether a thread may re-enter a lock it already holds.
		/// </summary>
		public Protector(T obj, LockRecursionPolicy policy)
			: base(policy)
		{
			this.ProtectedObject = obj;
			this.Disposed = false;
		}

		/// <summary>
		/// Returns false when the handle was not in the list, for example if it was already removed
		/// once.
		/// </summary>
		internal bool ReleaseObject(ProtectedObjectOf<T> sample)
		{
			this.CheckDisposed();
			bool result;
			lock (_syncRoot)
				result = this._objects.Remove(sample);
			return result;
		}

		public void ChangeProtectedObject(T obj)
		{
			this.CheckDisposed();
			// IsWriteLockHeld is true only for the calling thread, so only the thread holding the
			// write lock can swap the object while no reader holds it.
			if (!this.IsWriteLockHeld)
				throw new InvalidOperationException();
			this.ProtectedObject = obj;
		}

		/// <summary>
		/// The list is guarded by its own monitor rather than by the reader/writer lock, because
		/// many readers may register handles at the same time.
		/// </summary>
		private ProtectedObjectOf<T> NewSample(LokingMode mode)
		{
			var sample = new ProtectedObjectOf<T>(this, mode);
			lock (_syncRoot)
				_objects.AddFirst(sample);
			return sample;
		}

		#region LokingStrategy

		public ProtectedObjectOf<T> EnterReadLock()
		{
			this.CheckDisposed();
			// The lock is taken before the handle is made, so a handle exists only for a lock that
			// is held.
			base.EnterReadLock();
			return NewSample(LokingMode.Read);
		}

		public ProtectedObjectOf<T> EnterWriteLock()
		{
			this.CheckDisposed();
			base.EnterWriteLock();
			return NewSample(LokingMode.Write);
		}

		public ProtectedObjectOf<T> EnterUpgradeableReadLock()
		{
			this.CheckDisposed();
			base.EnterUpgradeableReadLock();
			return NewSample(LokingMode.UpgradeableRead);
		}

		public bool TryEnterReadLock(int millisecondsTimeout,
			ref ProtectedObjectOf<T> protected_object)
		{
			this.CheckDisposed();
			if (base.TryEnterReadLock(millisecondsTimeout))
			{
				protected_object = NewSample(LokingMode.Read);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns null when the timeout elapses. A timeout of 0 tries once without waiting, and -1
		/// waits without limit.
		/// </summary>
		public ProtectedObjectOf<T> TryEnterReadLock(int millisecondsTimeout)
		{
			ProtectedObjectOf<T> result = null;
			TryEnterReadLock(millisecondsTimeout, ref result);
			return result;
		}

		public bool TryEnterReadLock(TimeSpan timeout,
			ref ProtectedObjectOf<T> protected_object)
		{
			this.CheckDisposed();
			if (base.TryEnterReadLock(timeout))
			{
				protected_object = NewSample(LokingMode.Read);
				return true;
			}
			return false;
		}

		public ProtectedObjectOf<T> TryEnterReadLock(TimeSpan timeout)
		{
			ProtectedObjectOf<T> result = null;
			TryEnterReadLock(timeout, ref result);
			return result;
		}

		public bool TryEnterWriteLock(int millisecondsTimeout,
			ref ProtectedObjectOf<T> protected_object)
		{
			this.CheckDisposed();
			if (base.TryEnterWriteLock(millisecondsTimeout))
			{
				protected_object = NewSample(LokingMode.Write);
				return true;
			}
			return false;
		}

		public ProtectedObjectOf<T> TryEnterWriteLock(int millisecondsTimeout)
		{
			ProtectedObjectOf<T> result = null;
			TryEnterWriteLock(millisecondsTimeout, ref result);
			return result;
		}

		public bool TryEnterWriteLock(TimeSpan timeout,
			ref ProtectedObjectOf<T> protected_object)
		{
			this.CheckDisposed();
			if (base.TryEnterWriteLock(timeout))
			{
				protected_object = NewSample(LokingMode.Write);
				return true;
			}
			return false;
		}

		public ProtectedObjectOf<T> TryEnterWriteLock(TimeSpan timeout)
		{
			ProtectedObjectOf<T> result = null;
			TryEnterWriteLock(timeout, ref result);
			return result;
		}

		public bool TryEnterUpgradeableReadLock(int millisecondsTimeout,
			ref ProtectedObjectOf<T> protected_object)
		{
			this.CheckDisposed();
			if (base.TryEnterUpgradeableReadLock(millisecondsTimeout))
			{
				protected_object = NewSample(LokingMode.UpgradeableRead);
				return true;
			}
			return false;
		}

		public ProtectedObjectOf<T> TryEnterUpgradeableReadLock(int millisecondsTimeout)
		{
			ProtectedObjectOf<T> result = null;
			TryEnterUpgradeableReadLock(millisecondsTimeout, ref result);
			return result;
		}

		public bool TryEnterUpgradeableReadLock(TimeSpan timeout,
			ref ProtectedObjectOf<T> protected_object)
		{
			this.CheckDisposed();
			if (base.TryEnterUpgradeableReadLock(timeout))
			{
				protected_object = NewSample(LokingMode.UpgradeableRead);
				return true;
			}
			return false;
		}

		public ProtectedObjectOf<T> TryEnterUpgradeableReadLock(TimeSpan timeout)
		{
			ProtectedObjectOf<T> result = null;
			TryEnterUpgradeableReadLock(timeout, ref result);
			return result;
		}

		#endregion

		#region dispose

		/// <summary>
		/// Runs with disposing false, so the fields are left as they are rather than set to null.
		/// </summary>
		~Protector()
		{
			this.Dispose(false);
		}

		protected bool Disposed { get; private set; }

		protected void CheckDisposed()
		{
			if (this.Disposed)
				throw new ObjectDisposedException(this.ToString());
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// A repeated call returns at once.
			if (this.Disposed) return;

			try
			{
				// Exceptions from disposing handles are caught, so the object and the base lock
				// are still disposed.
				foreach (var obj in _objects)
					obj.Dispose();
				this._objects.Clear();
			}
			catch (Exception) { }

			if (_ProtectedObject is IDisposable)
				((IDisposable)this._ProtectedObject).Dispose();

			if (disposing)
			{
				// These fields are set to null only on an explicit Dispose call.
				this._syncRoot = null;
				this._ProtectedObject = null;
				this._objects = null;
			}

			try
			{
				base.Dispose();
			}
			catch (Exception) { }

			// The flag is set only at the end, after every step above.
			this.Disposed = true;
		}

		#endregion

		T _ProtectedObject;

		protected internal T ProtectedObject
		{
			get
			{
				this.CheckDisposed();
				return this._ProtectedObject;
			}
			private set
			{
				this.CheckDisposed();
				if (value == null)
					throw new ArgumentNullException();
				// On the first assignment the field is still null, so nothing is disposed. Each
				// later swap disposes the replaced object.
				if (this._ProtectedObject != null && _ProtectedObject is IDisposable)
					((IDisposable)this._ProtectedObject).Dispose();
				this._ProtectedObject = value;
			}
		}

		/// <summary>
		/// Holds the handles that have been created and not yet released, with the newest handle
		/// first.
		/// </summary>
		LinkedList<ProtectedObjectOf<T>> _objects = new LinkedList<ProtectedObjectOf<T>>();
		object _syncRoot = new object();
	}
}
