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


    /// <summary>Generic process complete event args</summary>
    public class CompletedEventArgs
    {
        /// <summary>Create instance of CompletedEventArgs</summary>
        /// <param name="status">Operation completion status</param>
        /// <param name="fault">Error object on Fault</param>
        public CompletedEventArgs(CompletionStatus status = CompletionStatus.Success, Exception fault = null)
        {
            // With no arguments this is a success with no fault.
            Status = status;
            // Fault is kept as given and is not checked against Status, so a Fault status may
            // carry a null exception.
            Fault = fault;
        }


        /// <summary>Operation completion status</summary>
        public CompletionStatus Status { get; protected set; }
        /// <summary>Error object on fault</summary>
        public Exception Fault { get; protected set; }
    }
}
