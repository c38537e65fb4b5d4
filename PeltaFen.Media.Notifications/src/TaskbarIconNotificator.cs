/*
 * Shows a notification by changing the tray icon: Icons maps a category to an icon resource Uri.
 * DefaultIcon is shown at once and again when the notification shown stops. NewIcon loads an
 * icon of a size from the application's resources.
 */
namespace PeltaFen.Media.Notifications {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Resources;
    using H.NotifyIcon;

    /// <summary>
    /// Represents a channel that changes the icon of a <see cref="H.NotifyIcon.TaskbarIcon"/>.
    /// </summary>
    public class TaskbarIconNotificator : INotificator {
        public event EventHandler<NotificationExceptionEventArgs> NotificationFailed;

        Icon _DefaultIcon;
        Notification _Shown;

        public TaskbarIconNotificator() {
            Icons = new Dictionary<string, Uri>();
        }

        public TaskbarIcon TaskbarIcon { get; set; }

        /// <summary>
        /// Gets or sets the icon shown while no notification is.
        /// </summary>
        public Icon DefaultIcon {
            get { return _DefaultIcon; }
            set {
                _DefaultIcon = value;
                if(TaskbarIcon != null && _Shown == null)
                    TaskbarIcon.Icon = value;
            }
        }

        /// <summary>
        /// Gets the icons by category.
        /// </summary>
        public IDictionary<string, Uri> Icons { get; private set; }

        public static Icon NewIcon(Uri uri, System.Drawing.Size size) {
            StreamResourceInfo info = Application.GetResourceStream(uri);
            using(info.Stream) {
                return new Icon(info.Stream, size);
            }
        }

        public void Start(Notification notification) {
            Uri uri;
            if(notification.Category == null || !Icons.TryGetValue(notification.Category, out uri)) return;
            TaskbarIcon.Icon = NewIcon(uri, DefaultIcon.Size);
            _Shown = notification;
        }

        public void Stop(Notification notification) {
            if(_Shown == null || _Shown.Id != notification.Id) return;
            TaskbarIcon.Icon = DefaultIcon;
            _Shown = null;
        }
    }
}
