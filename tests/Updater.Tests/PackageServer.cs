/*
 * A web server on 127.0.0.1 for the updater tests: it serves files from memory by path and, as a
 * static file server does, answers "Range: bytes=N-" with 206 and the bytes from N on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Updater.Tests
{
	internal sealed class PackageServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();

		public PackageServer()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			BaseUri = new Uri(string.Format("http://127.0.0.1:{0}/", port));
			Files = new Dictionary<string, byte[]>();
			_listener.Prefixes.Add(BaseUri.ToString());
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public Uri BaseUri { get; private set; }

		/// <summary>While reset, each response stops after its first half until it is set.</summary>
		public ManualResetEvent Release = new ManualResetEvent(true);

		/// <summary>Files by path, such as "/app/info.xml".</summary>
		public Dictionary<string, byte[]> Files { get; private set; }

		private void Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}

				var response = context.Response;
				byte[] data;
				lock (Files)
				{
					Files.TryGetValue(context.Request.Url.AbsolutePath, out data);
				}
				if (data == null)
				{
					response.StatusCode = 404;
					response.Close();
					continue;
				}

				var start = 0;
				var range = context.Request.Headers["Range"];
				if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
				{
					start = int.Parse(range.Substring(6, range.Length - 7));
					response.StatusCode = 206;
					response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, data.Length - 1, data.Length));
				}
				response.ContentLength64 = data.Length - start;
				try
				{
					response.OutputStream.Write(data, start, (data.Length - start) / 2);
					response.OutputStream.Flush();
					Release.WaitOne();
					response.OutputStream.Write(data, start + (data.Length - start) / 2, data.Length - start - (data.Length - start) / 2);
					response.Close();
				}
				catch (Exception)
				{
					// the client went away
				}
			}
		}

		public void Dispose()
		{
			Release.Set();
			_listener.Close();
		}
	}
}
