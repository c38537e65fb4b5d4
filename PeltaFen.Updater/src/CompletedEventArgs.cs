using System;

namespace PeltaFen.Updater
{
    /// <summary>Operation completion status</summary>
    public enum CompletionStatus
    {
        /// <summary>Operation succeeded</summary>
        Success,
        /// <summary>Operation failed with error</summary>
        Fault,
        /// <summary>Operation was cancelled</summary>
        Cancel
    }


    /// <summary>Process complete event</summary>
    public delegate void CompletedEventHandler(object sender, CompletedEventArgs args);


    /// <summary>
    /// Completion event args
    /// </summary>
    public class CompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CompletedEventArgs() : this(CompletionStatus.Success, null) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public CompletedEventArgs(CompletionStatus status, Exception exception = null)
        {
            // The parameterless constructor passes Success with no exception; Exception is meant
            // to hold a value only for an error status.
            this.Status = status;
            this.Exception = exception;
        }


        /// <summary>
        /// Operation completion status.
        /// </summary>
        public CompletionStatus Status { get; protected set; }


        /// <summary>
        /// Operation completion exception, if status == CompletionStatus.Error.
        /// </summary>
        public Exception Exception { get; protected set; }
    }
}
