/*
 * Asks a web service to email a chat's history by requesting a URI built from this instance's
 * properties on a background task, then reports the outcome through SendCompleted. Set the
 * properties and subscribe first, then call Send; CancelAsync only raises a flag that is checked
 * once the response has arrived. Handlers run on the continuation's thread and are not marshalled
 * back to the caller's thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant
{
    internal class EMailSender
    {
        #region fields

        /// <summary>
        /// Backing delegate for SendCompleted; the accessors below replace it atomically and
        /// OnSendCompleted invokes it.
        /// </summary>
        AsyncCompletedEventHandler _SendCompleted;

        #endregion

        #region properties

        public string Address { get; set; }

        public string SenderId { get; set; }

        public string DialogId { get; set; }

        public string Comment { get; set; }

        #endregion

        public void Send()
        {
            // The request is created on the caller's thread, so a null template or an invalid URI
            // throws from Send itself instead of arriving through SendCompleted.
            var request = WebRequest.Create(PrepareRequest(Properties.Settings.Default.SendHistoryUriTemplate));
            var t_get_response = Task.Factory.StartNew<string>(GetResponse, request);
            // The continuation runs whether the task succeeded or faulted, so each Send that gets
            // this far raises SendCompleted once.
            t_get_response.ContinueWith(FinallyResponse);
        }

        #region methods

        public void CancelAsync()
        {
            // Only the flag is set; a request already in flight is not aborted, and the flag stays
            // set for the rest of this instance's life.
            CancellationPending = true;
        }

        #region CancellationPending

        public bool CancellationPending { get; private set; }

        #endregion

        #endregion

        #region private methods

        string PrepareRequest(string uri_template)
        {
            // Placeholders map as {0} SenderId, {1} DialogId, {2} Address, {3} Comment, so a
            // template ending "?u={0}&d={1}&to={2}&c={3}" gets each value escaped as URL data: a
            // '+', '&' or '#' in it arrives as it was typed.
            var values = new[] { this.SenderId, this.DialogId, this.Address, this.Comment };
            var result = string.Format(uri_template, values.Select(value => (object)Uri.EscapeDataString(value ?? "")).ToArray());
            return result;
        }

        string GetResponse(object state)
        {
            var request = (WebRequest)state;
            // Runs on a pool thread; the request is sent here, and any exception thrown in this
            // method becomes the task's fault.
            using (var response = request.GetResponse())
            {
                // Checked only after the response arrives; the exception faults the task, and
                // FinallyResponse then reports it as the error with Cancelled set.
                if (CancellationPending)
                    throw new TaskCanceledException();

                // Success yields null, so the event's UserState is null for a sent history; the
                // cast assumes an HTTP response.
                if (((HttpWebResponse)response).StatusCode == HttpStatusCode.OK)
                    return null;

                // Any other status that reaches this point has its body read and thrown as the
                // error message.
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var error_message = reader.ReadToEnd();
                    throw new WebException(error_message, WebExceptionStatus.UnknownError);
                }
            }
        }

        void FinallyResponse(Task<string> t_get_response)
        {
            // Task.Exception is an AggregateException wrapping what GetResponse threw; the first
            // inner exception is unwrapped so handlers see, for example, the WebException itself.
            Exception error = t_get_response.Exception;
            if (error != null && t_get_response.Exception.InnerException != null)
            {
                error = t_get_response.Exception.InnerExceptions.FirstOrDefault();
            }

            // Result is read only when there is no error, because reading it on a faulted task
            // would throw again inside the continuation.
            var arg = new AsyncCompletedEventArgs(error, CancellationPending, (error == null ? t_get_response.Result : null));
            OnSendCompleted(arg);
        }

        /// <summary>
        /// Invokes the <see cref="SendCompleted"/> event handler.
        /// </summary>
        /// <param name="args">The arguments that reflect how the uploading is completed.</param>
        void OnSendCompleted(AsyncCompletedEventArgs args)
        {
            if (_SendCompleted != null)
            {
                _SendCompleted(this, args);
            }
        }

        #endregion

        /// <summary>
        /// Is raised when the operation is completed in either synchronous or asynchronous
        /// mode. If the call resulted in an exception or was canceled this event parameter will
        /// contain an error code.
        /// </summary>
        public event AsyncCompletedEventHandler SendCompleted
        {
            add
            {
                AsyncCompletedEventHandler handler_reference = _SendCompleted; // Copy for safe read in mult-tasks environment.
                AsyncCompletedEventHandler tmp;
                do
                {
                    tmp = handler_reference;
                    // Create a new delegate by linking the old one with the new one using Delegate.Combine
                    var new_handler_reference = (AsyncCompletedEventHandler)Delegate.Combine(tmp, value);
                    // Copy the original value and overwrite it if possible
                    handler_reference = Interlocked.CompareExchange(ref _SendCompleted, new_handler_reference, tmp);
                    // No other tasks have overwritten the value yet, we are done.
                } while (handler_reference != tmp);
            }
            remove
            {
                AsyncCompletedEventHandler handler_reference = _SendCompleted; // Copy for safe read in mult-tasks environment.
                AsyncCompletedEventHandler tmp;
                do
                {
                    tmp = handler_reference;
                    // Create a new delegate by removing the handler from the old one using Delegate.Remove
                    var new_handler_reference = (AsyncCompletedEventHandler)Delegate.Remove(tmp, value);
                    // Copy the original value and overwrite it if possible
                    handler_reference = Interlocked.CompareExchange(ref _SendCompleted, new_handler_reference, tmp);
                    // No other tasks have overwritten the value yet, we are done.
                } while (handler_reference != tmp);
            }
        }
    }
}
