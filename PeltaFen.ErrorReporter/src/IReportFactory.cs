using System.Collections.Generic;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Определяет интерфейс для объекта способного создавать отчеты об ошибках.</summary>
    public interface IReportFactory
    {
        /// <summary>Осуществляет создание нового отчета в памяти.</summary>
        /// <param name="properties">Список свойств отчета.</param>
        /// <returns>Новый экземпляр объекта <see cref="IReport"/>.</returns>
        IReport NewReport(IDictionary<string, string> properties = null);
    } //IReportFactory
} //namespace
