/*
 * Event data carrying the exception that stopped an error report from being prepared or sent.
 */
using System;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Данные события об ошибке.</summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>Производит инициализацию объекта <see cref="ExceptionEventArgs"/>.</summary>
        /// <param name="error">Возникшее исключение.</param>
        public ExceptionEventArgs(Exception error)
        {
            Error = error;
        } //constructor

        /// <summary>Возникшее исключение.</summary>
        public Exception Error { get; private set; }
    } //ExceptionEventArgs
} //namespace
