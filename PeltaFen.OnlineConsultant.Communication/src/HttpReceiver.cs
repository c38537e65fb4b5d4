/*
 * Sends chat entities to an HTTP endpoint on background tasks and reports each outcome through
 * events. Send starts a task on a shared cancellation token and records it in a lock-protected
 * list. The task converts the entity with the injected converter, flattens every attribute in the
 * XML tree into a URL-encoded form body, and posts it. It then raises SentData and Sent, reads the
 * reply, raises ReceivedData and, for a non-blank 200 reply, raises Received with the parsed
 * entity. Every task removes itself from the list when it ends, and one protocol version field is
 * shared by all tasks.
 */
namespace PeltaFen.OnlineConsultant.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;
    using Evrolor.OnlineConsultant.Common;
    using PeltaFen.OnlineConsultant.Communication.Data;
    using PeltaFen.OnlineConsultant.Communication.Data.Converters;
    using PeltaFen.OnlineConsultant.Communication.Events;
    using PelsaVo.Shared;

    /// <summary>
    /// Holds the task list, the cancellation source and the protocol version for all requests;
    /// CancelAllTasks or Dispose is the only way to stop and wait for outstanding sends.
    /// </summary>
    public class HttpReceiver : DisposableObject, ICommunicationReceiver
    {
        #region Fields

        /// <summary>
        /// Used in both directions: ToXml builds the outgoing request and FromXml turns a 200 reply
        /// back into an entity.
        /// </summary>
        private IXmlDataConverter _xmlConverter;
        /// <summary>
        /// Read by every PrepareRequest call and changed only by HandleExceptionOfTryGetResponse,
        /// so a switch made in one task also affects requests from every later task.
        /// </summary>
        private Version _requestProtocolVersion;
        /// <summary>
        /// Written only through the NetAddress setter, so it is either null or a string that parsed
        /// as an absolute http or https URI.
        /// </summary>
        private string _NetAddress;

        #endregion
        #region  Public Constructors & Finalizer

        public HttpReceiver(IXmlDataConverter xml_converter)
        {
            if (xml_converter == null)
            {
                throw new ArgumentNullException("xml_converter");
            }
            this._xmlConverter = xml_converter;
            this.Credentials = null;
            this.Proxy = null;
            this._requestProtocolVersion = HttpVersion.Version11;
        }
        #endregion

        #region  Public Properties
        public string NetAddress
        {
            get
            {
                this.CheckDisposed();
                return this._NetAddress;
            }
            set
            {
                this.CheckDisposed();
                // The Uri constructor rejects null, relative or malformed strings before the
                // scheme check runs, so no invalid value is ever stored.
                Uri uri = new Uri(value);
                if ((uri.Scheme != Uri.UriSchemeHttp) && (uri.Scheme != Uri.UriSchemeHttps))
                    throw new InvalidOperationException("Invalid URI scheme!");

                this._NetAddress = value;
            }
        }
        /// <summary>
        /// Defaults to 100 seconds; PrepareRequest converts this to 100000 ms, and TimeSpan.Zero
        /// means the request's own default timeout is left in place.
        /// </summary>
        private TimeSpan _ConnectionTimeout = new TimeSpan(0, 0, 100);
        public TimeSpan ConnectionTimeout
        {
            get
            {
                this.CheckDisposed();
                return this._ConnectionTimeout;
            }
            set
            {
                this.CheckDisposed();
                this._ConnectionTimeout = value;
            }
        }

        /// <summary>
        /// When left null, PrepareRequest leaves the request's own credentials untouched.
        /// </summary>
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// When left null, PrepareRequest leaves the request's default proxy in place.
        /// </summary>
        public IWebProxy Proxy { get; set; }
        #endregion

        #region  Methods
        /// <summary>
        /// Walks the element and all its descendants depth-first and puts every attribute into one
        /// flat map keyed by local name, so nesting and element names are lost. Example:
        /// msg(to="a") in namespace urn:x with child body(text="hi") yields to=a, xmlns=urn:x,
        /// text=hi. If two elements share an attribute local name, Dictionary.Add throws
        /// ArgumentException, which ends in the generic handler of the task body.
        /// </summary>
        private void GetAttributes(XElement data, Dictionary<string, string> attributes)
        {
            if (data == null) return;

            foreach (var attr in data.Attributes())
            {
                attributes.Add(attr.Name.LocalName, attr.Value);
            }

            // Only the first namespaced element visited fills the xmlns key; namespaces of deeper
            // elements are not sent.
            if (!String.IsNullOrEmpty(data.Name.NamespaceName) &&
                !attributes.ContainsKey("xmlns"))
            {
                attributes.Add("xmlns", data.Name.NamespaceName);
            }

            foreach (var element in data.Elements())
            {
                GetAttributes(element, attributes);
            }
        }
        /// <summary>
        /// Builds a form POST for the current NetAddress and writes the body at once. Because
        /// GetRequestStream opens the connection, network failures can already arise here as
        /// WebException, and they flow through the retry logic in TryGetResponse(XElement).
        /// </summary>
        protected virtual HttpWebRequest PrepareRequest(XElement xml_data)
        {
            HttpWebRequest request_options;

            request_options = (HttpWebRequest)HttpWebRequest.Create(this.NetAddress);
            request_options.Method = "POST";
            request_options.ContentType = "application/x-www-form-urlencoded";

            if (this.Credentials != null)
            {
                request_options.Credentials = this.Credentials;
            }
            if (this.Proxy != null)
            {
                request_options.Proxy = this.Proxy;
            }
            if (this._ConnectionTimeout != TimeSpan.Zero)
            {
                request_options.Timeout = (int)this._ConnectionTimeout.TotalMilliseconds;
            }

            request_options.ProtocolVersion = _requestProtocolVersion;

            #region  Request Data

            Dictionary<string, string> dic = new Dictionary<string, string>();
            GetAttributes(xml_data, dic);
            // With no attributes, no body is written and the request goes out with no content.
            if (dic.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                // Counts pairs so that an ampersand goes only between them. Two pairs give
                // "to=a&text=hi" with no trailing separator. Only values are escaped; keys are
                // written as they are.
                int iter = 1;
                foreach (var item in dic)
                {
                    sb.Append(item.Key);
                    sb.Append("=");
                    sb.Append(Uri.EscapeDataString(item.Value));
                    if (iter < dic.Count)
                    {
                        sb.Append("&");
                        iter++;
                    }
                }
                // Disposing the writer flushes the text and closes the request stream; this must
                // happen before GetResponse is called on the same request.
                using (Stream request_stream = request_options.GetRequestStream())
                using (StreamWriter postStreamWriter = new StreamWriter(request_stream))
                {
                    postStreamWriter.Write(sb.ToString());
                }
            }
            #endregion  Request Data

            return request_options;
        }

        /// <summary>
        /// A single source is shared by every task, so one Cancel affects all pending and running
        /// sends.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Send adds tasks under the write lock and each task's finally block removes its own
        /// entry, so the list holds tasks that have not yet finished.
        /// </summary>
        private Protector<LinkedList<Task>> _protectedTaskList = new Protector<LinkedList<Task>>(new LinkedList<Task>());
        /// <summary>
        /// Cancels first and then waits, so running tasks stop at their next checkpoint. The list
        /// is copied under the read lock and the wait happens outside it, because finishing tasks
        /// need the write lock to remove themselves.
        /// </summary>
        public void CancelAllTasks()
        {
            this.CheckDisposed();
            this._cancellationTokenSource.Cancel();
            Task[] tasks = null;
            using (var list_ = this._protectedTaskList.EnterReadLock())
            {
                tasks = list_.ProtectedObject.ToArray();
            }
            try
            {
                Task.WaitAll(tasks);
            }
            finally
            {
                using (var list_ = this._protectedTaskList.EnterWriteLock())
                {
                    this._cancellationTokenSource = new CancellationTokenSource();
                    foreach (var task in list_.ProtectedObject.Where(t => t.IsCanceled).ToList())
                    {
                        list_.ProtectedObject.Remove(task);
                    }
                }
            }
        }
        /// <summary>
        /// The entity is passed as the task's state, so the task's finally block can find its own
        /// Task by AsyncState. StartNew is called while the write lock is held, so a task that
        /// finishes at once still waits for that lock and always finds itself already added.
        /// </summary>
        public void Send(EntityData entity)
        {
            if (entity == null) throw new ArgumentNullException();

            using (var protected_object = this._protectedTaskList.EnterWriteLock())
            {
                var list_ = protected_object.ProtectedObject;

                list_.AddLast(
                    Task.Factory.StartNew(
                        state => this.TryGetResponse(state as EntityData, this._cancellationTokenSource.Token),
                        entity, this._cancellationTokenSource.Token));
            }
        }
        #endregion

        #region  Events
        #region Ver. 2

        public event EventHandler<EntityEventArgs> Sent;
        /// <summary>
        /// Copies the delegate before the null check so an unsubscribe on another thread cannot
        /// null it mid-call. Handler exceptions are traced and swallowed, so a failing subscriber
        /// cannot turn a successful send into an error.
        /// </summary>
        protected virtual void OnSent(EntityEventArgs args)
        {
            var temp = this.Sent;
            if (null != temp)
            {
                try
                {
                    temp(this, args);
                }
                catch (Exception err)
                {
                    err.Data["Arguments"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(args);
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, err);
                }
            }
        }

        #region Debug
        /// <summary>
        /// Carries the raw outgoing XML text.
        /// </summary>
        public event EventHandler<MessageEventArgs> SentData;
        protected virtual void OnSentData(MessageEventArgs args)
        {
            var temp = this.SentData;
            if (null != temp)
            {
                try
                {
                    temp(this, args);
                }
                catch (Exception err)
                {
                    err.Data["Arguments"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(args);
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, err);
                }
            }
        }
        #endregion
        #endregion


        /// <summary>
        /// Runs on a pool thread for each Send and never rethrows. Cancellation ends the task
        /// silently with no event. Any other failure records an error on the entity and hands it
        /// back through Received.
        /// </summary>
        private void TryGetResponse(EntityData entity, CancellationToken token)
        {
            try
            {
            XElement xml_data = this._xmlConverter.ToXml(entity); 
            // Sent is raised only after a response object exists, so a failed POST never raises
            // Sent.
            using (HttpWebResponse res = this.TryGetResponse(xml_data))
            {
                #region Debug
                token.ThrowIfCancellationRequested();

                // The XML is serialized again here only for tracing and SentData; the form body
                // was built from the attributes instead.
                string msg = xml_data.ToString(SaveOptions.DisableFormatting);
                string msg_text = string.Format("HTTP sent >> {0}", msg);
                EventTracer.Source.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, msg_text);
                OnSentData(new MessageEventArgs(msg));
                #endregion
                OnSent(new EntityEventArgs(entity));

                token.ThrowIfCancellationRequested();

                using (Stream response_stream = res.GetResponseStream())
                using (StreamReader reader = new StreamReader(response_stream))
                {
                    #region Debug
                    string server_response = reader.ReadToEnd();
                    msg_text = string.Format("HTTP received << {0}", server_response);
                    EventTracer.Source.TraceEvent(TraceEventType.Information, 0, msg_text);
                    #endregion

                    token.ThrowIfCancellationRequested();

                    #region Debug
                    OnReceivedData(new MessageEventArgs(server_response));
                    #endregion

                    token.ThrowIfCancellationRequested();

                    // A 200 reply with a blank body, or any other non-error status such as 204,
                    // ends the task without a Received event.
                    if ((res.StatusCode == HttpStatusCode.OK) && (!String.IsNullOrWhiteSpace(server_response)))
                    {
                        try
                        {
                            xml_data = XElement.Parse(server_response);
                        }
                        catch (Exception err)
                        {
                            // Rewrapping the parse failure as XmlException sends it to the
                            // non-critical handler below, with the raw reply stored in Data for
                            // tracing.
                            throw new XmlException("Invalid XML format!", err)
                            { Data = { { "XML text", server_response } } };
                        }
                        OnReceived(new EntityEventArgs(this._xmlConverter.FromXml(xml_data)));
                    }
                }
            }
            }
            catch (OperationCanceledException)
            {
            }
            catch (XmlException err)
            {
                // HandleError fills in a Wait error, and the condition is then overwritten, so a
                // bad reply gives UndefinedCondition with ServiceUnavailable never kept.
                // ReceivedData already carried the raw text, so it is not raised again.
                this.HandleError(err, entity);
                entity.Error.Condition = ErrorCondition.UndefinedCondition;
                OnReceived(new EntityEventArgs(entity));
            }
            catch (WebException err)
            {
                if (err.Response != null) err.Response.Close();
                // isCritical decides between Cancel and Wait error types. The exception message is
                // also pushed through ReceivedData before the entity is echoed back through
                // Received.
                if (isCritical(err))
                {
                    this.HandleCriticalError(err, entity);
                }
                else
                {
                    this.HandleError(err, entity);
                }
                OnReceivedData(new MessageEventArgs(err.Message));
                OnReceived(new EntityEventArgs(entity));
            }
            catch (Exception err)
            {
                // Any other exception, including converter failures and duplicate attribute names,
                // is always treated as critical.
                this.HandleCriticalError(err, entity);
                OnReceivedData(new MessageEventArgs(err.Message));
                OnReceived(new EntityEventArgs(entity));
            }
            finally
            {
                // Runs on every exit path, including cancellation. It matches the task by
                // reference to the entity; if no match is found, it only writes a verbose trace.
                using (var protected_object = this._protectedTaskList.EnterWriteLock())
                {
                    var list_ = protected_object.ProtectedObject;
                    var t = list_.FirstOrDefault(task => task.AsyncState == (object)entity);

                    if (t == null)
                    {
                        var msg = String.Format("{0}: Не найдена задача с значением свойства AsyncState='{1}'", this, entity);
                        EventTracer.Source.TraceEvent(TraceEventType.Verbose, 0, msg);
                    }

                    if (t != null)
                    {
                        protected_object.ProtectedObject.Remove(t);
                    }
                }
            }
        }

        /// <summary>
        /// Allows one retry, and only when HandleExceptionOfTryGetResponse approves. A failure on
        /// the retry propagates directly without being checked again.
        /// </summary>
        private HttpWebResponse TryGetResponse(XElement xml_data)
        {
            try
            {
                return this.GetResponse(xml_data);
            }
            catch (WebException webex)
            {
                if (this.HandleExceptionOfTryGetResponse(webex))
                {
                    return this.GetResponse(xml_data);
                }
                else throw webex;
            }
        }
        private HttpWebResponse GetResponse(XElement xml_data)
        {
            HttpWebRequest request = this.PrepareRequest(xml_data);
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Reacts only to HTTP 417. At 1.1 it switches to 1.0 and asks for a retry; at 1.0 it
        /// switches back to 1.1 and declines. Example: a 417 at 1.1 leads to a retry at 1.0, and
        /// the version stays 1.0 for later sends until a further 417 sets it back to 1.1.
        /// </summary>
        private bool HandleExceptionOfTryGetResponse(WebException e)
        {
            // Failures without an HTTP response, such as timeouts or name resolution errors, are
            // never retried.
            if (e.Response == null) return false;
            var response = (HttpWebResponse)e.Response;
            var status = response.StatusCode;
            response.Close();
            if (status == HttpStatusCode.ExpectationFailed)
            {
                if (this._requestProtocolVersion == HttpVersion.Version11)
                {
                    this._requestProtocolVersion = HttpVersion.Version10;
                    return true;
                }
                else
                {
                    this._requestProtocolVersion = HttpVersion.Version11;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false only for the statuses in the first group, which lead to a Wait error.
        /// Every other status, including ProtocolError for HTTP error codes and any status not
        /// listed, returns true and leads to a Cancel error.
        /// </summary>
        private bool isCritical(WebException err)
        {
            //Если поле Status равно
            switch (err.Status)
            {
                //"WebExceptionStatus.Success" то ошибок нету, и веб запрос выполнен без проблемм.
                case WebExceptionStatus.Success:
                //"WebExceptionStatus.ReceiveFailure" то был получен неверный ответ от сервера - проверьте ссылку веб запроса, или возможно проблемма с сервером.
                case WebExceptionStatus.ReceiveFailure:
                //"WebExceptionStatus.SendFailure" то возможно в web запросе была отправлена не валидная команда.
                case WebExceptionStatus.SendFailure:
                //"WebExceptionStatus.RequestCanceled" то сервер принял соединение, но в последствии отклонил и запрещает отправку.
                case WebExceptionStatus.RequestCanceled:
                //"WebExceptionStatus.ConnectionClosed" то сервер принудительно закрыл соединение.
                case WebExceptionStatus.ConnectionClosed:
                //"WebExceptionStatus.KeepAliveFailure" то сервер принудительно закрыл соединение.
                case WebExceptionStatus.KeepAliveFailure:
                //"WebExceptionStatus.Timeout" то превышено время таймаута, проверьте соединение с интернетом, или отсутствия сервера по заданой ссылке web запроса.
                case WebExceptionStatus.Timeout:
                    return false;
                //"WebExceptionStatus.NameResolutionFailure" то нет соединения с интернетом, или не коректная ссылка в web запросе.
                case WebExceptionStatus.NameResolutionFailure:
                //"WebExceptionStatus.ConnectFailure" то намечается не возможность вступить в соединение между web запросом и сервером, возможно указан не корректный порт, или неверный формат ip-адресса.
                case WebExceptionStatus.ConnectFailure:
                //"WebExceptionStatus.PipelineFailure" то конвеер не достаётен или не закончен. 
                case WebExceptionStatus.PipelineFailure:
                //"WebExceptionStatus.ProtocolError" то возникла ошибка отдельного используемого протокола.
                case WebExceptionStatus.ProtocolError:
                //"WebExceptionStatus.TrustFailure" то не возможно проверить сервер - зачастую связано с тем что используется защищённый протокол.
                case WebExceptionStatus.TrustFailure:
                //"WebExceptionStatus.SecureChannelFailure" то не возможно использовать защищённый протокол.
                case WebExceptionStatus.SecureChannelFailure:
                //"WebExceptionStatus.ServerProtocolViolation" то сервер не удовлетворяет необходимым требованиям.
                case WebExceptionStatus.ServerProtocolViolation:
                //"WebExceptionStatus.Pending" то возникла ошибка при использовании АСИНХРОННОГО протокала.
                case WebExceptionStatus.Pending:
                //"WebExceptionStatus.ProxyNameResolutionFailure" то возникла ошибка при разрешении имени прокси-сервера, указанной в web запросе.
                case WebExceptionStatus.ProxyNameResolutionFailure:
                //"WebExceptionStatus.UnknownError" то произошла неизвестная ошибка.
                case WebExceptionStatus.UnknownError:
                //"WebExceptionStatus.MessageLengthLimitExceeded" то данный web запрос несовместим с установленным сервером ограничением, например, длина запроса.
                case WebExceptionStatus.MessageLengthLimitExceeded:
                //"WebExceptionStatus.CacheEntryNotFound" то вышла ошибка с кешем веб запросов.
                case WebExceptionStatus.CacheEntryNotFound:
                //"WebExceptionStatus.RequestProhibitedByCachePolicy" то запрос был заблокирован вследствии политики использования кеша.
                case WebExceptionStatus.RequestProhibitedByCachePolicy:
                //"WebExceptionStatus.RequestProhibitedByProxy" то запрос был заблокирован установленным прокси-сервером.
                case WebExceptionStatus.RequestProhibitedByProxy:
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Replaces any existing Error on the entity with a NotAcceptable/Cancel error carrying the
        /// exception message, and traces the exception at Error level with the entity attached.
        /// </summary>
        private void HandleCriticalError(Exception err, EntityData entity)
        {
            err.Data["Entity"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(entity);
            EventTracer.TraceData(TraceEventType.Error, 0, err);
            entity.Error = new ErrorData()
            {
                Condition = ErrorCondition.NotAcceptable,
                Type = ErrorType.Cancel,
                Text = err.Message
            };
        }

        /// <summary>
        /// Same as HandleCriticalError, but traced as a Warning and recorded as
        /// ServiceUnavailable/Wait.
        /// </summary>
        private void HandleError(Exception err, EntityData entity)
        {
            err.Data["Entity"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(entity);
            EventTracer.TraceData(TraceEventType.Warning, 0, err);
            entity.Error = new ErrorData()
            {
                Condition = ErrorCondition.ServiceUnavailable,
                Type = ErrorType.Wait,
                Text = err.Message
            };
        }
        #endregion


        #region Ver. 2

        public event EventHandler<EntityEventArgs> Received;
        /// <summary>
        /// Raised with the parsed reply on success, or with the original entity carrying its Error
        /// on failure. Handler exceptions are traced and swallowed.
        /// </summary>
        protected virtual void OnReceived(EntityEventArgs args)
        {
            var temp = this.Received;
            if (null != temp)
            {
                try
                {
                    temp(this, args);
                }
                catch (Exception err)
                {
                    err.Data["Arguments"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(args);
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, err);
                }
            }
        }

        #region Debug
        /// <summary>
        /// Carries either the raw reply text or, after an HTTP or unexpected failure, only the
        /// exception message.
        /// </summary>
        public event EventHandler<MessageEventArgs> ReceivedData;
        protected virtual void OnReceivedData(MessageEventArgs args)
        {
            var temp = this.ReceivedData;
            if (null != temp)
            {
                try
                {
                    temp(this, args);
                }
                catch (Exception err)
                {
                    err.Data["Arguments"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(args);
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, err);
                }
            }
        }
        #endregion

        #endregion

        #region Finalization
        /// <summary>
        /// Waits for the tasks before disposing the lock, because their finally blocks still need
        /// it. Failures from the wait, such as the AggregateException from tasks cancelled before
        /// they started, are traced and ignored. base.Dispose runs last, because CancelAllTasks
        /// calls CheckDisposed and would throw once the object is marked disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed) return;

            try
            {
                this.CancelAllTasks();
            }
            catch (Exception err)
            {
                EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, err);
            }
            this._protectedTaskList.Dispose();
            // The protector is disposed on both paths; the managed references are cleared only on
            // explicit disposal.
            if (disposing)
            {
                this.Credentials = null;
                this.Proxy = null;

                this._protectedTaskList = null;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
