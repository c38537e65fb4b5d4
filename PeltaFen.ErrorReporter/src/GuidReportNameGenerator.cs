/*
 * Names each new report file after a new Guid, so two reports never share a file name. The
 * extension defaults to ".txt" and may be given with or without its dot.
 */
using System;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Формирует уникальные имена файлов отчетов на основе <see cref="Guid"/>.</summary>
    public class GuidReportNameGenerator : IFileReportNameGenerator
    {
        /// <summary>Производит инициализацию объекта <see cref="GuidReportNameGenerator"/>.</summary>
        public GuidReportNameGenerator()
        {
            ReportExtention = ".txt";
        } //constructor

        /// <summary>Получает или задает расширение файлов отчетов.</summary>
        public string ReportExtention { get; set; }

        /// <summary>Формирует имя файла отчета.</summary>
        /// <returns>Имя файла для нового отчета с учетом расширения.</returns>
        public string GenerateReportName()
        {
            return Guid.NewGuid().ToString("N") + "." + ReportExtention.TrimStart('.');
        }
    } //GuidReportNameGenerator
} //namespace
