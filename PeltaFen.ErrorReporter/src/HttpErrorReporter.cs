/*
 * Base of the reporters that send an error report to a web address. SendReport makes a POST
 * request to RequestUri (through Proxy when one is set), lets InitRequest in the subclass write
 * the report into the request, and waits for the answer asynchronously with a WebRequestInfo as
 * its state. A successful answer raises ReportSent with the report; any failure on the way, to
 * prepare, to connect or an error status from the server, raises ReportFailed with the exception.
 */
using System;
using System.Net;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Отсылает отчеты об ошибках в указанный интернет-ресурс.</summary>
    public abstract class HttpErrorReporter : IErrorReproter
    {
        #region Events
        /// <summary>Происходит когда отчет был успешно отправлен получателю.</summary>
        public event EventHandler<ReportEventArgs> ReportSent;

        /// <summary>Происходит когда подготовить или отправить отчет не удалось.</summary>
        public event EventHandler<ExceptionEventArgs> ReportFailed;
        #endregion

        #region Properties
        /// <summary>Получает или задает адрес интернет-ресурса, принимающего отчеты.</summary>
        public Uri RequestUri { get; set; }
        /// <summary>Получает или задает прокси-сервер для запросов.</summary>
        public IWebProxy Proxy { get; set; }
        /// <summary>Получает или задает сведения о текущем пользователе.</summary>
        public UserInfo User { get; set; }
        /// <summary>Получает или задает сведения о текущем приложении.</summary>
        public AppInfo Application { get; set; }
        /// <summary>Получает или задает сведения о вычислительной машине.</summary>
        public ComputerInfo Computer { get; set; }
        #endregion

        #region Methods
        /// <summary>Осуществляет формирование и отправку отчета.</summary>
        /// <param name="report">Отчет об ошибке.</param>
        /// <param name="comment">Комментарий пользователя.</param>
        public void SendReport(IReport report, string comment)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(RequestUri);
                InitRequest(request, report, comment);
                request.BeginGetResponse(OnResponse, new WebRequestInfo(request, report));
            }
            catch (Exception ex)
            {
                OnReportFailed(ex);
            }
        } //SendReport

        /// <summary>Инициализация входных параметров запроса.</summary>
        /// <param name="request">Запрос к интернет-ресурсу для отправки.</param>
        /// <param name="report">Отчет об ошибке.</param>
        /// <param name="comment">Комментарии от пользователя.</param>
        protected virtual void InitRequest(HttpWebRequest request, IReport report, string comment)
        {
            request.Method = "POST";
            if (Proxy != null)
            {
                request.Proxy = Proxy;
            }
        } //InitRequest

        private void OnResponse(IAsyncResult result)
        {
            WebRequestInfo info = (WebRequestInfo)result.AsyncState;
            try
            {
                info.Request.EndGetResponse(result).Close();
            }
            catch (Exception ex)
            {
                OnReportFailed(ex);
                return;
            }

            EventHandler<ReportEventArgs> handler = ReportSent;
            if (handler != null)
            {
                handler(this, new ReportEventArgs(info.Report));
            }
        } //OnResponse

        private void OnReportFailed(Exception error)
        {
            EventHandler<ExceptionEventArgs> handler = ReportFailed;
            if (handler != null)
            {
                handler(this, new ExceptionEventArgs(error));
            }
        } //OnReportFailed
        #endregion
    } //class
} //namespace
