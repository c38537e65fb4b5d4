using System;

namespace PeltaFen.Updater
{
    /// <summary>
    /// Check update completion event args.
    /// </summary>
    public class CheckCompletedEventArgs : CompletedEventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CheckCompletedEventArgs()
            : this(false) { }


        /// <summary>
        /// Constructor.
        /// </summary>
        public CheckCompletedEventArgs(bool available)
        {
            // This constructor runs the base parameterless constructor, so the status is Success
            // with no exception.
            this.UpdateAvailable = available;
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public CheckCompletedEventArgs(CompletionStatus status, Exception exception = null)
            : base (status, exception)
        {
            // An explicit status, such as an error, always reports no update available.
            this.UpdateAvailable = false;
        }


        /// <summary>
        /// Is update available for application.
        /// </summary>
        public bool UpdateAvailable { get; protected set; }
    }
}
