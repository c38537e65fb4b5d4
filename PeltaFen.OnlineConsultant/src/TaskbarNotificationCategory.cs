namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    ///   Represents type of <see cref="TaskbarNotification"/>.
    /// </summary>
    public enum TaskbarNotificationCategory
    {
        /// <summary>
        ///   Application is disconnected.
        /// </summary>
        Disconnected,

        /// <summary>
        ///   Application is trying to connect to the service.
        /// </summary>
        Connecting
    }
}
