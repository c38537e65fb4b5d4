/*
 * Event data naming the error report an event is about, such as the report that has just been
 * sent.
 */
using System;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Данные события, связанного с отчетом об ошибке.</summary>
    public class ReportEventArgs : EventArgs
    {
        /// <summary>Производит инициализацию объекта <see cref="ReportEventArgs"/>.</summary>
        /// <param name="report">Отчет об ошибке.</param>
        public ReportEventArgs(IReport report)
        {
            Report = report;
        } //constructor

        /// <summary>Отчет об ошибке.</summary>
        public IReport Report { get; private set; }
    } //ReportEventArgs
} //namespace
