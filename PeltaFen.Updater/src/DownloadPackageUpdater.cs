/*
 * Updates an application by downloading a package over HTTP, with two phases that share state
 * through the parsed update description. DoCheck downloads the description file from UpdateInfoUri
 * into DestinationDirectory, and its completion handler parses it into _applicationInfo before
 * deleting the file. DoUpdate needs that parsed description: it downloads the package it names and
 * then verifies the file's length and MD5 checksum. Each phase starts an asynchronous download and
 * blocks on a ManualResetEvent until the matching handler stores a result and signals. Dispose
 * also signals both events, so a blocked call returns Cancel instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Security.Cryptography;

namespace PeltaFen.Updater
{


    /// <summary>
    /// Provides functionality to update an Application, which downloaded via web.
    /// </summary>
    public class DownloadPackageUpdater : Updater, IUpdater<WhatsNewUpdateInfo>
    {

        #region Init

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadPackageUpdater"/> class.
        /// </summary>
        public DownloadPackageUpdater(HttpClient webClient)
        {
            // A null client is rejected here, because every later download goes through it.
            if (webClient == null)
            {
                throw new ArgumentNullException();
            }
            _eventCheckCompleted = new ManualResetEvent(false);
            _eventUpdateCompleted = new ManualResetEvent(false);
            // The attempt-counting wrapper retries a failed download, up to five tries by default;
            // AttemptCount can change this later.
            _downloader = new DataDownloaderWithAttemptCounter(new WebClientDataDownloader(webClient));
            _downloader.AttemptCount = 5;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets current version number of the application.
        /// </summary>
        public Version CurrentVersion
        {
            get
            {
                CheckDisposed();
                return _CurrentVersion;
            }
            set
            {
                CheckDisposed();
                _CurrentVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets Uri of file with describe information about updates.
        /// </summary>
        public Uri UpdateInfoUri
        {
            get
            {
                CheckDisposed();
                return _UpdateInfoUri;
            }
            set
            {
                CheckDisposed();
                _UpdateInfoUri = value;
            }
        }


        /// <summary>
        /// Gets or sets updates load path.
        /// </summary>
        public String DestinationDirectory
        {
            get
            {
                CheckDisposed();
                return _DestinationDirectory;
            }
            set
            {
                CheckDisposed();
                _DestinationDirectory = value;
            }
        }

        /// <summary>
        /// Gets path to file downloads for update.
        /// </summary>
        public String UpdateFilePath
        {
            get
            {
                CheckDisposed();
                return Path.Combine(DestinationDirectory, Path.GetFileName(_applicationInfo.UpdateFile.LocalPath));
            }
        }

        private String AppInfoPath
        {
            get
            {
                // Local copy of the description file, named after the last segment of
                // UpdateInfoUri. The check handler reads it and then deletes it.
                return Path.Combine(DestinationDirectory, Path.GetFileName(UpdateInfoUri.LocalPath));
            }
        }
        #endregion

        #region Interface

        /// <summary>
        /// Both events start unsignaled. DoCheck and DoUpdate reset them before each download, and
        /// their handlers or Dispose set them.
        /// </summary>
        private ManualResetEvent _eventCheckCompleted;

        private ManualResetEvent _eventUpdateCompleted;

        private CheckCompletedEventArgs _actionCheckResult;

        private CompletedEventArgs _actionUpdateResult;

        /// <summary>
        /// Parsed update description. DoCheck clears it, and it is only set when parsing succeeds.
        /// DoUpdate and UpdateInfo treat null as "no successful check".
        /// </summary>
        private AppUpdateInfo _applicationInfo;

        private DataDownloaderWithAttemptCounter _downloader;

        #region Properties


        /// <summary>
        /// Gets or sets the number of attempts to download a file from the Internet before you make a decision about error downloading.
        /// </summary>
        public Int32 AttemptCount
        {

            get
            {
                CheckDisposed();
                return _downloader.AttemptCount;
            }
            set
            {
                CheckDisposed();
                _downloader.AttemptCount = value;
            }
        }

        #endregion

        #region Check updates

        /// <summary>
        /// Check for the existence of updates.
        /// </summary>
        /// <returns>Returns an object describing the various versions of the application and the result of operation.</returns>
        protected override CheckCompletedEventArgs DoCheck()
        {

            // The handler is subscribed before the download starts so a fast completion is not
            // missed. The finally block unsubscribes it so it never fires during DoUpdate.
            _downloader.DownloadCompleted += webClient_CheckForUpdateCompleted;

            _eventCheckCompleted.Reset();
            _actionCheckResult = null;
            // Clearing the previous description means a cancelled or failed check leaves DoUpdate
            // refusing to run.
            _applicationInfo = null;
            try
            {

                _downloader.SourceUri = UpdateInfoUri;
                _downloader.TargetPath = AppInfoPath;
                _downloader.Download();

                // Waits without a timeout; only the completion handler or Dispose releases this
                // thread.
                _eventCheckCompleted.WaitOne();

                // Dispose signals the event to wake this thread, so a disposed updater reports
                // Cancel and discards any stored result.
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
                _downloader.DownloadCompleted -= webClient_CheckForUpdateCompleted;
            }
        }

        void webClient_CheckForUpdateCompleted(object sender, CompletedEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }

            if (args.Status == CompletionStatus.Cancel)
            {
                _actionCheckResult = new CheckCompletedEventArgs(CompletionStatus.Cancel);
            }
            else if (args.Exception != null)
            {
                _actionCheckResult = new CheckCompletedEventArgs(CompletionStatus.Fault, args.Exception);
            }
            else
            {
                try
                {
                    // Reached only when the download neither was cancelled nor reported an
                    // exception.
                    String data = File.ReadAllText(AppInfoPath);

                    _applicationInfo = new AppUpdateInfoParser().Parse(data);

                    _actionCheckResult = new CheckCompletedEventArgs(CurrentVersion < _applicationInfo.Version);
                }
                catch (Exception e)
                {
                    // A read or parse failure becomes a Fault result, so the waiting DoCheck still
                    // gets an answer.
                    _actionCheckResult = new CheckCompletedEventArgs(CompletionStatus.Fault, e);
                }
                finally
                {
                    //Cleanup
                    File.Delete(AppInfoPath);
                }
            }
            // Signals in every branch except the disposed early return, where Dispose has already
            // set the event.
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
            // Guards the precondition that a successful check has run, because UpdateFilePath and
            // the size and checksum tests all read _applicationInfo.
            if (_applicationInfo == null)
            {
                return new CompletedEventArgs(CompletionStatus.Fault, new Exception("Check the updates have not been performed!"));
            }

            _downloader.DownloadCompleted += webClient_UpdateCompleted;
            _downloader.DownloadProgressChanged += webClient_UpdateProgressChanged;

            _eventUpdateCompleted.Reset();
            _actionUpdateResult = null;
            try
            {
                var filePath = UpdateFilePath;

                // A leftover file from an earlier attempt is removed before downloading, so the
                // later length and checksum tests judge only the new download.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                _downloader.SourceUri = _applicationInfo.UpdateFile;
                _downloader.TargetPath = filePath;
                _downloader.Download();

                _eventUpdateCompleted.WaitOne();

                if (IsDisposed)
                {
                    return new CompletedEventArgs(CompletionStatus.Cancel);
                }
                return _actionUpdateResult;
            }
            finally
            {
                _downloader.DownloadCompleted -= webClient_UpdateCompleted;
                _downloader.DownloadProgressChanged -= webClient_UpdateProgressChanged;
            }
        }

        void webClient_UpdateProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }

            // Progress is forwarded unchanged, and only when the base class reports progress.
            if (ReportsUpdateProgress)
            {
                OnUpdateProgressChanged(args);
            }
        }

        void webClient_UpdateCompleted(object sender, CompletedEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }

            if (args.Status == CompletionStatus.Cancel)
            {
                _actionUpdateResult = new CompletedEventArgs(CompletionStatus.Cancel);
            }
            else if (args.Exception != null)
            {
                _actionUpdateResult = new CompletedEventArgs(CompletionStatus.Fault, args.Exception);
            }
            else
            {
                try
                {
                    var fileinfo = new FileInfo(UpdateFilePath);

                    // The length is checked first. If Size is 1048576, a file of exactly 1048576
                    // bytes goes on to the MD5 check, and any other length is a Fault.
                    if (fileinfo.Length == _applicationInfo.Size)
                    {
                        if (!ValidateChecksum())
                        {
                            // A file whose checksum does not match is deleted, so UpdateFilePath
                            // never points at a bad package after a checksum failure.
                            File.Delete(UpdateFilePath);
                            _actionUpdateResult = new CompletedEventArgs(CompletionStatus.Fault, new CryptographicException("Invalid checksum!"));
                        }
                        else
                        {
                            // Success means the package sits at UpdateFilePath with the expected
                            // length and checksum.
                            _actionUpdateResult = new CompletedEventArgs();
                        }
                    }
                    else
                    {
                        _actionUpdateResult = new CompletedEventArgs(CompletionStatus.Fault, new Exception("Incorrect length of the downloaded file!"));
                    }
                }
                catch (Exception e)
                {
                    _actionUpdateResult = new CompletedEventArgs(CompletionStatus.Fault, e);
                }
            }
            _eventUpdateCompleted.Set();
        }

        private Boolean ValidateChecksum()
        {
            String checksum;
            using (var stream = File.OpenRead(UpdateFilePath))
            {
                var md5 = new MD5CryptoServiceProvider();
                var currentChecksum = md5.ComputeHash(stream);
                // BitConverter produces hyphen-separated uppercase hex such as AB-CD-EF. Removing
                // the hyphens gives the 32-character form that is compared with the description.
                checksum = BitConverter.ToString(currentChecksum).Replace("-", String.Empty);
            }
            // Case-insensitive comparison lets the description give the checksum in either
            // lowercase or uppercase hex.
            return String.Equals(_applicationInfo.CheckSum, checksum, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region IDispose

        /// <summary>
        /// Releases all resources used by this <see cref="DownloadPackageUpdater"/>.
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
            // The events are set before being disposed, which releases any thread blocked in
            // DoCheck or DoUpdate.
            Disposing = true;
            _eventCheckCompleted.Set();
            _eventCheckCompleted.Dispose();
            _eventUpdateCompleted.Set();
            _eventUpdateCompleted.Dispose();
            _downloader.Dispose();
            // Managed references are dropped only on an explicit Dispose, not from the finalizer.
            if (disposing)
            {
                _eventCheckCompleted = null;
                _eventUpdateCompleted = null;
                _actionCheckResult = null;
                _actionUpdateResult = null;
                _CurrentVersion = null;
                _UpdateInfoUri = null;
                _DestinationDirectory = null;
                _applicationInfo = null;
                _eventCheckCompleted = null;
                _eventUpdateCompleted = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #endregion

		/// <summary>
		/// Cancels any pending or current operations on the updating
		/// </summary>
		public override void Cancel()
		{
			CheckDisposed();        
			// The downloader is cancelled only while an operation runs; the base class then
			// handles its own cancellation state.
			if (IsBusy)
            {
				_downloader.Cancel();
			}
			base.Cancel();
		}


        /// <summary>
        /// Gets information about the available update.
        /// </summary>
        public WhatsNewUpdateInfo UpdateInfo
        {
            get
            {
                CheckDisposed();
                if (_applicationInfo == null)
                {
                    return null;
                }
                // A new object is built on each call from the parsed description. IsUpdateRequired
                // is the same strict version comparison used by the check.
                var whatsNew = new WhatsNewUpdateInfo {
                    UpdateSizeBytes = _applicationInfo.Size, 
                    AvailableVersion = _applicationInfo.Version, 
                    IsUpdateRequired = CurrentVersion < _applicationInfo.Version
                };
                // News is keyed by neutral culture, so a specific culture such as en-US is reduced
                // to its parent, en, and a neutral culture is used as is.
                var culture = CultureInfo.CurrentUICulture.IsNeutralCulture
                                     ? CultureInfo.CurrentUICulture
                                     : CultureInfo.CurrentUICulture.Parent;
                List<String> news;
                // With no entry for the culture, WhatsNew is left at its default, while the size
                // and version fields are still filled in.
                if (_applicationInfo.News.TryGetValue(culture, out news))
                {
                    whatsNew.WhatsNew = news;
                }
                return whatsNew;
            }
        }

        private Version _CurrentVersion;

        private Uri _UpdateInfoUri;

        private String _DestinationDirectory;

	}
}
