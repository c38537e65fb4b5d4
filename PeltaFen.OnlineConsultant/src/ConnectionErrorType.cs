using System.Xml.Serialization;

namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    ///   Specifies type of error occurred during connectinn to the service
    /// </summary>
    public enum ConnectionErrorType
    {
        /// <summary>
        ///   Undefined condition
        /// </summary>
        UnknownCondition = -1,

        /// <summary>
        /// The format of an XML stanza that was received by the server or client was not conformant with the defined XML schema.
        /// </summary>
        BadFormat = 0,

        /// <summary>
        /// Access cannot be granted because an existing resource exists with the same name, address, or other attribute.
        /// </summary>
        Conflict = 1,

        /// <summary>
        /// The entity has not generated any traffic over the stream for some period of time.
        /// </summary>
        ConnectionTimeout = 2,

        /// <summary>
        /// The server has experienced a misconfiguration or other internal error that prevents it from servicing the request.
        /// </summary>
        InternalServerError = 3,

        /// <summary>
        /// The sending entity has not provided or can not provide valid credentials.
        /// </summary>
        NotAuthorized = 4,

        /// <summary>
        /// The server or client detected a valid XML stanza, but it is not allowed.
        /// </summary>
        PolicyViolation = 5,

        /// <summary>
        /// The server is pleased to proxy the data for which the client has requested, but was unable to successfully connect to the intended remote entity (or it was not willing to proxy the data for another reason).
        /// </summary>
        RemoteConnectionFailed = 6,

        /// <summary>
        /// The server is being shut down and all active streams are being closed.
        /// </summary>
        SystemShutdown = 7,

        /// <summary>
        /// The error condition is not covered in the list of supported defined conditions.
        /// </summary>
        UndefinedCondition = 8,

        /// <summary>
        /// The 'version' attribute provided by the sending entity in the initial stream header specifies a protocol version that is not supported by the server.
        /// </summary>
        UnsupportedVersion = 9
    }
}
