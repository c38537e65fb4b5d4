/*
 * Plays a sound for a notification. Sounds maps a category to the sound's Uri; only categories
 * that Filter holds are played (no Filter plays nothing). The one player plays the latest
 * notification's sound and stops when that notification stops. A failure of the player is
 * reported through NotificationFailed for the notification being played.
 */
namespace PeltaFen.Media.Notifications {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a channel that plays a sound for a <see cref="Notification"/>.
    /// </summary>
    public class SoundNotificator : INotificator {
        public event EventHandler<NotificationExceptionEventArgs> NotificationFailed;

        ISimpleMediaPlayer _Player;
        Notification _Playing;

        public SoundNotificator(ISimpleMediaPlayer player) {
            _Player = player;
            _Player.MediaFailed += new EventHandler<ExceptionEventArgs>(Player_MediaFailed);
            Sounds = new Dictionary<string, Uri>();
        }

        /// <summary>
        /// Gets the sounds by category.
        /// </summary>
        public IDictionary<string, Uri> Sounds { get; private set; }

        public CategoryFilter Filter { get; set; }

        public void Start(Notification notification) {
            Uri sound;
            if(Filter == null || !Filter.Categories.Contains(notification.Category)) return;
            if(!Sounds.TryGetValue(notification.Category, out sound)) return;
            _Playing = notification;
            _Player.Open(sound);
            _Player.Play();
        }

        public void Stop(Notification notification) {
            // A newer notification's sound keeps playing when an older one stops.
            if(_Playing == null || _Playing.Id != notification.Id) return;
            _Player.Stop();
            _Playing = null;
        }

        void Player_MediaFailed(object sender, ExceptionEventArgs e) {
            if(_Playing != null && NotificationFailed != null)
                NotificationFailed(this, new NotificationExceptionEventArgs(_Playing.Id, e.Error));
        }
    }
}
