/*
 * Tests of the notification job: a notification started through NotificationManager reaches the
 * SoundNotificator, which plays the sound of its category through the media player, stops it and
 * reports the player's failure. The player is a recording ISimpleMediaPlayer (WPF's MediaPlayer
 * isn't in Mono).
 */
using System;
using System.Collections.Generic;
using PeltaFen.Media;
using PeltaFen.Media.Notifications;
using Xunit;

namespace Notifications.Tests
{
	public class NotificationTests
	{
		/// <summary>
		/// Records Open, Play and Stop in call order. Fail raises MediaFailed as a player would on
		/// a playback error; MediaOpened and MediaEnded are never raised.
		/// </summary>
		class RecordingPlayer : ISimpleMediaPlayer
		{
			public readonly List<string> Calls = new List<string>();
			public event EventHandler MediaOpened;
			public event EventHandler MediaEnded;
			public event EventHandler<ExceptionEventArgs> MediaFailed;
			public Uri Source { get; private set; }
			public void Open(Uri url) { Source = url; Calls.Add("Open " + url); }
			public void Play() { Calls.Add("Play"); }
			public void Stop() { Calls.Add("Stop"); }
			public void Fail(Exception error) { MediaFailed(this, new ExceptionEventArgs(error)); }
		}

		static readonly Uri ClientsSound = new Uri("file:///sounds/clients.wav");
		static readonly Uri OperatorsSound = new Uri("file:///sounds/operators.wav");

		// As AppManager joins them: a manager, a sound notificator added to it, sounds per group
		// and a filter of the groups to be heard.
		static NotificationManager NewManager(RecordingPlayer player, params string[] heard)
		{
			// The filter holds only the categories passed in heard; each of the two sounds is
			// keyed by its category.
			var manager = new NotificationManager();
			var sound = new SoundNotificator(player);
			sound.Sounds.Add("clients", ClientsSound);
			sound.Sounds.Add("operators", OperatorsSound);
			var filter = new CategoryFilter();
			foreach (var category in heard)
				filter.Categories.Add(category);
			sound.Filter = filter;
			manager.Notificators.Add(sound);
			return manager;
		}

		[Fact]
		public void NotificationPlaysTheSoundOfItsCategoryUntilItStops()
		{
			var player = new RecordingPlayer();
			var manager = NewManager(player, "clients");

			// Notify returns an id and has already opened and started the sound by the time it
			// returns.
			int id = manager.Notify("clients");
			Assert.Equal(new[] { "Open " + ClientsSound, "Play" }, player.Calls);

			manager.StopNotification(id);
			Assert.Equal(new[] { "Open " + ClientsSound, "Play", "Stop" }, player.Calls);
			// A stopped notification is removed from the manager's list.
			Assert.Empty(manager.Notifications);
		}

		[Fact]
		public void CategoryOutsideTheFilterPlaysNothing()
		{
			var player = new RecordingPlayer();
			var manager = NewManager(player, "clients");
			// "operators" is outside the filter and a null category matches nothing, so neither
			// opens the player.
			manager.StopNotification(manager.Notify("operators"));
			manager.StopNotification(manager.Notify(null));

			// A notificator with no Filter set also plays nothing, checked here through the
			// constructor that takes notificators.
			var unfiltered = new SoundNotificator(player);
			unfiltered.Sounds.Add("clients", ClientsSound);
			var other = new NotificationManager(new INotificator[] { unfiltered });
			other.StopNotification(other.Notify("clients"));

			Assert.Empty(player.Calls);
		}

		[Fact]
		public void StoppingAnOlderNotificationLeavesTheNewerSoundPlaying()
		{
			var player = new RecordingPlayer();
			var manager = NewManager(player, "clients", "operators");
			int older = manager.Notify("clients");
			manager.Notify("operators");

			// Stopping the older notification sends no Stop, because the player is now playing the
			// newer sound.
			manager.StopNotification(older);
			Assert.Equal(new[] { "Open " + ClientsSound, "Play", "Open " + OperatorsSound, "Play" }, player.Calls);

			manager.StopAllNotifications();
			// Stopping all notifications stops the playing sound and empties the list.
			Assert.Equal("Stop", player.Calls[player.Calls.Count - 1]);
			Assert.Empty(manager.Notifications);
		}

		[Fact]
		public void PlayerFailureRaisesNotificationFailedForThePlayingNotification()
		{
			var player = new RecordingPlayer();
			var manager = NewManager(player, "clients");
			var failures = new List<NotificationExceptionEventArgs>();
			manager.NotificationFailed += (s, e) => failures.Add(e);
			var error = new System.IO.FileNotFoundException();

			int id = manager.Notify("clients");
			// The failure while playing is reported with this notification's id; the one after
			// StopNotification is not reported, hence Single.
			player.Fail(error);
			manager.StopNotification(id);
			player.Fail(new Exception("after stop"));

			var failure = Assert.Single(failures);
			Assert.Equal(id, failure.Id);
			Assert.Same(error, failure.Error);
		}

		[Fact]
		public void FailureOfANotificatorGivenToTheConstructorIsForwarded()
		{
			var player = new RecordingPlayer();
			var sound = new SoundNotificator(player);
			sound.Sounds.Add("clients", ClientsSound);
			sound.Filter = new CategoryFilter();
			sound.Filter.Categories.Add("clients");
			// A notificator passed to the constructor has its failures forwarded, as one added
			// through Notificators does.
			var manager = new NotificationManager(new INotificator[] { sound });
			var failures = new List<NotificationExceptionEventArgs>();
			manager.NotificationFailed += (s, e) => failures.Add(e);

			int id = manager.Notify("clients");
			player.Fail(new Exception("no sound card"));

			Assert.Equal(id, Assert.Single(failures).Id);
		}
	}
}
