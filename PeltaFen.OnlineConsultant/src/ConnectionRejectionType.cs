namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    ///   Specifies type of connection rejection reason.
    /// </summary>
    public enum ConnectionRejectionType
    {
        /// <summary>
        ///   No connection rejection reason available
        /// </summary>
        None = -1,

        /// <summary>
        ///   Unknown condition
        /// </summary>
        Unknown = 0,

        /// <summary>
        ///   Connection blocked by user's administrator
        /// </summary>
        Blocked = 200,

        /// <summary>
        ///   Test period for the user has expired
        /// </summary>
        EndOfTestPeriod = 305,

        /// <summary>
        ///   Payment period for the user has expired
        /// </summary>
        EndOfPayment = 310,

        /// <summary>
        ///   User exceeds the limit on number of connections with specified identity
        /// </summary>
        TooManyConnections = 400
    }
}
