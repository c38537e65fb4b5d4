using System;
using System.Net;

namespace PeltaFen.Updater
{
    /// <summary>HTTP client</summary>
    public class HttpClient : WebClient
    {
        /// <summary>Partial download start position</summary>
        public long StartPosition { get; set; }

        /// <summary>Download data from URI</summary>
        /// <param name="uri">Uri to download from</param>
        /// <param name="fileName">Target local file to download to</param>
        /// <exception cref="ArgumentNullException">Uri is null</exception>
        /// <exception cref="InvalidOperationException">Invalid uri scheme</exception>
        public virtual void DownloadFileAsync(Uri uri, string fileName)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            // Only HTTP and HTTPS are accepted, because GetWebRequest casts every request to
            // HttpWebRequest.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                throw new InvalidOperationException("Invalid uri scheme!");

            base.DownloadFileAsync(uri, fileName);
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = (HttpWebRequest)base.GetWebRequest(address);
            // A nonzero StartPosition asks the server for bytes from that offset onward to resume
            // a partial download; zero requests the whole resource.
            if (StartPosition != 0)
                result.AddRange(StartPosition);

            return result;
        }
    }
}
