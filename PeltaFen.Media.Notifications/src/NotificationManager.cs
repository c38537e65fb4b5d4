/*
 * Tracks active notifications in a dictionary keyed by integer id and drives a list of
 * INotificator channels for them. Notify gives each new notification an id, stores it, starts it
 * on every channel and raises BeginNotification. StopNotification and StopAllNotifications stop a
 * notification on every channel, drop it and raise EndNotification. Channels added to or removed
 * from the Notificators list are subscribed to or unsubscribed from their NotificationFailed
 * event, which is forwarded only for ids still stored. Every public member throws
 * ObjectDisposedException once Dispose has run.
 */
namespace PeltaFen.Media.Notifications {
    using System.Collections.ObjectModel;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>
    /// Represents a manager of <see cref="Notification"/>.
    /// </summary>
    public class NotificationManager : IDisposable, INotificationManager {
        /// <summary>
        /// Static, so ids are unique across all managers in the process, not per instance.
        /// </summary>
        static int _nextNotificationId;

        /// <summary>
        /// Occurs when the <see cref="Notification"/> is ready for the start.
        /// </summary>
        public event EventHandler<NotificationEventArgs> BeginNotification;

        /// <summary>
        /// Occurs when the <see cref="Notification"/> is ready to stop.
        /// </summary>
        public event EventHandler<NotificationEventArgs> EndNotification;

        /// <summary>
        /// Occurs when the failed attempt of notification.
        /// </summary>
        public event EventHandler<NotificationExceptionEventArgs> NotificationFailed;

        /// <summary>
        /// Gets an <see langword="enumerable"/> collection that contains the categories of active notifications.
        /// </summary>
        public IEnumerable<string> Categories {
            get {
                CheckDisposed();
                // The result is lazy and live: it reflects the dictionary when enumerated, and a
                // category appears once per active notification, so duplicates are possible.
                return _Notifications.Values.Select(item => item.Category);
            }
        }

        /// <summary>
        /// Gets an <see langword="enumerable"/> collection that contains the active notifications.
        /// </summary>
        public IEnumerable<Notification> Notifications {
            get {
                CheckDisposed();
                return _Notifications.Values;
            }
        }

        Dictionary<int, Notification> _Notifications = new Dictionary<int, Notification>();
        public int Notify(string category) {
            CheckDisposed();
            Notification n = NewNotification();
            n.Category = category;
            // Stored before the channels start so that a failure reported during Start can already
            // be matched by id in Notificator_NotificationFailed. Add throws ArgumentException if
            // an overridden NewNotification repeats an id.
            _Notifications.Add(n.Id, n);
            foreach(var I in _Notificators) {
                I.Start(n);
            }
            OnBeginNotification(n);
            return n.Id;
        }

        public void StopNotification(int id) {
            CheckDisposed();
            Notification n;
            // An unknown or already stopped id is ignored silently.
            if(!_Notifications.TryGetValue(id, out n)) return;
            foreach(var I in _Notificators) {
                I.Stop(n);
            }
            // Removed only after every channel has stopped it, so failures raised during Stop are
            // still forwarded.
            _Notifications.Remove(id);
            OnEndNotification(n);
        }

        public void StopAllNotifications() {
            CheckDisposed();
            // ToArray takes a snapshot because removing entries while enumerating the dictionary's
            // Values would throw InvalidOperationException. Unlike StopNotification,
            // EndNotification is raised here before each removal, so handlers still find the
            // notification in Notifications.
            foreach(var i in this.Notifications.ToArray()) {
                foreach(var I in _Notificators) {
                    I.Stop(i);
                }
                OnEndNotification(i);
                _Notifications.Remove(i.Id);
            }
        }

        protected virtual Notification NewNotification() {
            // Post-increment: the first notification gets id 0, the next 1, and so on.
            return new Notification(_nextNotificationId++);
        }

        /// <summary>
        /// Raises the <see cref="BeginNotification"/> event.
        /// </summary>
        protected virtual void OnBeginNotification(Notification notification) {
            if(BeginNotification != null)
                BeginNotification(this, new NotificationEventArgs(notification.Id));
        }

