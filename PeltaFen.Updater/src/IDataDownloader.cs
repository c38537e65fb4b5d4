using System;

namespace PeltaFen.Updater
{
    /// <summary>
    /// Shared by the downloader and the updater for their progress events.
    /// </summary>
    public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs args);

    /// <summary>Downloader</summary>
    public interface IDataDownloader
    {
        /// <summary>Download task completion event</summary>
        event CompletedEventHandler DownloadCompleted;
        /// <summary>Downloading progress changed event</summary>
        event ProgressChangedEventHandler DownloadProgressChanged;


        /// <summary>Target path to download to</summary>
        string TargetPath { get; set; }
        /// <summary>Source URI to download from</summary>
        Uri SourceUri { get; set; }
        /// <summary>Flag signaling that updater is cancelling current operation</summary>
        bool CancellationPending { get; }
        /// <summary>Flag signaling that updater is currently doing some work</summary>
        bool IsBusy { get; }


        /// <summary>Begin download</summary>
        void Download();
        /// <summary>Cancel download</summary>
        void Cancel();
    }
}
