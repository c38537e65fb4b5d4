/*
 * Makes new file reports in RootDirectory, under names from the given name generator. Each new
 * report gets a copy of DefaultProperties with the properties passed to NewReport laid over them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Создает отчеты об ошибках, хранящиеся в файлах.</summary>
    public class FileReportFactory : IReportFactory
    {
        /// <summary>Производит инициализацию объекта <see cref="FileReportFactory"/>.</summary>
        /// <param name="nameGenerator">Объект, формирующий имена файлов отчетов.</param>
        /// <exception cref="ArgumentNullException">Аргумент 'nameGenerator' имеет значение 'null'.</exception>
        public FileReportFactory(IFileReportNameGenerator nameGenerator)
        {
            if (nameGenerator == null)
            {
                throw new ArgumentNullException("nameGenerator");
            }
            NameGenerator = nameGenerator;
        } //constructor

        /// <summary>Возвращает объект, формирующий имена файлов отчетов.</summary>
        public IFileReportNameGenerator NameGenerator { get; private set; }
        /// <summary>Получает или задает свойства, которые получает каждый новый отчет.</summary>
        public IDictionary<string, string> DefaultProperties { get; set; }
        /// <summary>Получает или задает каталог для файлов отчетов.</summary>
        public string RootDirectory { get; set; }

        /// <summary>Осуществляет создание нового отчета в памяти.</summary>
        /// <param name="properties">Список свойств отчета.</param>
        /// <returns>Новый экземпляр объекта <see cref="FileReport"/>.</returns>
        public IReport NewReport(IDictionary<string, string> properties = null)
        {
            Dictionary<string, string> reportProperties = DefaultProperties != null
                ? new Dictionary<string, string>(DefaultProperties)
                : new Dictionary<string, string>();
            if (properties != null)
            {
                foreach (KeyValuePair<string, string> item in properties)
                {
                    reportProperties[item.Key] = item.Value;
                }
            }
            return new FileReport(Path.Combine(RootDirectory, NameGenerator.GenerateReportName()), reportProperties);
        } //NewReport
    } //FileReportFactory
} //namespace
