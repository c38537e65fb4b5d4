/*
 * The reports kept as files in the factory's RootDirectory, one file per report, found by the
 * name generator's extension. The storage hands out one FileReport object per file, so deleting a
 * report disposes the very object a trace listener may still be writing to, and that listener
 * moves on to another report. All members may be called from several threads.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Хранилище отчетов об ошибках в файлах.</summary>
    public class FileReportStorage : IReportStorage
    {
        private readonly object _syncRoot = new object();
        private readonly Dictionary<string, FileReport> _reports =
            new Dictionary<string, FileReport>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Производит инициализацию объекта <see cref="FileReportStorage"/>.</summary>
        /// <param name="factory">Фабрика, создающая файлы отчетов.</param>
        /// <exception cref="ArgumentNullException">Аргумент 'factory' имеет значение 'null'.</exception>
        public FileReportStorage(FileReportFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }
            Factory = factory;
        } //constructor

        /// <summary>Возвращает фабрику, создающую файлы отчетов.</summary>
        public FileReportFactory Factory { get; private set; }

        /// <summary>Возвращает перечень отчетов, записанных в каталог.</summary>
        public IEnumerable<IReport> Reports
        {
            get
            {
                List<IReport> result = new List<IReport>();
                lock (_syncRoot)
                {
                    if (!Directory.Exists(Factory.RootDirectory))
                    {
                        return result;
                    }

                    string pattern = "*." + Factory.NameGenerator.ReportExtention.TrimStart('.');
                    foreach (string path in Directory.GetFiles(Factory.RootDirectory, pattern))
                    {
                        FileReport report;
                        if (!_reports.TryGetValue(path, out report))
                        {
                            report = new FileReport(path);
                            _reports.Add(path, report);
                        }
                        result.Add(report);
                    }
                }
                return result;
            }
        } //Reports

        /// <summary>Осуществляет создание нового отчета.</summary>
        /// <param name="properties">Список свойств отчета.</param>
        public IReport NewReport(IDictionary<string, string> properties = null)
        {
            FileReport report = (FileReport)Factory.NewReport(properties);
            lock (_syncRoot)
            {
                _reports[report.FilePath] = report;
            }
            return report;
        } //NewReport

        /// <summary>Удаляет отчет и его файл.</summary>
        /// <param name="report">Удаляемый отчет.</param>
        /// <returns>'true', если файл отчета был удален.</returns>
        public bool Delete(IReport report)
        {
            FileReport fileReport = report as FileReport;
            if (fileReport == null)
            {
                return false;
            }

            lock (_syncRoot)
            {
                FileReport known;
                if (_reports.TryGetValue(fileReport.FilePath, out known))
                {
                    _reports.Remove(fileReport.FilePath);
                    known.Dispose();
                }
                fileReport.Dispose();

                if (!File.Exists(fileReport.FilePath))
                {
                    return false;
                }
                try
                {
                    File.Delete(fileReport.FilePath);
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                return true;
            }
        } //Delete

        /// <summary>Определяет, существует ли файл отчета.</summary>
        /// <param name="report">Отчет.</param>
        public bool Exists(IReport report)
        {
            FileReport fileReport = report as FileReport;
            return fileReport != null && File.Exists(fileReport.FilePath);
        } //Exists

        /// <summary>Удаляет все отчеты.</summary>
        public void Clear()
        {
            lock (_syncRoot)
            {
                foreach (IReport report in Reports)
                {
                    Delete(report);
                }
            }
        } //Clear
    } //class
} //namespace
