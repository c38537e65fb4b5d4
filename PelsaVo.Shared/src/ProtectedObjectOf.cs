/*
 * A handle that Protector<T> gives for a lock it has entered. It exposes the guarded object while
 * the lock is held; Dispose exits the lock of its mode and removes the handle from the protector.
 */
using System;

namespace PelsaVo.Shared
{
	public sealed class ProtectedObjectOf<T> : IDisposable
		where T : class
	{
		internal ProtectedObjectOf(Protector<T> owner, LokingMode mode)
		{
			if (owner == null) throw new ArgumentNullException();
			_owner = owner;
			Mode = mode;
		}

		public LokingMode Mode { get; private set; }

		public T ProtectedObject
		{
			get
			{
				if (_owner == null) throw new ObjectDisposedException(GetType().Name);
				return _owner.ProtectedObject;
			}
		}

		public void Dispose()
		{
			var owner = _owner;
			if (owner == null) return;
			_owner = null;
			switch (Mode)
			{
				case LokingMode.Read: owner.ExitReadLock(); break;
				case LokingMode.Write: owner.ExitWriteLock(); break;
				default: owner.ExitUpgradeableReadLock(); break;
			}
			owner.ReleaseObject(this);
		}

		Protector<T> _owner;
	}
}
