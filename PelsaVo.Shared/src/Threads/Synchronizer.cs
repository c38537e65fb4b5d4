/*
 * Pairs a reference-type object with a private lock object so threads can share it: callers lock
 * SyncRoot, then work on ProtectedObject. The wrapper takes no locks itself. Its getters only
 * check disposal, and disposing it also disposes the protected object when that object implements
 * IDisposable.
 */
using System;

namespace PelsaVo.Shared.Threads
{
    /// <summary>
    /// Represents the syncronization class.
    /// </summary>
    /// <typeparam name="T">The type of an protected object.</typeparam>
    public sealed class Synchronizer<T> : DisposableObject where T : class
    {
        private object _SyncRoot;
        private T _ProtectedObject;

        /// <summary>
        /// Instanciates a new object of a <c ref="Synchronizer&lt;T&gt;" />.
        /// </summary>
        /// <param name="protected_object">Protected object.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="protected_object" /> is null reference.
        /// </exception>
        public Synchronizer(T protected_object)
        {
            if (protected_object == null) { throw new ArgumentNullException(); }
            _SyncRoot = new object();
            _ProtectedObject = protected_object;
        }

        /// <summary>
        /// Gets a synchronization root.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        public object SyncRoot
        {
            get { CheckDisposed(); return _SyncRoot; }

        }

        /// <summary>
        /// Gets the protected object.
        /// </summary>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        public T ProtectedObject
        {
            get { CheckDisposed(); return _ProtectedObject; }
        }

        /// <summary>
        /// Exchanges the protected object.
        /// </summary>
        /// <param name="newObject">New value of protected object;
        /// receives the old value of protected object.</param>
        public void Exchange(ref T newObject)
        {
            // Three-step swap: the wrapper ends up holding the caller's object, and the caller's
            // variable gets the previous one. Nothing here locks or checks disposal, so threads
            // sharing the object should hold SyncRoot around the call.
            T o_object = _ProtectedObject;
            _ProtectedObject = newObject;
            newObject = o_object;
        }

        /// <summary>
        /// Returns the protected object.
        /// </summary>
        /// <param name="synchronizer">Synchronizer object.</param>
        /// <returns>Value of the protected object.</returns>
        public static implicit operator T(
            Synchronizer<T> synchronizer)
        {
            // Goes through the property, so converting a disposed wrapper throws
            // ObjectDisposedException, and converting a null wrapper throws
            // NullReferenceException.
            return synchronizer.ProtectedObject;
        }

        /// <summary>
        /// Диспозит текущий объект.
        /// </summary>
        /// <param name="disposing">Освобождает ресурсы,
        /// владеемые текущим объектом.</param>
        protected override void Dispose(bool disposing)
        {
            // Stops a second call from disposing the protected object twice.
            if (IsDisposed) { return; }
            // Runs whether or not disposing is true; only the field clearing below depends on it.
            if (_ProtectedObject is IDisposable)
            {
                ((IDisposable)_ProtectedObject).Dispose();    
            }
            if (disposing)
            {
                _SyncRoot = null;
                _ProtectedObject = default(T);
            }
            base.Dispose(disposing);
        }
    }
}
