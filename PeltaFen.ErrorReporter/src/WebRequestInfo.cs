using System;
using System.Net;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Данные запроса.</summary>
    public class WebRequestInfo
    {
        /// <summary>Производит инициализацию объекта <see cref="WebRequestInfo"/>.</summary>
        /// <param name="request">Запрос.</param>
        /// <param name="report">Отчет об ошибках.</param>
        /// <exception cref="ArgumentNullException">Аргумент 'request' имеет значение 'null'.</exception>
        /// <exception cref="ArgumentNullException">Аргумент 'report' имеет значение 'null'.</exception>
        public WebRequestInfo(WebRequest request, IReport report)
        {
            // Both arguments are required, so Request and Report are never null once the object
            // exists.
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            // Request is stored before report is checked, but a null report still throws out of
            // the constructor, so no half-built object is ever returned.
            Request = request;
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }
            Report = report;
        }//constructor

        /// <summary>Запрос.</summary>
        public WebRequest Request { get; private set; }
        /// <summary>Отчет об ошибках.</summary>
        public IReport Report { get; private set; }
    }//class
}//namespace
