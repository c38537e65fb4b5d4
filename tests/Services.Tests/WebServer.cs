/*
 * A web server on 127.0.0.1 for the tests: it records each request (method, URL,
 * headers, body) and answers it with the status and text that Answer gives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Services.Tests
{
    /// <summary>
    /// Each request is read in full and recorded before answer runs and before the response is
    /// closed, so once a client has its response, Requests already holds that request.
    /// </summary>
    internal sealed class WebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Request> _requests = new List<Request>();

        public WebServer(Func<Request, Tuple<int, string>> answer)
        {
            // Port 0 lets the system choose a free loopback port, and the probe is stopped at once
            // so that HttpListener can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUri = new Uri(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            // Requests are served one at a time on a single background thread, which does not keep
            // the test process alive.
            new Thread(() => Serve(answer)) { IsBackground = true }.Start();
        }

        public Uri BaseUri { get; private set; }

        public Request[] Requests
        {
            // The lock guards against Serve adding from its own thread, and the copy lets a caller
            // enumerate while more requests arrive.
            get { lock (_requests) return _requests.ToArray(); }
        }

        private void Serve(Func<Request, Tuple<int, string>> answer)
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request comes; when Dispose closes the listener,
                    // the call throws and the catch ends the thread.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var body = new MemoryStream();
                // The body is decoded as UTF-8 whatever the content type; an empty body gives "".
                context.Request.InputStream.CopyTo(body);
                var request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Url = context.Request.Url,
                    ContentType = context.Request.ContentType,
                    Headers = context.Request.Headers,
                    Body = Encoding.UTF8.GetString(body.ToArray())
                };
                lock (_requests) _requests.Add(request);

                // Item1 becomes the status and Item2 the text; Content-Length is the UTF-8 byte
                // count, for example 2 for "ok".
                var reply = answer(request);
                var data = Encoding.UTF8.GetBytes(reply.Item2);
                context.Response.StatusCode = reply.Item1;
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        internal class Request
        {
            public string Method;
            public Uri Url;
            public string ContentType;
            public System.Collections.Specialized.NameValueCollection Headers;
            public string Body;
        }
    }
}
