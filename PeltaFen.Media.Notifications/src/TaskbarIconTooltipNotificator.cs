/*
 * Shows a notification as a balloon tip of the tray icon: Messages maps a category to the text,
 * Icons to the balloon's icon resource Uri, Title heads every balloon. The balloon is cleared when
 * the notification shown stops.
 */
namespace PeltaFen.Media.Notifications {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using H.NotifyIcon;

    /// <summary>
    /// Represents a channel that shows a balloon tip of a <see cref="H.NotifyIcon.TaskbarIcon"/>.
    /// </summary>
    public class TaskbarIconTooltipNotificator : INotificator {
        public event EventHandler<NotificationExceptionEventArgs> NotificationFailed;

        Notification _Shown;

        public TaskbarIconTooltipNotificator() {
            Icons = new Dictionary<string, Uri>();
            Messages = new Dictionary<string, string>();
        }

        public TaskbarIcon TaskbarIcon { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Gets the balloon icons by category.
        /// </summary>
        public IDictionary<string, Uri> Icons { get; private set; }

        /// <summary>
        /// Gets the balloon texts by category.
        /// </summary>
        public IDictionary<string, string> Messages { get; private set; }

        public void Start(Notification notification) {
            string message;
            Uri uri;
            if(notification.Category == null || !Messages.TryGetValue(notification.Category, out message)) return;
            if(Icons.TryGetValue(notification.Category, out uri)) {
                using(Icon icon = TaskbarIconNotificator.NewIcon(uri, new System.Drawing.Size(16, 16))) {
                    TaskbarIcon.ShowNotification(Title, message, customIconHandle: icon.Handle);
                }
            }
            else
                TaskbarIcon.ShowNotification(Title, message);
            _Shown = notification;
        }

        public void Stop(Notification notification) {
            if(_Shown == null || _Shown.Id != notification.Id) return;
            TaskbarIcon.ClearNotifications();
            _Shown = null;
        }
    }
}
