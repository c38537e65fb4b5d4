namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    ///   Specifies reconnection algorithm.
    /// </summary>
    public enum ReconnectionMode
    {
        /// <summary>
        ///   Connect until server TCP/IP connection can be established. Then authorize.
        ///   In other words, close connection when server connection cannot be established
        ///   or authorization fails.
        /// </summary>
        AfterConnected,
        
        /// <summary>
        ///   Connect and authorize until any is succeeded. Then proceed.
        ///   In other words, do not close connection when server connection 
        ///   cannot be established or authorization fails.
        /// </summary>
        AfterAuthorized
    }
}
