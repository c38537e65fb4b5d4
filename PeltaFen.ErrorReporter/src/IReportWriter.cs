using System.IO;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Определяет интерфейс к объекту, производящему запись полей отчета
    /// в указанный в нем источник.</summary>
    public interface IReportWriter
    {
        /// <summary>Производит запись полей указанного отчета.</summary>
        /// <param name="stream">Поток для записи.</param>
        /// <param name="report">Отчет об ошибке.</param>
        /// <param name="comment">Комментарий пользователя.</param>
        void Write(TextWriter stream, IReport report, string comment);
    } //IReportWriter
} //namespace
