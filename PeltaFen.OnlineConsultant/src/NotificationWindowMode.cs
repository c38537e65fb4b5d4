namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    ///   Specific modes for notification window state
    /// </summary>
    /// <seealso cref="NotificationWindowInitializingData.Mode"/>
    public enum NotificationWindowMode
    {
        /// <summary>
        ///   No action available, informs about incoming session invitation
        /// </summary>
        Invitation,

        /// <summary>
        ///   Session invitation can be accepted or rejected
        /// </summary>
        Action,

        /// <summary>
        ///   Requires data to be displayed during the connection attemt.
        /// </summary>
        Waiting,

        /// <summary>
        ///   End of connection attemt
        /// </summary>
        End
    }
}
