/*
 * Wraps the WPF MediaPlayer so callers can use it through ISimpleMediaPlayer. Each interface
 * member forwards straight to the base player. The failure event is re-raised with the
 * PeltaFen.Media argument type instead of the WPF one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using PeltaFen.Media;
using PeltaFen.Media.Notifications;
using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.Media
{
    /// <summary>
    /// Simple proxy implementation. Used to keep <see cref="MediaPlayer"/> class more hidden 
    /// and independed of wide.
    /// </summary>
    public class SimpleMediaPlayer : MediaPlayer, ISimpleMediaPlayer
    {
        /// <summary>
        /// Constructs object.
        /// </summary>
        public SimpleMediaPlayer()
        {
            // Subscribes once per instance, so every WPF failure reaches the hiding MediaFailed
            // event declared below.
            base.MediaFailed += new EventHandler<System.Windows.Media.ExceptionEventArgs>(SimpleMediaPlayer_MediaFailed);
        }

        private void SimpleMediaPlayer_MediaFailed(object sender, System.Windows.Media.ExceptionEventArgs e)
        {
            // With no subscriber the failure is dropped; otherwise the inner ErrorException is
            // carried into the new argument object.
            if (MediaFailed != null)
                MediaFailed(this, new PeltaFen.Media.ExceptionEventArgs(e.ErrorException));
        }

        public new event EventHandler<PeltaFen.Media.ExceptionEventArgs> MediaFailed;

        #region ISimpleMediaPlayer

        void ISimpleMediaPlayer.Open(Uri url)
        {
            base.Open(url);
        }

        void ISimpleMediaPlayer.Play()
        {
            base.Play();
        }

        void ISimpleMediaPlayer.Stop()
        {
            base.Stop();
        }

        Uri ISimpleMediaPlayer.Source
        {
            get { return base.Source; }
        }

        /// <summary>
        /// Handlers go straight onto the base player's event, so removing one through the interface
        /// detaches it from the player itself.
        /// </summary>
        event EventHandler ISimpleMediaPlayer.MediaEnded
        {
            add { base.MediaEnded += value; }
            remove { base.MediaEnded -= value; }
        }

        event EventHandler ISimpleMediaPlayer.MediaOpened
        {
            add { base.MediaOpened += value; }
            remove { base.MediaOpened -= value; }
        }

        #endregion
    }
}
