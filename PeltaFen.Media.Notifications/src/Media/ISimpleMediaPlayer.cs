/*
 * The few media player members the notifications use: open a sound, play and stop it, and the
 * player's events. The program's SimpleMediaPlayer gives them over WPF's MediaPlayer.
 */
namespace PeltaFen.Media {
    using System;

    /// <summary>
    /// Represents a simple media player.
    /// </summary>
    public interface ISimpleMediaPlayer {
        event EventHandler MediaOpened;

        event EventHandler MediaEnded;

        event EventHandler<ExceptionEventArgs> MediaFailed;

        Uri Source { get; }

        void Open(Uri url);

        void Play();

        void Stop();
    }
}
