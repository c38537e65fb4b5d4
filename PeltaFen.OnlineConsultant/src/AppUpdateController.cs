/*
 * Wraps an updater so the application can check for, download and apply new versions, and shows a
 * single "update available" window in the notifications viewer. The constructor captures the
 * current SynchronizationContext and subscribes to the updater's CheckCompleted. Activate starts
 * monitoring and runs an immediate check. A successful check that finds an update records both
 * versions and, if invitations are allowed, marshals onto the captured context to create or
 * refresh the window. Closing the window clears the reference, so the next invitation builds a new
 * one. State and the update events pass straight through to the updater.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using PeltaFen.OnlineConsultant.Resources;
using PeltaFen.OnlineConsultant.UI.Windows;
using PeltaFen.Updater;
using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant
{
	internal class AppUpdateController : DisposableObject
	{
		/// <summary>
		/// All update events and the State property are forwarded to this instance.
		/// </summary>
		private IUpdater<WhatsNewUpdateInfo> _appUpdater;
		private NotificationsViewerWindow _notificationsViewer;
		/// <summary>
		/// Captured from the constructing thread, so the controller should be created on the thread
		/// that owns the notification windows.
		/// </summary>
		private SynchronizationContext _syncContext;

		/// <summary>
		/// Null whenever no invitation window is open; at most one exists at a time.
		/// </summary>
		private AppUpdaterWindow _updateNotificationWindow;
		/// <summary>
		/// Both versions are set only by a successful check that found an update, and are read when
		/// the window is filled in.
		/// </summary>
		private Version _currentVersion;
		private Version _newVersion;
		private bool _IsActive;

		public AppUpdateController( IUpdater<WhatsNewUpdateInfo> appUpdater, NotificationsViewerWindow notificationsViewer )
		{
			if ( appUpdater == null )
				throw new ArgumentNullException( "appUpdater" );

			if ( notificationsViewer == null )
				throw new ArgumentNullException( "notificationsViewer" );

			_syncContext = SynchronizationContext.Current;
			_notificationsViewer = notificationsViewer;

			_appUpdater = appUpdater;
			// Subscribed before any Check runs, so the check that Activate starts already reaches
			// the handler.
			_appUpdater.CheckCompleted += Updater_CheckCompleted;

			_IsActive = false;
			// Checks still run and record versions while this is false; only the window is
			// suppressed.
			AllowShowUpdateInvintation = false;
			_updateNotificationWindow = null;
			_currentVersion = null;
			_newVersion = null;
		}

		private bool _allowShowUpdateInvintation;
		public bool AllowShowUpdateInvintation
		{
			get { return _allowShowUpdateInvintation; }
			set { _allowShowUpdateInvintation = value; }
		}

		public bool IsUpdating
		{
			get
			{
				CheckDisposed();

				// Only the updating (downloading) state counts as updating.
				return _appUpdater.State == UpdaterStateType.Updating;
			}
		}


		public bool IsActive
		{
			get { return _IsActive; }
			// Both branches return early when the controller is already in the requested state, so
			// setting the same value twice does nothing.
			set
			{
				if(value)
				{
					Activate();
				}
				else
				{
					Deactivate();
				}
			}
		}

		public void CheckUpdate()
		{
			_appUpdater.Check();
		}

		/// <summary>
		/// Runs on whichever thread the updater raises it on. A Fault with an exception is traced
		/// as a warning, and any other status is ignored.
		/// </summary>
		private void Updater_CheckCompleted( object sender, CheckCompletedEventArgs args )
		{
			switch ( args.Status )
			{
				case CompletionStatus.Success:
					
                    if ( args.UpdateAvailable )
					    {
						    // The current version is read from the executing assembly, not from
						    // the updater.
						    _currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
						    _newVersion = _appUpdater.UpdateInfo.AvailableVersion;

						    TryShowUpdateInvitationInSyncContext();
					    }
					
                    break;

				case CompletionStatus.Fault:

					// Locking on EventTracer.SyncRoot keeps this trace write from interleaving
					// with other writes to the shared tracer.
					lock ( EventTracer.SyncRoot )
					{
						if ( args.Exception != null )
						{
							EventTracer.TraceData( TraceEventType.Warning, 0, args.Exception );
						}
					}

					break;
			}
		}

		private void TryShowUpdateInvitationInSyncContext()
		{
             if (!AllowShowUpdateInvintation) return;
                
            // Send is synchronous, so the updater's callback thread waits until the window has
            // been shown or refreshed.
            _syncContext.Send( o => TryShowUpdateInvitation(), null );
		}

		/// <summary>
		/// Failures while building the window are traced as errors and do not propagate back
		/// through Send into the updater's callback.
		/// </summary>
		private void TryShowUpdateInvitation()
		{
			try
			{
				ShowUpdateInvitation();
			}
			catch ( Exception ex )
			{
				EventTracer.TraceData( TraceEventType.Error, 0, ex );
			}
		}

		private void ShowUpdateInvitation()
		{
			var isNewWindow = false;

			if ( _updateNotificationWindow == null )
			{
				isNewWindow = true;

				_updateNotificationWindow = new AppUpdaterWindow();

				_updateNotificationWindow.Closed += _UpdateNotificationWindow_Closed;
			}

			_updateNotificationWindow.CurrentVersion = _currentVersion.ToString();
			_updateNotificationWindow.NewVersion = _newVersion.ToString();

			// The window is added to the viewer only when it was just created, so a repeated check
			// refreshes the version texts without adding it a second time.
			if ( isNewWindow )
			{
				_notificationsViewer.AddWindowFirst( _updateNotificationWindow );
			}
		}

		private void _UpdateNotificationWindow_Closed( object sender, EventArgs e )
		{
			if ( _updateNotificationWindow == null )
				return;

			// Unhooking first lets the closed window be released; the next invitation then creates
			// a fresh one.
			_updateNotificationWindow.Closed -= _UpdateNotificationWindow_Closed;
			_updateNotificationWindow = null;
		}

		public void Activate()
		{
			CheckDisposed();

			if ( _IsActive )
				return;

			// Monitoring starts first, and then a check runs at once instead of waiting for the
			// monitor.
			_appUpdater.StartMonitoring();
			_appUpdater.Check();

			_IsActive = true;
		}

		public void Deactivate()
		{
			CheckDisposed();

			if ( !_IsActive )
				return;

			// Any running check or download is cancelled before monitoring stops.
			_appUpdater.Cancel();
			_appUpdater.StopMonitoring();

			_IsActive = false;
		}

		public void CancelUpdate()
		{
			CheckDisposed();

			_appUpdater.Cancel();
		}

		public void Update()
		{
			CheckDisposed();

			_appUpdater.Update();
		}

		public void ApplyUpdate( bool restartApp = false )
		{
			// Only a DownloadPackageUpdater exposes the downloaded file's path; any other updater
			// type makes this method throw.
			var appUpdater = _appUpdater as DownloadPackageUpdater;
			if ( appUpdater == null )
			{
				throw new InvalidOperationException();
			}

			string args;
			if ( restartApp )
			{
				args = @"/SILENT /SP- /STARTAPP";
			}
			else
			{
				args = @"/SILENT /SP-";
			}

			// Starts the downloaded file with the switch string chosen above; /STARTAPP is
			// appended only when a restart is requested.
			Process.Start( appUpdater.UpdateFilePath, args );
		}

		protected override void Dispose( bool disposing )
		{
			if ( IsDisposed )
				return;

			try
			{
				// Deactivation runs inside a catch-all, so a failure to cancel or stop monitoring
				// does not prevent the updater from being disposed.
				IsActive = false;
			}
			catch { }

			if ( _appUpdater is IDisposable )
			{
				( (IDisposable)_appUpdater ).Dispose();
			}

			// References are cleared only on an explicit Dispose, not when called from a
			// finalizer.
			if ( disposing )
			{
				_appUpdater = null;
				_updateNotificationWindow = null;
				_currentVersion = null;
				_newVersion = null;
				_syncContext = null;
			}

			base.Dispose( disposing );
		}


		/// <summary>
		/// Handlers are attached directly to the updater, so they receive its events on whatever
		/// thread the updater raises them.
		/// </summary>
		public event CompletedEventHandler UpdateCompleted
		{
			add { _appUpdater.UpdateCompleted += value; }
			remove { _appUpdater.UpdateCompleted -= value; }
		}

		public event ProgressChangedEventHandler UpdateProgressChanged
		{
			add { _appUpdater.UpdateProgressChanged += value; }
			remove { _appUpdater.UpdateProgressChanged -= value; }
		}

		public event CheckCompletedEventHandler CheckCompleted
		{
			add { _appUpdater.CheckCompleted += value; }
			remove { _appUpdater.CheckCompleted -= value; }
		}

		public UpdaterStateType State
		{
			get { return _appUpdater.State; }
		}

		public event EventHandler StateChanged
		{
			add { _appUpdater.StateChanged += value; }
			remove { _appUpdater.StateChanged -= value; }
		}
	}
}
