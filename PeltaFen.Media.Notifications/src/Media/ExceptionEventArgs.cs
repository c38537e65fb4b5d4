/*
 * Event data carrying an error, as a media player's failure.
 */
namespace PeltaFen.Media {
    using System;

    /// <summary>
    /// Provides the error of a failed operation.
    /// </summary>
    public class ExceptionEventArgs : EventArgs {
        public ExceptionEventArgs(Exception error) {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
