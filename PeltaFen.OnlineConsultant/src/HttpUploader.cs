/*
 * Uploads one file to a chat dialog as a multipart form on a background task and reports, through
 * UploadCompleted, the URI the server returns for it. Upload creates the request and tags it with
 * optional identity headers, GetResponse sends it and accepts only a body that is an absolute URI,
 * and FinallyResponse turns the task's outcome into event arguments. Set the properties and
 * subscribe before calling Upload; there is no cancellation, and handlers run on the
 * continuation's thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace PeltaFen.OnlineConsultant
{
    internal class HttpUploader
    {
        #region fields

        /// <summary>
        /// Backing delegate for UploadCompleted; the accessors below replace it atomically and
        /// OnUploadCompleted invokes it.
        /// </summary>
        AsyncCompletedEventHandler _UploadCompleted;

        #endregion

        #region properties

        public System.Uri UploadUri { get; set; }

        public string FilePath { get; set; }

        public string UserName { get; set; }

        public string ContactName { get; set; }

        public string DialogId { get; set; }

        #endregion

        #region methods

        public void Upload()
        {
            // A null or unsupported UploadUri throws here on the caller's thread, before any task
            // starts, so no event is raised in that case.
            var request = WebRequest.Create(this.UploadUri);
            AddCustomHeaders(request);
            var t_get_response = Task.Factory.StartNew<string>(GetResponse, request);
            t_get_response.ContinueWith(FinallyResponse);
        }

        #region private methods

        void AddCustomHeaders(WebRequest request)
        {
            // Each header is added only when its value is non-empty: the sender (UserName) is sent
            // as "userid" and the receiving contact (ContactName) as "to".
            if (!string.IsNullOrEmpty(UserName))
            {
                request.Headers.Add("userid", UserName);
            }

            if (!string.IsNullOrEmpty(ContactName))
            {
                request.Headers.Add("to", ContactName);
            }

            if (!string.IsNullOrEmpty(DialogId))
            {
                // DialogId names the target chat in the "threadid" header.
                request.Headers.Add("threadid", DialogId);
            }
        }

        string GetResponse(object state)
        {
            var request = (WebRequest)state;
            // The form's using block ends before the response is requested, so whatever the form
            // does on disposal happens first.
            using (var mp_form = new PelsaVo.Shared.WebTools.MultiPartForm(request))
            {
                // The field name is the file name without its extension: for C:\files\report.pdf
                // it is "report".
                mp_form.AddFile(Path.GetFileNameWithoutExtension(this.FilePath), this.FilePath);
            }
            using (var response = request.GetResponse())
            {
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var response_text = reader.ReadToEnd();
                    // An absolute, well-formed URI in the body counts as success and becomes the
                    // event's UserState; anything else, such as a plain error text or an empty
                    // body, is thrown with that text as the message.
                    if (System.Uri.IsWellFormedUriString(response_text, UriKind.Absolute))
                    {
                        return response_text;
                    }
                    else
                    {
                        throw new WebException(response_text, WebExceptionStatus.UnknownError);
                    }
                }
            }
        }

        void FinallyResponse(Task<string> t_get_response)
        {
            // Task.Exception is an AggregateException; its first inner exception is unwrapped so
            // handlers see what GetResponse actually threw.
            Exception error = t_get_response.Exception;
            if (error != null && t_get_response.Exception.InnerException != null)
            {
                error = t_get_response.Exception.InnerExceptions.FirstOrDefault();
            }

            // Cancelled is always false because this class cannot cancel; Result is read only
            // without an error, since reading it on a faulted task would rethrow.
            var arg = new AsyncCompletedEventArgs(error, false, (error == null ? t_get_response.Result : null));
            OnUploadCompleted(arg);
        }

        /// <summary>
        /// Invokes the <see cref="UploadCompleted"/> event handler.
        /// </summary>
        /// <param name="args">The arguments that reflect how the uploading is completed.</param>
        void OnUploadCompleted(AsyncCompletedEventArgs args)
        {
            // Handlers run on the thread that ran the continuation, so code that touches WPF
            // controls must go through the dispatcher.
            if (_UploadCompleted != null)
            {
                _UploadCompleted(this, args);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Is raised when the operation is completed in either synchronous or asynchronous
        /// mode. If the call resulted in an exception or was canceled this event parameter will
        /// contain an error code.
        /// </summary>
        public event AsyncCompletedEventHandler UploadCompleted
        {
            // Lock-free add: if another thread changed the field between the read and
            // CompareExchange, the loop retries with that newer delegate, so no subscription is
            // lost.
            add
            {
                AsyncCompletedEventHandler handler_reference = _UploadCompleted; // Copy for safe read in mult-tasks environment.
                AsyncCompletedEventHandler tmp;
                do
                {
                    tmp = handler_reference;
                    // Create a new delegate by linking the old one with the new one using Delegate.Combine
                    var new_handler_reference = (AsyncCompletedEventHandler)Delegate.Combine(tmp, value);
                    // Copy the original value and overwrite it if possible
                    handler_reference = Interlocked.CompareExchange(ref _UploadCompleted, new_handler_reference, tmp);
                    // No other tasks have overwritten the value yet, we are done.
                } while (handler_reference != tmp);
            }
            // Same retry loop for removal; removing a handler that was never added leaves the
            // delegate unchanged.
            remove
            {
                AsyncCompletedEventHandler handler_reference = _UploadCompleted; // Copy for safe read in mult-tasks environment.
                AsyncCompletedEventHandler tmp;
                do
                {
                    tmp = handler_reference;
                    // Create a new delegate by removing the handler from the old one using Delegate.Remove
                    var new_handler_reference = (AsyncCompletedEventHandler)Delegate.Remove(tmp, value);
                    // Copy the original value and overwrite it if possible
                    handler_reference = Interlocked.CompareExchange(ref _UploadCompleted, new_handler_reference, tmp);
                    // No other tasks have overwritten the value yet, we are done.
                } while (handler_reference != tmp);
            }
        }
    }
}
