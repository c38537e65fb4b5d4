namespace PeltaFen.ErrorReporter
{
    /// <summary>Определяет интерфейс для объекта формирующего имена файлов отчетов.</summary>
    public interface IFileReportNameGenerator
    {
        /// <summary>Получает или задает расширение файлов отчетов.</summary>
        /// <example>Допустимый формат: '.txt' или 'txt'.</example>
        string ReportExtention { get; set; }

        /// <summary>Формирует имя файла отчета.</summary>
        /// <returns>Имя файла для нового отчета с учетом расширения.</returns>
        string GenerateReportName();
    }
}
