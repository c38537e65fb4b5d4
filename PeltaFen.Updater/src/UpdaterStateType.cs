namespace PeltaFen.Updater
{
    /// <summary>Updater internal state</summary>
    public enum UpdaterStateType
    {
        /// <summary>Updater is available and no operation is currently in progress</summary>
        None,
        /// <summary>Designates that updater is used on monitoring mode, but no operation is in progress</summary>
        Waiting,
        /// <summary>Updater is checking for updates</summary>
        Checking,
        /// <summary>Updater is updating to latest version</summary>
        Updating
    }
}
