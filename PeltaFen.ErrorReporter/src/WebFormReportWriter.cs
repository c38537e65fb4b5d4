using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Записывает данные в <see cref="TextWriter"/> для отправки их через
    /// ресурс в интернете.</summary>
    public sealed class WebFormReportWriter : IReportWriter
    {
        #region Constructors
        /// <summary>Производит инициализацию нового экземпляра класса
        /// <see cref="WebFormReportWriter"/>.</summary>
        public WebFormReportWriter()
        {
            // With no reporter, IReportWriter.Write throws InvalidOperationException until
            // Reporter is set.
            Reporter = null;
        } //constructor

        /// <summary>Производит инициализацию нового экземпляра класса
        /// <see cref="WebFormReportWriter"/>.</summary>
        /// <param name="reporter">Объект, содержащий данные для составления отчетов.</param>
        /// <exception cref="ArgumentNullException">Аргумент 'reporter' имеет значение 'null'.</exception>
        public WebFormReportWriter(WebFormHttpErrorReporter reporter)
        {
            if (reporter == null)
            {
                throw new ArgumentNullException();
            }
            Reporter = reporter;
        } //constructor
        #endregion

        #region Properties
        /// <summary>Возвращает или задает источник данных для отчета.</summary>
        public WebFormHttpErrorReporter Reporter { get; set; }
        #endregion

        #region Methods
        #region Private
        /// <summary>Осуществляет запись сведений о приложении в выходной поток
        /// в формаиоровании 'multipart/mime/form-data'.</summary>
        /// <param name="stream"><see cref="TextWriter"/> с данными для формирования отчетов.</param>
        /// <param name="app">Сведения о приложении.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Выходной поток создавать и удалять в функции не планируется!")]
        private void Write(TextWriter stream, AppInfo app)
        {
            Reporter.WriteData(stream, "Application_Name", app.Name);
            // Version is read without a null check, so an AppInfo passed here must have a Version.
            Reporter.WriteData(stream, "Application_Version", app.Version.ToString());
            Reporter.WriteData(stream, "Application_Edition", app.Edition);
        }

        /// <summary>Осуществляет запись сведений о пользователе в выходной поток
        /// в формаиоровании 'multipart/mime/form-data'.</summary>
        /// <param name="stream"><see cref="TextWriter"/> с данными для формирования отчетов.</param>
        /// <param name="user">Сведения о пользователе.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Выходной поток создавать и удалять в функции не планируется!")]
        private void Write(TextWriter stream, UserInfo user)
        {
            Reporter.WriteData(stream, "User_Name", user.Name);
            Reporter.WriteData(stream, "User_Email", user.Email);
            Reporter.WriteData(stream, "User_Phone", user.Phone);
            if (user.Others != null)
            {
                foreach (KeyValuePair<string, string> item in user.Others)
                {
                    // Each extra user entry becomes a field named "User_" plus its key; a key that
                    // matches a fixed field, such as "Name", gives two parts with the same name.
                    Reporter.WriteData(stream, "User_" + item.Key, item.Value);
                }
            }
        }

        /// <summary>Осуществляет запись сведений о вычислительной машине в выходной поток
        /// в формаиоровании 'multipart/mime/form-data'.</summary>
        /// <param name="stream"><see cref="TextWriter"/> с данными для формирования отчетов.</param>
        /// <param name="computer">Сведения о вычислительной машине.</param>
        private void Write(TextWriter stream, ComputerInfo computer)
        {
            // The OS type text is appended in brackets only when it is non-empty, for example
            // "Microsoft Windows NT 6.1.7601 Service Pack 1 (Server)".
            string osType = computer.OsVersionHumanReadable;

            StringBuilder fullOsName = new StringBuilder(computer.OSVersion.VersionString);
            if (!String.IsNullOrEmpty(osType))
            {
                fullOsName.Append(" (");
                fullOsName.Append(osType);
                fullOsName.Append(")");
            } //if
            Reporter.WriteData(stream, "Computer_OS", fullOsName.ToString());

            string culture = String.Format("{0} {1}", computer.OSCulture.Name, computer.OSCulture.EnglishName);
            Reporter.WriteData(stream, "Computer_OS_Culture", culture);

            // Integer division by 1048576 (2^20) gives whole megabytes, rounded down: 3221225472
            // bytes gives "3072 Mb", and under 1 MiB gives "0 Mb".
            string memory = String.Format("{0} Mb", computer.MemoryAvailable / 1048576L);
            Reporter.WriteData(stream, "Computer_MemoryAvailable", memory);

            Reporter.WriteData(stream, "Computer_ProcessorCount", computer.ProcessorCount.ToString());

            Reporter.WriteData(stream, "Computer_Is64BitOperatingSystem", computer.Is64BitOperatingSystem.ToString());
        }

        /// <summary>Осуществляет запись свойств отчета в выходной поток
        /// в формаиоровании 'multipart/mime/form-data'.</summary>
        /// <param name="stream"><see cref="TextWriter"/> с данными для формирования отчетов.</param>
        /// <param name="properties">Список свойств отчета.</param>
        private void Write(TextWriter stream, IDictionary<string, string> properties)
        {
            foreach (KeyValuePair<string, string> item in properties)
            {
                // Report properties get the "Report_" prefix so they cannot collide with the
                // Application_, Computer_ and User_ fields.
                Reporter.WriteData(stream, "Report_" + item.Key, item.Value);
            } //foreach
        } //Write
        #endregion
        #endregion

        #region Interface Implements: 'IReportWriter'
        /// <summary>Записывает данные в интернет ресурс используя формат 'multipart/form-data' 
        /// для запросов.</summary>
        /// <param name="stream">Поток для записи данных для интернет-ресурса.</param>
        /// <param name="report">Отчет об ошибке.</param>
        /// <param name="comment">Комментарий пользователя.</param>
        void IReportWriter.Write(TextWriter stream, IReport report, string comment)
        {
            if (Reporter == null)
            {
                throw new InvalidOperationException("Не задано свойство 'Reporter' объекта!");
            }

            // Comparing as object checks reference identity with the shared Empty instance and
            // skips any overloaded operator, so only that exact instance is left out.
            if (Reporter.Application != null && (object)Reporter.Application != (object)AppInfo.Empty)
            {
                Write(stream, Reporter.Application);
            }
            if (Reporter.Computer != null && (object)Reporter.Computer != (object)ComputerInfo.Empty)
            {
                Write(stream, Reporter.Computer);
            }
            if (Reporter.User != null && (object)Reporter.User != (object)UserInfo.Empty)
            {
                Write(stream, Reporter.User);
            }

            // Unlike the reporter fields, report itself is not checked for null and is used
            // directly.
            if (report.Properties != null && report.Properties.Count > 0)
            {
                Write(stream, report.Properties);
            } 
           
            // The comment is always sent, even when null, so the receiver always gets a "Comment"
            // field.
            Reporter.WriteData(stream, "Comment", comment);

            // Each call to GetReader returns a new reader, and the using block disposes it after
            // the whole report has been read into memory.
            using (TextReader reader = report.GetReader())
            {
                // The whole report text is loaded into one char array, so memory use grows with
                // the report size.
                Reporter.WriteData(stream, "Report", reader.ReadToEnd().ToCharArray(), "text/plain");
            } 
        } //Write
        #endregion
    } //class
} //namespace
