/*
 * Downloads through the given HttpClient and resumes from an existing target file. Bytes already
 * in the target are skipped by setting the client's start position, and new bytes go to a
 * temporary file beside it. On completion the temporary file is appended to the target and
 * deleted. Progress is reported as a percentage of the whole file, counting the bytes already on
 * disk. Completion is reported as Cancel, Fault or success through the base class events, and
 * Dispose also disposes the client.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;

namespace PeltaFen.Updater
{
    public class WebClientDataDownloader : DataDownloader
    {
        
        private HttpClient _webClient;

        public WebClientDataDownloader(HttpClient webClient)
        {
            if (webClient == null)
            {
                throw new ArgumentNullException("webClient");
            }

            TempFileExtension = ".tmp";
            
            _webClient = webClient;
            _webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            _webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_ProgressChanged);
        }

        #region Methods

        /// <summary>
        /// Stops the client's transfer only when one is running, then sets the base cancellation
        /// flag.
        /// </summary>
        public override void Cancel()
        {
            CheckDisposed();

            if (_webClient.IsBusy)
            {
                _webClient.CancelAsync();
            }

            base.Cancel();
        }

        #endregion

        #region Properties

        private string _TempFileExtension;

        public string TempFileExtension
        {
            get
            {
                CheckDisposed();
                return _TempFileExtension;
            }
            set
            {
                CheckDisposed();
                _TempFileExtension = value;
            }
        }


        public override bool IsBusy
        {
            get
            {
                CheckDisposed();
                return _webClient.IsBusy;
            }
        }

        private string TempFilePath
        {
            get
            {
                // For example, a target of update.zip with the default .tmp extension gives
                // update.zip.tmp.
                return string.Format("{0}{1}", TargetPath, TempFileExtension);
            }
        }

        #endregion

        #region Methods

        public override void Download()
        {
            CheckDisposed();

            try
            {
                // The target itself, not the temp file, holds the bytes of earlier attempts, so
                // its length is the resume offset. A 400 byte target makes the client start at
                // byte 400.
                FileInfo targetFileInfo = new FileInfo(TargetPath);
                
				if (targetFileInfo.Exists)
				{
					// we are resuming from the point where we stopped
					
					_startDownloadingPosition = targetFileInfo.Length;
					_webClient.StartPosition = _startDownloadingPosition;
				}
				else
				{
					// a new download: no range left from the previous one
					_startDownloadingPosition = 0;
					_webClient.StartPosition = 0;
				}
                
                _webClient.DownloadFileAsync(SourceUri, TempFilePath);
            }
            catch (Exception exc)
            {
                // Any failure to check the file or start the download surfaces as
                // InvalidOperationException, with the original as the inner exception.
                throw new InvalidOperationException("The operation cannot be performed", exc);
            }
        }

        private long _startDownloadingPosition;

        #endregion

        #region Data webClient event handlers

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }

            CompletedEventArgs pargs;

            // If the download was cancelled, stop further processing
            if (args.Cancelled)
            {
                // Nothing is appended, and the temp file is left on disk.
                pargs = new CompletedEventArgs(CompletionStatus.Cancel, null);
            }
            else
            {
                Exception error = args.Error;
                try
                {
                    // Concatenate the temp file with the target file
					using(FileStream target = new FileStream(TargetPath, FileMode.Append, FileAccess.Write)) {
						// copy
						using(FileStream temp = new FileStream(TempFilePath, FileMode.OpenOrCreate, FileAccess.Read)) {
							// This runs on faults as well as on success, so the bytes received before
							// an error stay in the target and a retry resumes after them. OpenOrCreate
							// yields an empty stream when no temp file was written, so nothing is
							// appended then.
							temp.CopyTo(target);
						}
					}
					
                    File.Delete(TempFilePath);
                }
                catch (Exception exc)
                {
                    // A target that can't be written fails the download rather than
                    // escaping on the client's thread.
                    error = error ?? exc;
                }

                pargs = (error != null) ?
                    new CompletedEventArgs(CompletionStatus.Fault, error) :
                    new CompletedEventArgs();
            }

            OnDownloadCompleted(pargs);
        }

        private void webClient_ProgressChanged(object sender, DownloadProgressChangedEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }
			
			long totalBytes = _startDownloadingPosition + args.BytesReceived;
			
			// A resumed request receives only the rest of the file, so the whole file is the bytes
			// on disk plus TotalBytesToReceive. With 400 bytes already on disk and 100 of the
			// remaining 200 received, this gives 500 / 600 * 100 = 83.3, which the int cast below
			// truncates to 83.
			double percentageCompleted = (double)totalBytes / (_startDownloadingPosition + args.TotalBytesToReceive) * 100;
						
            OnDownloadProgressChanged(new ProgressChangedEventArgs((int)percentageCompleted));
        }

        #endregion

        #region IDisposable

        ~WebClientDataDownloader()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            _webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            _webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(webClient_ProgressChanged);
            // The client passed to the constructor is disposed here, so the downloader owns it
            // from construction on.
            _webClient.Dispose();

            if (disposing)
            {
                _webClient = null;
                _startDownloadingPosition = 0;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
