using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Text;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Автоматически отсылает отчеты об ошибках в указанный интернет-ресурс.</summary>
    public class WebFormHttpErrorReporter : HttpErrorReporter
    {
        #region Constructors

        /// <summary>Производит инициализацию нового экземпляра класса 
        /// <see cref="WebFormHttpErrorReporter"/> используя объект <see cref="WebFormReportWriter"/>
        /// для записи отчетов об ошибках закодированных в виде "multipart/mime/form-data".</summary>
        public WebFormHttpErrorReporter()
        {
            // The boundary must not occur inside any field value, since a line starting with "--"
            // plus the boundary would end the part early on the receiving side.
            Boundary = "nextPART";
            // The default writer holds a reference back to this reporter and calls WriteData on
            // it, so the part format and boundary always come from this instance.
            ReportWriter = new WebFormReportWriter(this);
        } //constructor

        /// <summary>Производит инициализацию нового экземпляра класса 
        /// <see cref="WebFormHttpErrorReporter"/>.</summary>
        /// <param name="reportWriter">Объект для записи содержимого отчетов.</param>
        /// <exception cref="ArgumentNullException">Аргумент 'reportWriter' имеет значение нуль (null).</exception>
        public WebFormHttpErrorReporter(IReportWriter reportWriter)
        {
            Boundary = "nextPART";
            // Null is rejected by the ReportWriter setter with ArgumentNullException, so the
            // reporter never holds a missing writer.
            ReportWriter = reportWriter;
        }//constructor
        #endregion

        #region Properties
        private string _Boundary;
        /// <summary>Получает или задает разделитель данных в запросе (form/multipart).</summary>
        /// <exception cref="T:System.ArgumentException">Аргумент 'value' имеет значение 'null', пуст или состоит только из пробелов.</exception>
        public string Boundary 
        { 
            get { return _Boundary; } 
            set 
            {
                // IsNullOrWhiteSpace already covers null and empty; together they reject null, ""
                // and strings of only spaces, because such a boundary cannot delimit parts.
                if (String.IsNullOrEmpty(value) || String.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException();
                } //if
                _Boundary = value; 
            } 
        }

        private IReportWriter _ReportWriter;
        /// <summary>Получает или задает объект для записи содержимого отчетов.</summary>
        /// <exception cref="T:System.ArgumentNullException">Аргумент 'value' имеет значение 'null'.</exception>
        protected IReportWriter ReportWriter 
        { 
            get { return _ReportWriter; } 
            private set 
            {
                // Null is refused here so InitRequest can call ReportWriter.Write without a check.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }//if
                _ReportWriter = value; 
            } 
        }//ReportWriter
        #endregion

        #region Methods
        #region Public
        /// <summary>Осуществляет запись указанного вида данных 'multipart/form-data' в 
        /// выходной поток.</summary>
        /// <param name="requestContent"><see cref="TextWriter"/> для записи данных.</param>
        /// <param name="name">Имя поля в форме (каждый раздел тела MIME должен содержать
        /// атрибут 'Content-Disposition' со значением 'form-data'; помимо этого, заголовок 
        /// должен также включать в себя имя 'name' поля формы. Если в теле сообщения содержится 
        /// несколько полей, важно, чтобы каждый раздел содержал отдельное имя.).</param>
        /// <param name="value">Данные поля.</param>
        /// <exception cref="T:System.ArgumentNullException">Аргумент 'requestContent' имеет значение 'null'.</exception>
        /// <exception cref="T:System.ArgumentException">Аргумент 'name' предназначен только для чтения и содержит не валидное значение.</exception>
        public void WriteData(TextWriter requestContent, string name, string value)
        {
            if (requestContent == null)
            {
                throw new ArgumentNullException("requestContent");
            }

            // Every part needs a non-blank name in Content-Disposition; without one the receiving
            // form parser cannot identify the field.
            if (String.IsNullOrEmpty(name) || String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Недопустимое значение аргумента!", "name");
            }

            // Each part starts with "--" plus the boundary on its own line; InitRequest writes the
            // closing "--boundary--" line after the last part.
            requestContent.WriteLine(String.Format("--{0}", Boundary));
            requestContent.WriteLine(String.Format("Content-Disposition: form-data; name=\"{0}\"", name));
            requestContent.WriteLine();
            // A null value is written as an empty line, so the field still arrives, with empty
            // content.
            requestContent.WriteLine(value);
        }

        /// <summary>Осуществляет запись указанного вида данных 'multipart/form-data' в 
        /// выходной поток.</summary>
        /// <param name="requestContent"><see cref="TextWriter"/> для записи данных.</param>
        /// <param name="name">Имя поля в форме (каждый раздел тела MIME должен содержать
        /// атрибут 'Content-Disposition' со значением 'form-data'; помимо этого, заголовок 
        /// должен также включать в себя имя 'name' поля формы. Если в теле сообщения содержится 
        /// несколько полей, важно, чтобы каждый раздел содержал отдельное имя.).</param>
        /// <param name="data">Данные поля.</param>
        /// <param name="dataType">Тип данных поля.</param>
        /// <exception cref="T:System.ArgumentNullException">Аргумент 'requestContent' имеет значение 'null'.</exception>
        /// <exception cref="T:System.ArgumentException">Аргумент 'name' предназначен только для чтения и содержит не валидное значение.</exception>
        /// <exception cref="T:System.ArgumentNullException">Аргумент 'data' имеет значение 'null'.</exception>
        /// <exception cref="T:System.ArgumentException">Аргумент 'dataType' предназначен только для чтения и содержит не валидное значение.</exception>
        public void WriteData(TextWriter requestContent, string name, char[] data, string dataType)
        {
            if (requestContent == null)
            {
                throw new ArgumentNullException("requestContent");
            }

            if (String.IsNullOrEmpty(name) || String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Недопустимое значение аргумента!", "name");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (String.IsNullOrEmpty(dataType) || String.IsNullOrWhiteSpace(dataType))
            {
                throw new ArgumentException("Недопустимое значение аргумента!", "dataType");
            }

            requestContent.WriteLine(String.Format("--{0}", Boundary));
            requestContent.WriteLine(String.Format("Content-Disposition: form-data; name=\"{0}\"", name));
            // dataType was already rejected above when empty, so this condition always holds and
            // Content-Type is always written for this overload.
            if (!String.IsNullOrEmpty(dataType))
            {
                requestContent.WriteLine(String.Format("Content-Type: {0}", dataType));
            }
            requestContent.WriteLine();
            // The characters are written as is, with no escaping, so the text must not contain a
            // line that matches the boundary.
            requestContent.Write(data, 0, data.Length);
            // Ends the data with a line break so the next boundary starts on a fresh line.
            requestContent.WriteLine();
        }
        #endregion
        #endregion

        #region Overrides
        #region Protected
        /// <summary>Инициализация входных параметров запроса.</summary>
        /// <param name="request">Запрос к интрнет-ресурсу для отправки.</param>
        /// <param name="report">Отчет об ошибке.</param>
        /// <param name="comment">Комментарии от пользователя.</param>
        /// <exception cref="T:System.InvalidOperationException">Отсуствует 'Боундери' (data boundary) запроса.</exception>
        protected override void InitRequest(HttpWebRequest request, IReport report, string comment)
        {
            // Boundary is guarded by its setter and set in both constructors, so this check can
            // only fail through a subclass path that bypasses the setter.
            if (String.IsNullOrEmpty(Boundary))
            {
                throw new InvalidOperationException("Не задан разделитель данных в запросе к интернет-ресурсу");
            }

            // The base class sets up the request first; the content type must still be set here,
            // before GetRequestStream, because headers cannot change once the body stream is open.
            base.InitRequest(request, report, comment);

            // The same Boundary value must go into the header and into every part written below,
            // or the server cannot split the body.
            request.ContentType = String.Format("multipart/form-data; boundary={0}", Boundary);

            // Disposing the writer flushes the UTF-8 text into the request stream before the
            // stream is closed; the order of the using blocks keeps this flush ahead of the close.
            using (Stream reqStream = request.GetRequestStream())
            using (StreamWriter requestContent = new StreamWriter(reqStream, Encoding.UTF8))
            {
                // Multipart lines end with CRLF on every system. An empty line comes before the
                // first boundary; multipart parsers ignore text before the first delimiter.
                requestContent.NewLine = "\r\n";
                requestContent.WriteLine();
                ReportWriter.Write(requestContent, report, comment);
                requestContent.WriteLine(String.Format("--{0}--", Boundary));
            }
        }//InitRequest
        #endregion
        #endregion
    } //class
} //namespace
