/*
 * Flashes a window for the notifications whose category Filter holds (no Filter flashes for none).
 * The flashing stops when the last of them stops; EndNotification is raised for each of them as
 * it stops.
 */
namespace PeltaFen.Media.Notifications {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a channel that flashes a window for a <see cref="Notification"/>.
    /// </summary>
    public class WindowNotificator : INotificator {
        public event EventHandler<NotificationExceptionEventArgs> NotificationFailed;

        /// <summary>
        /// Occurs when a notification that flashed the window has stopped.
        /// </summary>
        public event EventHandler<NotificationEventArgs> EndNotification;

        IntPtr _Handle;
        HashSet<int> _Flashing = new HashSet<int>();

        public WindowNotificator(IntPtr handle) {
            _Handle = handle;
        }

        public CategoryFilter Filter { get; set; }

        public void Start(Notification notification) {
            if(Filter == null || !Filter.Categories.Contains(notification.Category)) return;
            _Flashing.Add(notification.Id);
            FlashWindow.Flash(_Handle);
        }

        public void Stop(Notification notification) {
            if(!_Flashing.Remove(notification.Id)) return;
            if(_Flashing.Count == 0)
                FlashWindow.StopFlash(_Handle);
            if(EndNotification != null)
                EndNotification(this, new NotificationEventArgs(notification.Id));
        }
    }
}
