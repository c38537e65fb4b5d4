/*
 * Event data that carries the exception an event reports. Serializable as a data contract, so
 * derived event data (such as a connection error) can travel and be written as text.
 */
using System;
using System.Runtime.Serialization;

namespace PelsaVo.Shared.Events
{
    [DataContract]
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// The exception the event reports; may be null.
        /// </summary>
        [DataMember]
        public Exception Exception { get; private set; }
    }
}
