using System;

namespace PeltaFen.Updater
{
    /// <summary>Update Check Complete event</summary>
    public delegate void CheckCompletedEventHandler(object sender, CheckCompletedEventArgs args);


    /// <summary>Updater</summary>
    public interface IUpdater
    {
        /// <summary>Update check complete event</summary>
        event CheckCompletedEventHandler CheckCompleted;
        /// <summary>Update complete event</summary>
        event CompletedEventHandler UpdateCompleted;
        /// <summary>Update progress changed event</summary>
        event ProgressChangedEventHandler UpdateProgressChanged;
        /// <summary>Updater state changed event</summary>
        event EventHandler StateChanged;


        /// <summary>Updater state</summary>
        UpdaterStateType State { get; }
        /// <summary>Flag signaling that updater should report update progress</summary>
        bool ReportsUpdateProgress { get; set; }
        /// <summary>Flag signaling that updater is cancelling current operation</summary>
        bool CancellationPending { get; }
        /// <summary>Check interval</summary>
        TimeSpan CheckInterval { get; set; }


        /// <summary>Check for updates</summary>
        void Check();
        /// <summary>Check and update to latest version</summary>
        void Update();
        /// <summary>Cancel update process</summary>
        void Cancel();
        /// <summary>Start periodic updates checks</summary>
        void StartMonitoring();
        /// <summary>Stop periodic updates checks</summary>
        void StopMonitoring();
    }

    /// <summary>Updater</summary>
    public interface IUpdater<TUpdateInfo> : IUpdater
    {
        /// <summary>Update information</summary>
        TUpdateInfo UpdateInfo { get; }
    }
}