        /// <summary>
        /// Raises the <see cref="EndNotification"/> event.
        /// </summary>
        protected virtual void OnEndNotification(Notification notification) {
            if(EndNotification != null)
                EndNotification(this, new NotificationEventArgs(notification.Id));
        }

        protected virtual void OnNotificationFailed(Notification notification, Exception error) {
            if(NotificationFailed != null)
                NotificationFailed(this, new NotificationExceptionEventArgs(notification.Id, error));
        }

        public NotificationManager() : this(Enumerable.Empty<INotificator>()) { }

        public NotificationManager(IEnumerable<INotificator> collection) {
            _Notificators = new ObservableCollection<INotificator>(collection);
            Subscribe(_Notificators);
            // Later Add, Remove and Replace on this collection drive subscription to each
            // channel's NotificationFailed.
            _Notificators.CollectionChanged += new NotifyCollectionChangedEventHandler(Notificators_CollectionChanged);
        }

        void Notificators_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Other actions such as Reset, which Clear raises, fall through without change;
            // Dispose therefore unsubscribes explicitly before it clears.
            switch(e.Action) {
                case NotifyCollectionChangedAction.Add:
                    Subscribe(e.NewItems.Cast<INotificator>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    UnSubscribe(e.OldItems.Cast<INotificator>());
                    break;
                case NotifyCollectionChangedAction.Replace:
                    UnSubscribe(e.OldItems.Cast<INotificator>());
                    Subscribe(e.NewItems.Cast<INotificator>());
                    break;
            }
        }

        protected virtual void UnSubscribe(IEnumerable<INotificator> collection) {
            foreach(var i in collection) {
                i.NotificationFailed -= new EventHandler<NotificationExceptionEventArgs>(Notificator_NotificationFailed);
            }
        }

        protected virtual void Subscribe(IEnumerable<INotificator> collection) {
            foreach(var i in collection) {
                i.NotificationFailed += new EventHandler<NotificationExceptionEventArgs>(Notificator_NotificationFailed);
            }
        }

        private void Notificator_NotificationFailed(object sender, NotificationExceptionEventArgs e) {
            Notification n;
            // Failures for ids that are not stored, such as already stopped ones, are dropped
            // without an event.
            if(_Notifications.TryGetValue(e.Id, out n))
                OnNotificationFailed(n, e.Error);
        }

        ObservableCollection<INotificator> _Notificators;
        public IList<INotificator> Notificators {
            get {
                CheckDisposed();
                // Returns the observable collection itself, so channels added or removed through
                // this list pass through the subscription handler.
                return _Notificators;
            }
        }

        /// <summary>
        /// Deallocates all resources.
        /// </summary>
        ~NotificationManager() { Dispose(false); }
        /// <summary>
        /// Gets a value indicating whether this object has been disposed.
        /// </summary>
        protected bool IsDisposed { get; private set; }
        /// <summary>
        /// Throws a <see cref="ObjectDisposedException"/> exception if this object has been disposed.
        /// </summary>
        protected void CheckDisposed() {
            if(IsDisposed) throw new ObjectDisposedException(null);
        }
        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases resources used by the <see cref="NotificationManager"/> object.
        /// </summary>
        /// <param name="disposing"> <see cref="true"/> to release both managed and unmanaged resources; <see cref="false"/> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing) {
            // Repeated calls return at once.
            if(IsDisposed) return;
            UnSubscribe(_Notificators);
            _Notificators.Clear();
            _Notifications.Clear();
            // References are nulled only on an explicit Dispose; afterwards CheckDisposed stops
            // access through the public members.
            if(disposing) {
                _Notificators = null;
                _Notifications = null;
            }
            IsDisposed = true;
            if(Disposed != null) {
                // Exceptions from Disposed handlers are caught so they never escape Dispose, which
                // has already marked the object disposed.
                try {
                    Disposed(this, EventArgs.Empty);
                }
                catch { }
            }
        }
        /// <summary>
        /// Occurs when this object is disposed.
        /// </summary>
        public event EventHandler Disposed;
    }
}
