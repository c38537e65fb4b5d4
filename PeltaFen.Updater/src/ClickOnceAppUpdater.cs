#if !N_2_0_50727
using System;
using System.Deployment.Application;
using System.Security.Permissions;
using System.Threading;

namespace PeltaFen.Updater
{
    /// <summary>
    /// Provides functionality to update a ClickOnce (.NET 2.0+) Application.
    /// </summary>
    public class ClickOnceAppUpdater : Updater, IUpdater<UpdateVersionInfo>
    {

        #region Init

        /// <summary>
        /// Initializes a new instance of the <see cref="ClickOnceAppUpdater"/> class.
        /// </summary>
        public ClickOnceAppUpdater()
        {
            AllowDowngrade = false;
            _eventCheckCompleted = new ManualResetEvent(false);
            _eventUpdateCompleted = new ManualResetEvent(false);
            _UpdateInfo = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets whether to allow the installation of a previous version.
        /// </summary>
        /// <value><c>true</c> if downgrade is allowed; otherwise, <c>false</c>.</value>
        public Boolean AllowDowngrade {
            get;
            set;
        }

        private ManualResetEvent _eventCheckCompleted;

        private ManualResetEvent _eventUpdateCompleted;

        private CheckCompletedEventArgs _actionCheckResult;

        private CompletedEventArgs _actionUpdateResult;

        /// <summary>
        /// Get the application deployment manager
        /// </summary>
        protected ApplicationDeployment Deployment
        {
            get { return ApplicationDeployment.CurrentDeployment; }
        }

        #endregion

        #region Interface

        #region Check updates

        /// <summary>
        /// Check for the existence of updates.
        /// </summary>
        /// <returns>Returns an object describing the various versions of the application and the result of operation.</returns>
		protected override CheckCompletedEventArgs DoCheck()
		{

            var deployment = Deployment;

            _eventCheckCompleted.Reset();
            _actionCheckResult = null;
            _UpdateInfo = null;

            deployment.CheckForUpdateCompleted += deployment_CheckForUpdateCompleted;

            try
            {
                deployment.CheckForUpdateAsync();

                try
                {
                    while (!_eventCheckCompleted.WaitOne(250))
                    {
                        if (CancellationPending)
                        {
                            deployment.CheckForUpdateAsyncCancel();
                        }
                    }
                }
                catch (NullReferenceException) { }
                catch (ObjectDisposedException) { }

                if (IsDisposed)
                {
                    return new CheckCompletedEventArgs(CompletionStatus.Cancel);
                }
                else
                {
                    return _actionCheckResult;
                }
            }
            finally
            {
                deployment.CheckForUpdateCompleted -= deployment_CheckForUpdateCompleted;
            }
        }

        void deployment_CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            if (e.Cancelled)
            {
                _actionCheckResult = new CheckCompletedEventArgs(CompletionStatus.Cancel);
            }
            else if (e.Error != null)
            {
                _actionCheckResult = new CheckCompletedEventArgs(CompletionStatus.Fault, e.Error);
            }
            else
            {
                var deployment = Deployment;
                var updateAvailable = e.UpdateAvailable;
                if (updateAvailable) {
                    if (!AllowDowngrade) {
						updateAvailable = e.AvailableVersion > deployment.CurrentVersion && e.AvailableVersion != deployment.UpdatedVersion;
					} else {
						updateAvailable = e.AvailableVersion != deployment.CurrentVersion && e.AvailableVersion != deployment.UpdatedVersion;
					}
				}
				
                _actionCheckResult = new CheckCompletedEventArgs(updateAvailable);

					
                if (updateAvailable) {					
					_UpdateInfo = new UpdateVersionInfo() {
						AvailableVersion = e.AvailableVersion,
						IsUpdateRequired = e.IsUpdateRequired,
						MinimumRequiredVersion = e.MinimumRequiredVersion,
						UpdateSizeBytes = e.UpdateSizeBytes
					};
				} else {
					_UpdateInfo = null;
				}
            }
            _eventCheckCompleted.Set();
        }
        #endregion

        #region Update

        /// <summary>
        /// Perform update
        /// </summary>
        /// <returns>Returns an object describing the result of the operation.</returns>
        protected override CompletedEventArgs DoUpdate()
        {

            var deployment = Deployment;

            deployment.UpdateProgressChanged += deployment_UpdateProgressChanged;
            deployment.UpdateCompleted += deployment_UpdateCompleted;

            try
            {
                _eventUpdateCompleted.Reset();
                _actionUpdateResult = null;

                deployment.UpdateAsync();

                try
                {
                    while (!_eventUpdateCompleted.WaitOne(250))
                    {
                        if (CancellationPending)
                        {
                            deployment.UpdateAsyncCancel();
                        }
                    }
                }
                catch (NullReferenceException) { }
                catch (ObjectDisposedException) { }

                if (IsDisposed)
                {
                    return new CompletedEventArgs(CompletionStatus.Cancel);
                }
                else
                {
                    return _actionUpdateResult;
                }
            }
            finally
            {
                deployment.UpdateProgressChanged -= deployment_UpdateProgressChanged;
                deployment.UpdateCompleted -= deployment_UpdateCompleted;
            }
        }


        void deployment_UpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            var deployment = Deployment;
            if (CancellationPending)
            {
                deployment.UpdateAsyncCancel();
                return;
            }
            if (ReportsUpdateProgress)
            {
                OnUpdateProgressChanged(new ProgressChangedEventArgs(e.ProgressPercentage));
            }
        }

        void deployment_UpdateCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            if (e.Cancelled)
            {
                _actionUpdateResult = new CompletedEventArgs(CompletionStatus.Cancel);
            }
            else if (e.Error != null)
            {
                _actionUpdateResult = new CompletedEventArgs(CompletionStatus.Fault, e.Error);
            }
            else
            {
				_actionUpdateResult = new CompletedEventArgs();
				_UpdateInfo = null;
            }
            _eventUpdateCompleted.Set();
        }
        #endregion

        #region IDispose

        /// <summary>
        /// Releases all resources used by this <see cref="ClickOnceAppUpdater"/>.
        /// </summary>
        /// <param name="disposing">
        /// If set to <c>true</c>  called from the <see cref="IDisposable.Dispose"/> method, 
        /// <c>false</c> - called from the finalizer .
        /// </param>
        protected override void Dispose(Boolean disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            Disposing = true;
            _eventCheckCompleted.Set();
            _eventCheckCompleted.Dispose();
            _eventUpdateCompleted.Set();
            _eventUpdateCompleted.Dispose();
            if (disposing)
            {
                _eventCheckCompleted = null;
                _eventUpdateCompleted = null;
                _actionCheckResult = null;
                _actionUpdateResult = null;
				_UpdateInfo = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #endregion

		/// <summary>
		/// Gets information about the available update.
		/// </summary>
		public UpdateVersionInfo UpdateInfo
		{
			get
			{
				CheckDisposed();
				return _UpdateInfo;
			}
		}

		private UpdateVersionInfo _UpdateInfo;
    }
}
#endif
